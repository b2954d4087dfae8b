/*
 * Sets a label to "Page " followed by the given number.
 */
using UnityEngine;

public class NewspaperPageWidget : MonoBehaviour
{
	public UILabel pageLabel;

	public void SetPage(int page)
	{
		pageLabel.text = "Page " + page;
	}
}
