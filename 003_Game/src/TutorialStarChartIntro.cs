/*
 * Runs a popup-only tutorial step over the star chart menu. It hides the roll button and expired
 * message, disables the context bar, opens the popup, and advances the tutorial once the popup
 * finishes closing.
 */
using Game;
using UnityEngine;

public class TutorialStarChartIntro : TutorialBase
{
	// Use this for initialization
	public override void Init()
	{
		menu.Init(data);
		menu.PopupTweenComplete += menu_PopupTweenComplete;
		menu.BannerTweenComplete += menu_BannerTweenComplete;
		menu.BannerTextComplete += menu_BannerTextComplete;
		UIManager.Instance.hud.contextbar_.Disable();

		// disable roll button
		ZodiacStarChartMenuScript menuScript = UIManager.Instance.TopMenu().GetComponent<ZodiacStarChartMenuScript>();
		if (menuScript != null)
		{
			menuScript.rollButton.isEnabled = false;
			menuScript.rollButton.gameObject.SetActive(false);
			menuScript.expiredMessage.gameObject.SetActive(false);
		}

		menu.OpenPopupWindow();
	}

	protected override void menu_PopupTweenComplete(bool popupOpen)
	{
		// Only the closing tween, with popupOpen false, advances the step.
		if (!popupOpen)
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}
}
