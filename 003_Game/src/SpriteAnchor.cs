/*
 * Remembers the UI game entity that a sprite is anchored to.
 */
using UnityEngine;

public class SpriteAnchor : MonoBehaviour
{
	private UIGameEntity target;
	public UIGameEntity Target { get { return target; } }

	public virtual void Init(UIGameEntity target)
	{
		this.target = target;
	}
}
