/*
 * When selected, pushes "menu_whirlpool" and points its WhirlpoolMenuScript at this structure
 * before initializing it.
 */
using UnityEngine;

public class UIWhirlpool : UIStructure
{
	#region Menu section
	protected override void DisplayMenu()
	{
		activeMenu = UIManager.Instance.PushMenu("menu_whirlpool", null);
		WhirlpoolMenuScript menuScript = activeMenu.GetComponent<WhirlpoolMenuScript>();
		menuScript.target = this;
		menuScript.Init();
	}
	
	#endregion
}
