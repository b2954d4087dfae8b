/*
 * Shows a closing banner over the star chart after disabling every context bar button and hiding
 * the roll button and expired message. The banner's next button is enabled once its text finishes.
 * The tutorial advances when the banner closes.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TutorialStarChartRollEnd : TutorialBase
{
	// Use this for initialization
	public override void Init()
	{
		menu.Init(data);
		notifications = new List<GameObject>();
		
		menu.PopupTweenComplete += menu_PopupTweenComplete;
		menu.BannerTweenComplete += menu_BannerTweenComplete;
		menu.BannerTextComplete += menu_BannerTextComplete;

		// disable context buttons
		Dictionary<string, ContextBarButtonScript> buttons = UIManager.Instance.hud.contextbar_.ButtonDictionary;
		foreach (KeyValuePair<string, ContextBarButtonScript> pair in buttons)
		{
			pair.Value.SetEnabled(false);
		}

		// disable roll button
		ZodiacStarChartMenuScript menuScript = UIManager.Instance.TopMenu().GetComponent<ZodiacStarChartMenuScript>();
		if (menuScript != null)
		{
			menuScript.rollButton.isEnabled = false;
			menuScript.rollButton.gameObject.SetActive(false);
			menuScript.expiredMessage.gameObject.SetActive(false);
		}

		menu.OpenBannerWindow();
	}

	protected override void menu_BannerTextComplete()
	{
		menu.EnableBannerNextButton(true);
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		// Only the closing tween, with bannerOpen false, advances the step.
		if (!bannerOpen)
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}
}
