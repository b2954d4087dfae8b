/*
 * Drives the goals menu button's badges and daily quest requests. Start subscribes to the quest
 * manager's QuestUpdate, QuestAdded and AchievementUpdate events and the HUD's level-up event, and
 * OnDestroy removes the same handlers. The new-quest badge counts new, active daily quests; the
 * updated badge replaces it when a daily progresses or completes; ToggleMenu clears both when it
 * opens the goals menu. Daily quests are requested at start and on level-ups at or above the
 * unlock level. Quest updates can also launch tutorials keyed by quest id.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;

[RequireComponent(typeof(QuestNotificationManager))]
public class QuestMenuManager : MonoBehaviour
{
	public GameObject newQuestNotification;
	public UILabel newQuestCounter;
	public GameObject updatedQuestNotification;

	/// <summary>
	/// Parallel lists: the quest id at questIdKeys[i] launches tutorialSetValues[i].
	/// </summary>
	public List<int> questIdKeys;
	public List<TutorialSet> tutorialSetValues;

  private GameObject questMenu;
	private int numNewQuests;
	private bool achievementCompleted;
	private bool goalMenuWasWaiting;

	private Dictionary<int, TutorialSet> questTriggeredTutorials = new Dictionary<int, TutorialSet>();
  /// <summary>
  /// Database ids already counted into the new-quest badge since the menu was last opened;
  /// ToggleMenu clears them.
  /// </summary>
  private List<int> ids = new List<int>();
	/// <summary>
	/// Achievement quests already reported as complete this session; later updates for them are ignored.
	/// </summary>
	private List<int> achievementIds = new List<int>();

	public bool GoalMenuWaiting
	{
		get
		{
			return goalMenuWasWaiting;
		}
		set
		{
			goalMenuWasWaiting = value;
		}
	}

	void Start()
	{
		newQuestNotification.SetActive(false);
		updatedQuestNotification.SetActive(false);

		GameServerState.Instance.getQuestManager().QuestUpdate += QuestMenuManager_QuestCompleted;
		GameServerState.Instance.getQuestManager().QuestAdded += QuestMenuManager_QuestAdded;
		GameServerState.Instance.getQuestManager().AchievementUpdate += QuestMenuManager_AchievementUpdate;

		// Requests only at or above the unlock level and when the daily count is not already the
		// maximum.
		if(GameServerState.Instance.getPlayerLevel() >= GameServerState.Instance.getStaticData().getDailyQuestStaticState().dailyUnlockLevel
			&& GameServerState.Instance.getQuestManager().getNumDailyQuests(GameServerState.Instance.getActivePlayer()) != GameServerState.Instance.getStaticData().getDailyQuestStaticState().maxDailyQuests)
		{
			SendDailyQuestRequest();
		}

		// Pairs entries up to the shorter list; a repeated quest id makes Dictionary.Add throw.
		for (int i = 0; i < Math.Min(questIdKeys.Count, tutorialSetValues.Count); i++)
		{
			questTriggeredTutorials.Add(questIdKeys[i], tutorialSetValues[i]);
		}

		UIManager.Instance.hud.PlayerLevelUp += PlayerLeveledUp;
		numNewQuests = getNumNewQuests();
		if(numNewQuests != 0)
		{
			newQuestNotification.SetActive(true);
			newQuestNotification.GetComponent<TweenScale>().PlayForward();
			newQuestCounter.gameObject.SetActive(true);
			newQuestCounter.text = numNewQuests.ToString();
		}
	}

	private void OnDestroy()
	{
		GameServerState.Instance.getQuestManager().QuestUpdate -= QuestMenuManager_QuestCompleted;
		GameServerState.Instance.getQuestManager().QuestAdded -= QuestMenuManager_QuestAdded;
		GameServerState.Instance.getQuestManager().AchievementUpdate -= QuestMenuManager_AchievementUpdate;

		UIManager.Instance.hud.PlayerLevelUp -= PlayerLeveledUp;
	}

	public void ToggleMenu()
	{
		// Opens the menu when it is absent or not on top, otherwise closes it.
		if(questMenu == null || UIManager.Instance.TopMenu() != questMenu.gameObject)
		{
      if (UIManager.Instance.TopMenu() != null) {
        UIManager.Instance.PopAll();
      }

			newQuestNotification.SetActive(false);
			updatedQuestNotification.SetActive(false);
      questMenu = UIManager.Instance.PushMenu("menu_goals");
			// Manager is set before Init so the menu can reach this component during setup.
			questMenu.GetComponent<GoalMenuScript>().Manager = this;
			questMenu.GetComponent<GoalMenuScript>().Init();

			// A pending achievement completion is shown once, then cleared.
			if(achievementCompleted)
			{
				if (questMenu.GetComponent<GoalMenuScript>() != null)
				{
					questMenu.GetComponent<GoalMenuScript>().ToggleAchievementNotification();
				}
				achievementCompleted = false;
			}

			numNewQuests = 0;
			ids.Clear();
			newQuestCounter.gameObject.SetActive(false);
		}
		else if(UIManager.Instance.TopMenu() == questMenu.gameObject)
		{
			UIManager.Instance.PopMenu();
			questMenu = null;
		}
	}

  private void QuestMenuManager_QuestAdded(Quest quest)
  {
    // Each quest id bumps the badge at most once until the menu is next opened.
    if (ids.Contains(quest.getStaticQuest().getDatabaseID()))
    {
      return;
    }
    // Added quests are ignored while the goals menu is on top.
    if(questMenu == null || (questMenu != null && UIManager.Instance.TopMenu() != questMenu.gameObject))
	{
	    // Only dailies count, and only while the updated badge is hidden; the count is recomputed
	    // from all active quests rather than incremented.
	    if(quest.getStaticQuest().hasProperty(QuestPropertyName.Daily) &&
			!updatedQuestNotification.activeInHierarchy)
      {
	        numNewQuests = getNumNewQuests();
		    if(numNewQuests != 0)
	        {
		        newQuestNotification.SetActive(true);
		        newQuestNotification.GetComponent<TweenScale>().PlayForward();
		        ids.Add(quest.getStaticQuest().getDatabaseID());
		        newQuestCounter.gameObject.SetActive(true);
		        newQuestCounter.text = numNewQuests.ToString();
	        }
	    }
    }
  }

	private int getNumNewQuests()
	{
		int counter = 0;
		var quests = GameServerState.Instance.getQuestManager().getActiveQuests(GameServerState.Instance.getActivePlayer());
		foreach (var currentQuest in quests)
		{
			// A quest counts when it is daily, its timer is active now, and it is marked new.
			if (currentQuest.getStaticQuest().hasProperty(QuestPropertyName.Daily) &&
				currentQuest.timer.isActiveAt(GameServerState.Instance.getTime()))
			{
				if (currentQuest.IsNew)
				{
					counter++;
				}
			}
		}
		return counter;
	}

  private void QuestMenuManager_QuestCompleted (Quest quest, QuestGoalBase completedGoal)
  {
    if (quest.getStaticQuest().hasProperty(QuestPropertyName.Daily))
    {
      // Daily progress queues a notification and swaps the new badge for the updated badge.
      GetComponent<QuestNotificationManager>().AddNotification(quest, completedGoal);
      updatedQuestNotification.SetActive(true);
      newQuestNotification.SetActive(false);
    }
    else if (quest.Events.Contains(QuestEventName.OBSTACLE_REMOVE_REWARD))
    {
      UIManager.Instance.DisplayNotification("NOTIFICATION_OBSTACLE_REWARD");
    }

    // Tutorials are not launched while visiting.
    if (!GameServerState.Instance.isVisiting() && questTriggeredTutorials.ContainsKey(quest.getStaticQuest().getDatabaseID()))
    {
      UIManager.Instance.hud.LaunchTutorial(questTriggeredTutorials[quest.getStaticQuest().getDatabaseID()]);
    }
  }

	private void QuestMenuManager_AchievementUpdate(Quest quest, QuestGoalBase completedGoal)
	{
		if (achievementIds.Contains(quest.getStaticQuest().getDatabaseID()))
		{
			return;
		}

		if (quest.IsDone)
		{
			// A quest is recorded only once done, so earlier partial updates are still reported
			// and later ones are ignored.
			achievementIds.Add(quest.getStaticQuest().getDatabaseID());
		}
		var achievements = quest.getStaticQuest().achievementData;
		for (int i = 0; i < achievements.Count; i++)
		{
			if (!String.IsNullOrEmpty(achievements[i].id))
			{
				// Progress is the log count over the goal target, e.g. 3 of 10 reports 0.3.
				AchievementManager.ReportAchievement(achievements[i].Platforms, achievements[i].id, (float) quest.log.count / (float) quest.getStaticQuest().goals.count.count);
			}
		}

		if (quest.getStaticQuest().hasProperty(QuestPropertyName.Daily))
		{
			if (quest.IsDone)
			{
				GetComponent<QuestNotificationManager>().AddNotification(quest, completedGoal);
				updatedQuestNotification.SetActive(true);
				newQuestNotification.SetActive(false);
				// ToggleMenu consumes this flag the next time it opens the menu.
				achievementCompleted = true;
			}
		}
	}

	private void PlayerLeveledUp(int level)
	{
		// Below the unlock level, level-ups send no request; at or above it, every level-up
		// requests.
		if (level < GameServerState.Instance.getStaticData().getDailyQuestStaticState().dailyUnlockLevel)
		{
			return;
		}

		SendDailyQuestRequest();
	}

	private void SendDailyQuestRequest()
	{
		// The request flag is true only when the player has no daily quests; execution happens
		// only if the command validates.
		GameRequestQuests requestQuestCommand = GameServerState.Instance.questRequest(GameServerState.Instance.getQuestManager().getNumDailyQuests(GameServerState.Instance.getActivePlayer()) == 0);
		Offer questOffer = GameServerState.Instance.findBestOffer(requestQuestCommand, false);
		GameServerState.Instance.applyOffer(requestQuestCommand, questOffer);
		if (GameServerState.Instance.isValidCommand(requestQuestCommand, false))
		{
			GameServerState.Instance.commandExecute(requestQuestCommand);
		}
	}
}
