/*
 * Opens the banner, and once it is open shows the goals button, points a leftward notification at
 * it and waits for menu pushes. When the top menu has a GoalMenuScript, it closes the banner,
 * steps forward and stops listening.
 */
using UnityEngine;

public class TutorialToDoListIntro : TutorialBase
{
	const float NOTIFICATION_OFFSET_SCALAR = 1.25f;
	public TutorialToDoListIntro()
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
			UIManager.Instance.hud.ShowGoalsButton();
			UIWidget w = UIManager.Instance.hud.goalsButton.GetComponent<UIWidget>();
			// The first two components scale the button height by 1.25: a 40-high widget gives 50,
			// 50, 0, 0.
			ActivateHUDNotification(menu.hudNotificationRoot, 
				UIManager.Instance.hud.goalsButton, 
				new Vector4(w.height*NOTIFICATION_OFFSET_SCALAR,
					w.height*NOTIFICATION_OFFSET_SCALAR,
					0,
					0),
				true,
				NotificationDirection.DIRECTION_LEFT);
			UIManager.Instance.MenuPushed += Instance_MenuOpened;
		}
	}
	
	void Instance_MenuOpened (string menuName)
	{
		if (UIManager.Instance.TopMenu().GetComponent<GoalMenuScript>() != null)
		{
			menu.CloseBannerWindow();
			CompleteTutorial(TutorialCompleteAction.STEP_FORWARD);
			UIManager.Instance.MenuPushed -= Instance_MenuOpened;
		}
	}
}
