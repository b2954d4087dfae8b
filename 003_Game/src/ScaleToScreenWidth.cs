/*
 * Scales this widget evenly at Start so its width takes portionOfWidth of the UI panel's width.
 */
using UnityEngine;

public class ScaleToScreenWidth : MonoBehaviour
{
	public float portionOfWidth;

	// Use this for initialization
	void Start () 
	{
		UIWidget myWidget = GetComponent<UIWidget>();
		if(myWidget == null)
		{
			return;
		}

		UIPanel screenWidget = UIManager.Instance.GetComponent<UIPanel>();
		float screenWidth = screenWidget.width;

		float wantedWidth = screenWidth*portionOfWidth;
		// For example, a panel 1024 wide, a portion of 0.5 and a widget 256 wide give a scale of
		// 2.
		float scale = wantedWidth / myWidget.width;
		myWidget.transform.localScale = new Vector3(scale, scale, scale);
	}

}
