/*
 * Shows one airship order's details and completes it through GameServerState commands. ShowDetails
 * stores the quest and fills in the required item and count, the reward grid, the complete button
 * tint and a check mark. The check mark appears when the order command already validates.
 * CompleteQuest prices and validates an order command; on success it grants rewards and raises
 * OrderCompleted, and on missing requirements it offers a diamond buyout. A confirmed buyout runs
 * AutoCompleteOrder, which buys the missing items and then calls CompleteQuest again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class AirshipOrderDetails : MonoBehaviour
{
	/// <summary>
	/// Carries the quest that was just completed to OrderCompleted subscribers.
	/// </summary>
	public class OrderDetailArgs : EventArgs {
		public Quest quest;
	}
	public delegate void OrderCompletedDelegate(OrderDetailArgs args);
	public event OrderCompletedDelegate OrderCompleted;
	
	public GameObject shipmentRewardPrefab;
	
	public UI2DSprite itemSprite;
	public UILabel itemAmountLabel;
	/// <summary>
	/// Item id and count from the quest's BOAT_FEED goal, -1 until one is read; ShowDetails
	/// overwrites them only when it finds such a goal.
	/// </summary>
	private int itemDbId = -1;
	private long numRequired = -1;
	
	public UIGrid rewardGrid;
	
	public UIButton completeButton;
	public UIButton helpButton;
	public UI2DSprite checkMark;
	
	private GameDiamondsBuyMissing buyMissingCommand;
	private Quest selectedQuest;
	
	private AirshipMenuScript parent;
	
	public void Init(AirshipMenuScript parent) {
		this.parent = parent;
	}
	
	public void ShowDetails(Quest quest) {
		selectedQuest = quest;
		
		completeButton.isEnabled = true;
		helpButton.isEnabled = true;
		
		// If several goals are BOAT_FEED, the last one in the list sets the item and count.
		for (int i = 0; i < quest.data.goals.Count; i += 1) {
			QuestGoalBase goal = quest.data.goals[i];
			
			if (goal.eventName == QuestEventName.BOAT_FEED) {
				itemDbId = (int)goal.value;
				numRequired = goal.count.count;
			}
		}
		
		long itemAmount = GameServerState.Instance.getPlayerInventory().count(itemDbId);
		
		// Skipped while no BOAT_FEED goal has set the id and count. With 3 held and 5 required,
		// the label shows a red 3 then /5; with 5 or more held, the count is green.
		if (itemDbId >= 0 && numRequired >= 0) {
			itemSprite.sprite2D = GameServerState.Instance.getStaticData().getItemByID(itemDbId).Icon;
			itemAmountLabel.text = (itemAmount >= numRequired ? "[00FF00]" : "[FF0000]") + itemAmount + "[-]/" + numRequired;
		}
		
		// Clears the previous quest's rewards first, then adds one prefab per reward; Reposition
		// lays the new children out.
		while (rewardGrid.transform.childCount > 0) {
			NGUITools.Destroy(rewardGrid.transform.GetChild(0).gameObject);
		}
		foreach (InventoryEntity entity in quest.data.rewards) {
			GameObject reward = NGUITools.AddChild(rewardGrid.gameObject, shipmentRewardPrefab);
			
			UI2DSprite sprite = reward.GetComponentInChildren<UI2DSprite>();
			sprite.sprite2D = entity.getStaticData().Icon;
			
			UILabel amountLabel = reward.GetComponentInChildren<UILabel>();
			// A reward prefab without a label shows only its icon; N0 adds group separators, so
			// 12500 reads as 12,500 in an English culture.
			if (amountLabel) {
				amountLabel.text = entity.getCount().ToString("N0");
				FontProperties.ApplyProperties(entity.getStaticData().fontProperties, amountLabel);
			}
		}
		rewardGrid.Reposition();
		
		//update button so that it is gray or not
		UISprite[] completebuttonsprites = completeButton.GetComponentsInChildren<UISprite>();
		foreach (UISprite s in completebuttonsprites) {
			s.color = (itemAmount >= numRequired ? Color.white : Color.gray);
		}
		
		// Builds a test command with no offer applied; the check mark shows only when it validates
		// as SUCCESS.
		ServerCommand command = GameServerState.Instance.orderComplete(selectedQuest);
		ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(command);
		
		if (code == ServerCommand.ValidationCode.SUCCESS) {
			checkMark.gameObject.SetActive(true);
		} else {
			checkMark.gameObject.SetActive(false);
		}
		
	}
	
	public void CompleteQuest()
	{
		ServerCommand orderCmd = GameServerState.Instance.orderComplete(selectedQuest);
		// Applying the best offer before validating means validation and execution both see the
		// priced command.
		Offer offer = GameServerState.Instance.findBestOffer(orderCmd);
		GameServerState.Instance.applyOffer(orderCmd, offer);
			ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(orderCmd);
			if (validationCode == ServerCommand.ValidationCode.SUCCESS)
			{
				// Rewards are read from the command before commandExecute runs, then each is shown
				// as gained at the parent's target object.
				IList<InventoryEntity> rewardEntities = GameServerState.Instance.commandReward(orderCmd);
				GameServerState.Instance.commandExecute(orderCmd);
				
				if (rewardEntities != null)
				{
					foreach(InventoryEntity entity in rewardEntities)
					{
						UIManager.Instance.hud.ItemGained(parent.target.gameObject, entity);
					}
				}
				
				if (OrderCompleted != null) {
					OrderDetailArgs args = new OrderDetailArgs();
					args.quest = selectedQuest;
					OrderCompleted(args);
				}
			}
			else if (validationCode == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)
			{
				// Other validation codes do nothing. The prompt's {DIAMOND_COST} placeholder is
				// replaced by the command's diamond price, and the player's answer arrives in
				// ConfirmationScript_ConfirmationSubmitted.
				string confirmString = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_BUYOUT_ORDER");
	
				Regex diamondRegExp = new Regex("{DIAMOND_COST}");
				confirmString = diamondRegExp.Replace(confirmString, GameServerState.Instance.commandDiamondCost(orderCmd).ToString());
				
				GameObject confirmDialog = UIManager.Instance.DisplayConfirmation(confirmString);
				AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
				ConfirmationScript confirmScript = confirmDialog.GetComponent<ConfirmationScript>();
				confirmScript.ConfirmationSubmitted += ConfirmationScript_ConfirmationSubmitted;
			}
	}

	public void AutoCompleteOrder()
	{
		GameOrderComplete orderCmd = GameServerState.Instance.orderComplete(selectedQuest);
		Offer offer = GameServerState.Instance.findBestOffer(orderCmd);
		GameServerState.Instance.applyOffer(orderCmd, offer);
		// Only this buy command is validated and executed here; CompleteQuest then builds and
		// validates a new order command.
		buyMissingCommand = GameServerState.Instance.diamondBuyMissing(orderCmd);
		offer = GameServerState.Instance.findBestOffer(buyMissingCommand);
		GameServerState.Instance.applyOffer(buyMissingCommand, offer);
		
		if (GameServerState.Instance.isValidCommand(buyMissingCommand, false))
		{
			GameServerState.Instance.commandExecute(buyMissingCommand);
			CompleteQuest();
		}
		else
		{
			//display unable to buyout reason that would be general purpose
			UIManager.Instance.DisplayNotification("ERROR_REQUIREMENTS_NOT_MET");
			AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
		}
	}
	
	private void ConfirmationScript_ConfirmationSubmitted(System.Object sender, ConfirmationScript.ConfirmationEventArgs args)
	{
		// A declined prompt changes nothing; a confirmed one runs the buyout, then refreshes the
		// HUD diamond count from the player inventory.
		if (args.confirmed == true)
		{
			AutoCompleteOrder();
			HUDScript hudScript = UIManager.Instance.hud.GetComponent<HUDScript>();
			hudScript.SetDiamonds(GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.DiamondsID()));
		}
	}
}
