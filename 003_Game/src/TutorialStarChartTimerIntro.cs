/*
 * Shows a banner over the star chart with the context bar disabled, enables next once the text
 * finishes, and advances the tutorial when the banner closes.
 */
using Game;
using UnityEngine;

public class TutorialStarChartTimerIntro : TutorialBase
{
	// Use this for initialization
	public override void Init()
	{
		menu.Init(data);
		menu.PopupTweenComplete += menu_PopupTweenComplete;
		menu.BannerTweenComplete += menu_BannerTweenComplete;
		menu.BannerTextComplete += menu_BannerTextComplete;

		UIManager.Instance.hud.contextbar_.Disable();
		menu.OpenBannerWindow();
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (!bannerOpen)
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}

	protected override void menu_BannerTextComplete()
	{
		menu.EnableBannerNextButton(true);
	}
}
