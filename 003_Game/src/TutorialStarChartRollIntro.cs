/*
 * Teaches the star chart dice roll. If the board already has progress or the next bonus spin has a
 * cost, Init treats the step as done and calls the animation-finished handler directly. That
 * handler hides the roll button, disables the context bar buttons and advances. Otherwise a banner
 * is shown; when it closes, only the roll-dice context button and the roll button on the menu are
 * enabled, and a rotated notification points at the roll button. After that, the dice roller's
 * events drive the rest: a roll removes the notification, and the end of the dice animation
 * finishes the step.
 */
using System.Collections.Generic;
using Game;
using Game.Shared.Command;
using UnityEngine;

public class TutorialStarChartRollIntro : TutorialBase
{
	/// <summary>
	/// Set in Init from the top menu, then replaced in the banner handler by the active menu of
	/// this type, whose dice roller gets the event handlers.
	/// </summary>
	private ZodiacStarChartMenuScript zodiacMenu;

	// Use this for initialization
	public override void Init()
	{
		menu.Init(data);
		notifications = new List<GameObject>();

		zodiacMenu = UIManager.Instance.TopMenu().GetComponent<ZodiacStarChartMenuScript>();
		// Example: a board position of 3, or a spin cost list with one entry, skips the banner;
		// NextSpinCost may run twice here, each time querying the server state.
		if (zodiacMenu != null && (zodiacMenu.zodiacMinigame.SpinnerBoardProgress.getPosition() > 0 || (NextSpinCost() != null && NextSpinCost().Count > 0)))
		{
			// No dice event was subscribed on this path, so the -= inside the handler removes
			// nothing, which C# allows.
			diceRoller_OnDiceAnimationFinished();
		}
		else
		{
			menu.PopupTweenComplete += menu_PopupTweenComplete;
			menu.BannerTweenComplete += menu_BannerTweenComplete;
			menu.BannerTextComplete += menu_BannerTextComplete;
			menu.OpenBannerWindow();
		}
	}

	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		if (!bannerOpen)
		{
			UIManager.Instance.hud.contextbar_.Enable();
			Dictionary<string, ContextBarButtonScript> buttons = UIManager.Instance.hud.contextbar_.ButtonDictionary;
			foreach (KeyValuePair<string, ContextBarButtonScript> pair in buttons)
			{
				pair.Value.SetEnabled(string.Equals(pair.Key, "ContextButton_Zodiac_RollDice"));
			}

			if (zodiacMenu == null)
			{
				zodiacMenu = UIManager.Instance.TopMenu().GetComponent<ZodiacStarChartMenuScript>();
			}
			
			if (zodiacMenu != null)
			{
				zodiacMenu.rollButton.isEnabled = true;
				zodiacMenu.rollButton.gameObject.SetActive(true);
				zodiacMenu.expiredMessage.gameObject.SetActive(false);
				UIWidget widget = zodiacMenu.rollButton.GetComponent<UIWidget>();
				// Both offsets shift by three quarters of the widget height; for a button 40 tall
				// this gives -30, -30, 40, 40.
				GameObject notification = ActivateHUDNotification(menu.hudNotificationRoot, zodiacMenu.rollButton.gameObject, 
					new Vector4(-widget.height * 0.75f, -widget.height * 0.75f, widget.height, widget.height), false, NotificationDirection.DIRECTION_RIGHT);
				RotateNotification(notification, -45);

				zodiacMenu = UIManager.Instance.FindActiveMenuOfType<ZodiacStarChartMenuScript>();
				if (zodiacMenu != null)
				{
					zodiacMenu.diceRoller.OnDiceRolled += diceRoller_OnDiceRolled;
					zodiacMenu.diceRoller.OnDiceAnimationFinished += diceRoller_OnDiceAnimationFinished;
				}
			}
		}
	}
	
	private void diceRoller_OnDiceRolled()
	{
		// Unsubscribing here means only the first roll removes the notification.
		zodiacMenu.diceRoller.OnDiceRolled -= diceRoller_OnDiceRolled;
		DestroyNotification();
	}

	protected override void menu_BannerTextComplete()
	{
		base.menu_BannerTextComplete();
		menu.EnableBannerNextButton(true);
	}

	private void diceRoller_OnDiceAnimationFinished()
	{
		zodiacMenu.diceRoller.OnDiceAnimationFinished -= diceRoller_OnDiceAnimationFinished;

		// properly disable roll button
		zodiacMenu.rollButton.isEnabled = false;
		zodiacMenu.rollButton.gameObject.SetActive(false);
		zodiacMenu.expiredMessage.gameObject.SetActive(false);
		Dictionary<string, ContextBarButtonScript> buttons = UIManager.Instance.hud.contextbar_.ButtonDictionary;
		foreach (KeyValuePair<string, ContextBarButtonScript> pair in buttons)
		{
			pair.Value.SetEnabled(false);
		}
		
		CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
	}
	
	/// <summary>
	/// Returns null unless the menu exists and its spin command is a GameBonusSpin; otherwise asks
	/// the game server state for that command's cost as inventory entries.
	/// </summary>
	private List<InventoryEntity> NextSpinCost()
	{
		if (zodiacMenu == null || zodiacMenu.SpinCommand == null || !(zodiacMenu.SpinCommand is GameBonusSpin))
		{
			return null;
		}
		
		GameBonusSpin command = zodiacMenu.SpinCommand as GameBonusSpin;
		return GameServerState.Instance.commandCost(command);
	}
}
