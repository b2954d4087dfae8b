/*
 * Opens the banner, and once it reports open it locks the grid, shows the context bar with
 * expanding disabled and points a downward HUD notification at the shop button. The step then
 * listens for menu pushes and steps forward when the top menu has a BladeMenuScript.
 */
using UnityEngine;

public class TutorialStoreMonsterIntro : TutorialBase
{
	public TutorialStoreMonsterIntro()
	{
	}

	public override void Init()
	{
		base.Init();
		menu.OpenBannerWindow();
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (bannerOpen)
		{
			LockGrid();

			UIManager.Instance.hud.contextbar_.Enable();
			UIManager.Instance.hud.contextbar_.Show();
			UIManager.Instance.hud.contextbar_.expandBtn_.gameObject.SetActive(false);
			GameObject shopButton = UIManager.Instance.hud.contextbar_.GetButtonObject("ContextButton_Shop");
			if (shopButton)
			{
				UIWidget w = shopButton.GetComponent<UIWidget>();
				// The Vector4 comes from the button's height alone: a 40-high widget gives (0, 0,
				// 40, 40).
				ActivateHUDNotification(menu.hudNotificationRoot,
					shopButton,
					new Vector4(0,
						0,
						w.height,
						w.height),
					true,
					NotificationDirection.DIRECTION_DOWN); //needs to be down for final contexbar choices, until then we want RIGHT
			}

			UIManager.Instance.MenuPushed += TutorialStoreMonster_MenuOpened;
		}
	}

	void TutorialStoreMonster_MenuOpened (string menuName)
	{
		// Pushes of other menus fall through and leave the handler subscribed.
		if (UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>() != null)
		{
			EnableMenuExit(UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>(), null, false);

			// Unsubscribing here makes later pushes unable to complete the tutorial again.
			UIManager.Instance.MenuPushed -= TutorialStoreMonster_MenuOpened;
			CompleteTutorial(TutorialCompleteAction.STEP_FORWARD);
		}
	}
}
