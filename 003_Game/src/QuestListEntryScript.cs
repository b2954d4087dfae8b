/*
 * Quest row in the goals menu that extends GoalListEntry with daily-quest states, rewards, a
 * countdown, collection and replacement. AddEntry picks a locked daily view with an unlock
 * countdown or a normal view with objectives and rewards, while AddPlaceholderEntry builds a row
 * with no quest. Collecting and replacing each build a server command, apply the best offer,
 * validate and execute it, then notify OnGoalCollected or OnDailyGoalReplaced and set the menu's
 * WaitingForReplacement flag. Update drives the countdown and asks the menu to rebuild its list
 * once the quest timer becomes active.
 */
using System;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;
using UnityCommon;

public class QuestListEntryScript : GoalListEntry
{
	public delegate void OnDailyGoalReplacedDelegate(QuestListEntryScript entry);
	/// <summary>
	/// Fired after a confirmed daily replacement has executed.
	/// </summary>
	public EventHandlerHelper<OnDailyGoalReplacedDelegate> OnDailyGoalReplaced = new EventHandlerHelper<OnDailyGoalReplacedDelegate>();

	public TweenScale newQuest;
	public UIButton collectRewardButton;
	public GameObject rewardPrefab, collectedItemPrefab;
	public QuestRewardScript rewardList;
	public UILabel timer;
	public UILabel dailyUnlock;
	public GameObject frame;
	public GameObject dailyFrame;
	public Color dailyTopGradient, dailyBottomGradient, dailyOutline;
	public UIButton dailyCancelButton;

	public override void AddEntry(Quest quest, GoalMenuScript menu)
	{
		// Base runs first so quest, labels and anchoring are set before the branches below read
		// them.
		base.AddEntry(quest, menu);

		ServerTime timeNow = GameServerState.Instance.getTime();
		bool validQuestTimer = quest.timer.isValid() && !(quest.IsDone);
		// A valid timer on an unfinished quest that is not yet active means locked; only generated
		// quests get the locked styling, and a non-generated quest in this state gets no
		// objectives or rewards.
		if (validQuestTimer && !quest.timer.isActiveAt(timeNow))
		{
			if (quest.isGenerated())
			{
				InitLockedDailyQuestEntry();
			}
		}
		else
		{
			// Reached when the timer is active, the quest is done, or it has no valid timer.
			if (quest.isGenerated())
			{
				InitUnlockedDailyQuest();
			}
			PopulateQuestObjectives();
			AddRewards();
			newQuest.gameObject.SetActive(quest.IsNew);
			if (newQuest.gameObject.activeInHierarchy)
			{
				newQuest.PlayForward();
			}
		}

		// The collect button's visibility is evaluated for every real quest, whichever view was
		// built.
		collectRewardButton.gameObject.SetActive(CanCollectQuest());
	}

	public void AddPlaceholderEntry(GoalMenuScript menu, bool replacementQuest)
	{
		// A null quest makes the base keep only the menu and anchoring.
		base.AddEntry(null, menu);

		name.gameObject.SetActive(false);
		newQuest.gameObject.SetActive(false);
		backing.color = lockedDailyBacking;

		timer.transform.parent.gameObject.SetActive(false);
		questIcon.gameObject.SetActive(false);
		collectRewardButton.gameObject.SetActive(false);

		// Picks the coming-soon text for a first daily versus a replacement daily.
		if (!replacementQuest)
		{
			dailyUnlock.gameObject.GetComponent<UILocalizeSOLVEDEX>().key = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("DAILY_GOAL_COMING_SOON");
		}
		else
		{
			dailyUnlock.gameObject.GetComponent<UILocalizeSOLVEDEX>().key = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("REPLACEMENT_DAILY_COMING_SOON");
		}
		dailyUnlock.gameObject.SetActive(true);
	}

	/// <summary>
	/// Dry run: builds a collect command with the best offer applied and validates it without
	/// executing; CollectQuest repeats the same steps before executing.
	/// </summary>
	public bool CanCollectQuest()
	{
		GameQuestCollect collectCommand = GameServerState.Instance.questCollect(quest);
		Offer offer = GameServerState.Instance.findBestOffer(collectCommand, false);
		GameServerState.Instance.applyOffer(collectCommand, offer);
		return GameServerState.Instance.isValidCommand(collectCommand, false);
	}

	private void InitUnlockedDailyQuest()
	{
		frame.SetActive(false);
		dailyFrame.SetActive(true);
		// The replace button appears only while the quest cannot be collected.
		if(!CanCollectQuest())
		{
			dailyCancelButton.gameObject.SetActive(true);
		}
		name.gradientTop = dailyTopGradient;
		name.gradientBottom = dailyBottomGradient;
		name.effectColor = dailyOutline;

		// The daily icon comes from the item whose id is stored as the first goal's value.
		questIcon.load(GameServerState.Instance.getStaticData().getItemByID((int)quest.getStaticQuest().goals.get(0).value).IconRef);

		// With an empty title, the title and goal descriptions are filled from the daily static
		// state and written into the static quest, so later calls skip this. A goal whose
		// eventName equals events[2] receives descriptions[2]. This runs before
		// PopulateQuestObjectives, so the rows read the filled descriptions.
		if(String.IsNullOrEmpty(quest.getStaticQuest().Title))
		{
			quest.getStaticQuest().Title = GameServerState.Instance.getStaticData().getDailyQuestStaticState().dailyQuestTitle;
			name.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(quest.getStaticQuest().Title);
			for(int i = 0; i <quest.getStaticQuest().goals.Count; i++)
			{
				for(int j = 0; j < GameServerState.Instance.getStaticData().getDailyQuestStaticState().events.Count; j++)
				{
					if(quest.getStaticQuest().goals.get(i).eventName == GameServerState.Instance.getStaticData().getDailyQuestStaticState().events[j])
					{
						quest.getStaticQuest().goals.get(i).description = GameServerState.Instance.getStaticData().getDailyQuestStaticState().descriptions[j];
					}
				}
			}
		}
	}

	private void InitLockedDailyQuestEntry()
	{
		name.gameObject.SetActive(false);
		newQuest.gameObject.SetActive(false);
		backing.color = lockedDailyBacking;

		timer.transform.parent.gameObject.SetActive(true);
		dailyUnlock.gameObject.SetActive(true);
	}

	private void PopulateQuestObjectives()
	{
		// Goal and BooleanAND quests show as one row at index 0 covering the whole quest.
		if (quest.getStaticQuest().goals.goalType == QuestGoalBase.GoalType.Goal || 
			quest.getStaticQuest().goals.goalType == QuestGoalBase.GoalType.BooleanAND)
		{
			AddObjective(quest.getStaticQuest().goals, 0);
		}
		else
		{
			for (int i = 0; i < quest.getStaticQuest().goals.Count; i++)
			{
				//Don't add it to the quest goal list if the event is STRUCTURE_OWNED
				if(quest.getStaticQuest().goals.get(i).eventName != QuestEventName.STRUCTURE_OWNED)
					AddObjective(quest.getStaticQuest().goals.get(i), i);
			}
		}
	}

	private void Update()
	{
		ServerTime timeNow = GameServerState.Instance.getTime();
		// The timer is only visible in the locked view, so only locked rows count down.
		if (timer.transform.parent.gameObject.activeInHierarchy)
		{
			long duration = quest.timer.secondsRemaining();

			if (!quest.timer.isActiveAt(timeNow))
			{
				// While the timer is inactive, the countdown is the negated elapsed seconds from
				// the timer's start to now.
				duration = -(quest.timer.startTime().elapsedSeconds(timeNow));
			}
			else
			{
				// Once active, the menu rebuilds the list so this row leaves the locked view;
				// return skips the label update.
				menu.RefreshList();
				return;
			}
			TimeSpan time = TimeSpan.FromSeconds(duration);
			string pattern = String.Empty;

			// For example 90061 s is 1 d 1 h 1 m 1 s: the days pattern gets DAYS, HOURS and
			// MINUTES, while under a day the hours pattern gets SECONDS, HOURS and MINUTES.
			if (time.Days > 0)
			{
				pattern = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_SALE_TIME_REMAINING_DAYS");
				Regex days = new Regex(@"{DAYS}");
				pattern = days.Replace(pattern, time.Days.ToString());
			}
			else
			{
				pattern = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_SALE_TIME_REMAINING_HOURS");
				Regex minutes = new Regex(@"{SECONDS}");
				pattern = minutes.Replace(pattern, time.Seconds.ToString());
			}

			Regex hours = new Regex(@"{HOURS}");
			Regex minutes2 = new Regex(@"{MINUTES}");

			pattern = hours.Replace(pattern, time.Hours.ToString());
			pattern = minutes2.Replace(pattern, time.Minutes.ToString());

			timer.text = pattern;
		}
	}

	private void AddRewards()
	{
		rewardList.AddRewardItems(quest);
	}

	public void ToggleDetails()
	{
		GameObject go = UIManager.Instance.PushMenu("menu_quest_details");
		go.GetComponent<QuestDetailScript>().Init(quest);
	}

	public void CollectQuest()
	{
		// The parent menu can lock collection, which makes this a no-op.
		if (GetComponentInParent<GoalMenuScript>().lockCollection)
		{
			return;
		}

		GameQuestCollect collectCommand = GameServerState.Instance.questCollect(quest);
		Offer offer = GameServerState.Instance.findBestOffer(collectCommand, false);
		GameServerState.Instance.applyOffer(collectCommand, offer);
		if (GameServerState.Instance.commandValidate(collectCommand) == ServerCommand.ValidationCode.SUCCESS)
		{
			// Rewards are read before the command executes.
			System.Collections.Generic.IList<InventoryEntity> commandRewards = GameServerState.Instance.commandReward(collectCommand);
			GameServerState.Instance.commandExecute(collectCommand);

			foreach (InventoryEntity entity in commandRewards)
			{
				// Rewards without static data get no HUD feedback.
				if (entity.getStaticData() == null)
				{
					continue;
				}

				// Items visible in the inventory animate from the UI manager object; others are
				// passed null.
				UIManager.Instance.hud.ItemGained(entity.getInventoryVisible() ? UIManager.Instance.gameObject : null, entity, false);
			}

			// The reward list is handed back to GameServerState after use.
			GameServerState.ReturnInventoryEntityList(commandRewards, true);

			//Since the daily quest has been collected, we need to tell the server that we are awaiting a new quest.  We do this by sending a QuestRequest Command.
			if (quest.isGenerated())
			{
				// A collected daily requests a new quest with flag false and clears the menu's
				// waiting state; execution happens only if the request validates.
				GameRequestQuests requestQuestCommand = GameServerState.Instance.questRequest(false);
				Offer questOffer = GameServerState.Instance.findBestOffer(requestQuestCommand, false);
				GameServerState.Instance.applyOffer(requestQuestCommand, questOffer);
				menu.WaitingForReplacement = false;
				if (GameServerState.Instance.isValidCommand(requestQuestCommand, false))
				{
					GameServerState.Instance.commandExecute(requestQuestCommand);
				}
			}

			// Listeners run in order after the rewards and the daily request.
			for(int i = 0; i < OnGoalCollected.Count; i++)
			{
				OnGoalCollected[i](this);
			}
			// play particles to help show the reward
			menu.particles.Play();
		}
	}

	public void ReplaceDailyQuest()
	{
		GameReplaceDailyQuest replaceDailyCommand = GameServerState.Instance.replaceQuest(quest);
		Offer offer = GameServerState.Instance.findBestOffer(replaceDailyCommand, false);
		GameServerState.Instance.applyOffer(replaceDailyCommand, offer);
		ServerCommand.ValidationCode result = GameServerState.Instance.commandValidate(replaceDailyCommand);
		if(result == ServerCommand.ValidationCode.SUCCESS)
		{
			string confirmationMessage = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("REPLACE_DAILY_QUEST_CONFIRMATION");
			Regex currencyCount = new Regex(@"{COST}");
			// Cost and currency name come from the first replacement requirement.
			confirmationMessage = currencyCount.Replace(confirmationMessage, GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements[0].getCount().ToString());
			Regex currencyType = new Regex(@"{CURRENCY}");
			string currency = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements[0].getStaticData().getName());
			confirmationMessage = currencyType.Replace(confirmationMessage, currency);

			GameObject confirmation = UIManager.Instance.DisplayConfirmation(confirmationMessage);
			// Nothing is spent yet; the replacement runs in the handler only if the player
			// confirms.
			confirmation.GetComponent<ConfirmationScript>().ConfirmationSubmitted += QuestListEntryScript_ConfirmationSubmitted;
		}
		else if(result == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
		{
			// With too little currency, the goals menu closes and the buy screen opens for this
			// command; any other validation code does nothing.
			menu.CloseButtonPressed();
			UIManager.Instance.DisplayBuyCurrency("ERROR_INSUFFICIENT_CURRENCY", replaceDailyCommand);
		}
	}

	private void QuestListEntryScript_ConfirmationSubmitted(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
	{
		if(args.confirmed)
		{
			// The command and offer are rebuilt and executed without validating again.
			GameReplaceDailyQuest replaceDailyCommand = GameServerState.Instance.replaceQuest(quest);
			Offer offer = GameServerState.Instance.findBestOffer(replaceDailyCommand, false);
			GameServerState.Instance.applyOffer(replaceDailyCommand, offer);
			GameServerState.Instance.commandExecute(replaceDailyCommand);
			for(int i = 0; i < GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements.Count; i++)
			{
				InventoryEntity inv = GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements[i];
				// Each replacement requirement is shown as removed, using a new entity with the
				// same id and count.
				UIManager.Instance.hud.ItemRemoved(new InventoryEntity(inv.getDatabaseID(), inv.getCount()));
			}

			// The menu stays waiting until a collected daily clears the flag in CollectQuest.
			menu.WaitingForReplacement = true;
			for (int i = 0; i < OnDailyGoalReplaced.Count; i++)
			{
				OnDailyGoalReplaced[i](this);
			}
		}
	}
}
