/*
 * Base for a stat row: title is a localization key, Init fills the row, and Valid shows it by
 * default.
 */
using UnityEngine;
using Localization;
using Sirenix.OdinInspector;

public class StatBase : MonoBehaviour
{
	[ShowInInspector]
	[QUANEROKey(typeof(string))]
	public string title;

	[ShowInInspector]
	public UILabel label;

	public virtual void Init(UIGameEntity entity)
	{
	}

	public virtual bool Valid(UIGameEntity entity)
	{
		return true;
	}
}
