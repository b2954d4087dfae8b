/*
 * Detail popup for one quest. Init shows the localized title and full description, then adds one
 * objective row under objectiveFrame per goal. Init must set quest before PopulateObjectiveList
 * runs, since every row reads it. A single Goal gives one row; any other goal type, BooleanAND
 * included, gives one row per child goal.
 */
using Game;
using Game.Shared;
using UnityEngine;
using UnityCommon;

public class QuestDetailScript : MenuScript {
	public UILabel questName;
	public UILabel fullDescription;

	public GameObject objectiveFrame;
	public GameObject progressFrame;
	public UISprite questIcon;

	public GameObject objectivePrefab;
	public GameObject progressBarPrefab;

	private Quest quest;

	public void Init(Quest quest) {
		questName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(quest.getStaticQuest().Title);
		fullDescription.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(quest.getStaticQuest().Description);
		this.quest = quest;
		PopulateObjectiveList();
	}

	public void ToggleMenu() {
		// Pop the popup first, then signal that the menu transition finished.
		UIManager.Instance.PopMenu();
		TransitionComplete();
	}

	private void PopulateObjectiveList()
	{
		if (quest.getStaticQuest().goals.goalType == QuestGoalBase.GoalType.Goal)
		{
			AddQuestObjective(quest.getStaticQuest().goals);
		}
		else
		{
			for (int i = 0; i < quest.getStaticQuest().goals.Count; i++)
			{
				AddQuestObjective(quest.getStaticQuest().goals.get(i));
			}
		}

	}

	private void AddQuestObjective (QuestGoalBase objective)
	{
		GameObject entryObject;
		entryObject = NGUITools.AddChild(objectiveFrame, objectivePrefab);
		// A single Goal uses index 0; a list sub-goal uses its own position in the list.
		int index = 0;
		if (quest.getStaticQuest().goals.goalType != QuestGoalBase.GoalType.Goal)
		{
			for (int j = 0; j < quest.getStaticQuest().goals.Count; j++)
			{
				// Match is by reference; an objective not found in the list keeps index 0.
				if (quest.getStaticQuest().goals.get(j) == objective)
				{
					index = j;
					break;
				}
			}
		}
		entryObject.GetComponent<QuestEntryObjectiveScript>().Init(objective, quest.log, index);
	}
}
