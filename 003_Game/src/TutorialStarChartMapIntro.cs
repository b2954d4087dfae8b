/*
 * Shows a banner, and once it closes leaves only the map context button enabled, with a HUD
 * notification pointing at it. When a menu push leaves a MapMenuScript on top, the map is stopped
 * from being popped. The step then waits until the island table has children, disables every
 * satellite entry among them and advances the tutorial. The MenuPushed handler removes itself
 * after the first map menu, so locking runs once.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TutorialStarChartMapIntro : TutorialBase
{
	// Use this for initialization
	public override void Init()
	{
		menu.Init(data);
		notifications = new List<GameObject>();

		menu.PopupTweenComplete += menu_PopupTweenComplete;
		menu.BannerTweenComplete += menu_BannerTweenComplete;
		menu.BannerTextComplete += menu_BannerTextComplete;
		menu.OpenBannerWindow();
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (!bannerOpen)
		{
			UIManager.Instance.hud.contextbar_.Enable();
			Dictionary<string, ContextBarButtonScript> buttons = UIManager.Instance.hud.contextbar_.ButtonDictionary;
			foreach (KeyValuePair<string, ContextBarButtonScript> pair in buttons)
			{
				// string.Equals is an exact, case-sensitive match, so every button except the one
				// keyed "ContextButton_Map" is disabled.
				pair.Value.SetEnabled(string.Equals(pair.Key, "ContextButton_Map"));
			}
			GameObject button = UIManager.Instance.hud.contextbar_.GetButtonObject("ContextButton_Map");
			if (button != null)
			{
				UIWidget widget = button.GetComponent<UIWidget>();
				ActivateHUDNotification(menu.hudNotificationRoot, button, 
					new Vector4(0, 0, widget.height, widget.height), true, 
					NotificationDirection.DIRECTION_DOWN);
				// Subscribed only when the map button object was found.
				UIManager.Instance.MenuPushed += TutorialStarChartMapIntroMenuOpened;
			}
		}
	}

	protected override void menu_BannerTextComplete()
	{
		base.menu_BannerTextComplete();
		menu.EnableBannerNextButton(true);
	}

	private void TutorialStarChartMapIntroMenuOpened(string menu)
	{
		// The menu name argument is not used; the check looks at whichever menu is now on top.
		if (UIManager.Instance.TopMenu().GetComponent<MapMenuScript>() != null)
		{
			LockMap();
			UIManager.Instance.MenuPushed -= TutorialStarChartMapIntroMenuOpened;
		}
	}

	private void LockMap()
	{
		MapMenuScript mapMenu = UIManager.Instance.TopMenu().GetComponent<MapMenuScript>();
		if (mapMenu)
		{
			mapMenu.AllowPop(false);
			StartCoroutine(LockChildren(mapMenu));
		}
	}

	IEnumerator LockChildren(MapMenuScript mapMenu)
	{
		// The table may be filled after the menu opens, so this polls once per frame until at
		// least one child exists.
		while(mapMenu.islandTable.transform.childCount == 0)
			yield return null;

		for (int i = 0; i < mapMenu.islandTable.transform.childCount; ++i)
		{
			MapSatelliteEntry entryScript = mapMenu.islandTable.transform.GetChild(i).gameObject.GetComponent<MapSatelliteEntry>();
			if (entryScript != null)
			{
				entryScript.SetEnabled(false);
			}
		}
		CompleteTutorial(TutorialCompleteAction.STEP_FORWARD);
	}
}
