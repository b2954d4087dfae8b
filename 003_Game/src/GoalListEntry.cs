/*
 * Base row for the goals menu list. It binds one quest to a title label, an icon and a tinted
 * backing, or binds only the quest's static data for a completed entry, and stretches the row
 * across its grandparent. Subclasses call AddObjective once per goal: each call creates a row
 * under objectiveList from objectivePrefab, initialises it through QuestEntryObjectiveScript and
 * anchors it below the previous row, with lastObjectiveEntry carrying that chain between calls.
 * AddEntry or AddCompletedEntry must run first, because AddObjective reads quest and questStatic.
 */
using System;
using UnityCommon;
using Game;
using Game.Shared;
using UnityEngine;

public class GoalListEntry : MonoBehaviour
{
	public delegate void OnGoalCollectedDelegate(GoalListEntry entry);

	/// <summary>
	/// Listeners are held in this helper and called in index order;
	/// QuestListEntryScript.CollectQuest fires them with this entry after a successful collection.
	/// </summary>
	public EventHandlerHelper<OnGoalCollectedDelegate> OnGoalCollected = new EventHandlerHelper<OnGoalCollectedDelegate>();

	public UILabel name;
	public GameObject objectiveList;
	public GameObject objectivePrefab;
	public UI2DSprite questIcon;
	public UI2DSprite backing;
	/// <summary>
	/// Backing tints: AddEntry picks completed or non-completed from the quest's done state, while
	/// the locked-daily tint is used for static-only entries and by the subclass for placeholder
	/// and locked daily rows.
	/// </summary>
	public Color completedBacking;
	public Color nonCompletedBacking;
	public Color lockedDailyBacking;
	public GameObject animationRoot;

	protected Quest quest;
	protected QuestStatic questStatic;
	protected GoalMenuScript menu;

	/// <summary>
	/// Most recently anchored objective row; the next row hangs below it, and null means the next
	/// row will be the first.
	/// </summary>
	protected GameObject lastObjectiveEntry;

	public virtual void AddEntry(Quest quest, GoalMenuScript menu)
	{
		this.menu = menu;
		// With a null quest (placeholder rows), only the menu is stored and the row is still
		// anchored; labels, icon and tint are left as they are.
		if (quest != null)
		{
			this.quest = quest;
			questStatic = quest.getStaticQuest();
			name.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(quest.getStaticQuest().Title);
			questIcon.load(quest.getStaticQuest().IconRef);

			backing.color = quest.IsDone ? completedBacking : nonCompletedBacking;
		}

		UpdateEntryAnchors();
	}

	public virtual void AddCompletedEntry(QuestStatic questStatic, GoalMenuScript menu)
	{
		this.menu = menu;
		// Clearing quest makes AddObjective initialise rows with a null log and fall back to
		// questStatic's goal description.
		this.quest = null;

		this.questStatic = questStatic;
		name.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(questStatic.Title);
		questIcon.load(questStatic.IconRef);

		backing.color = lockedDailyBacking;

		// Same horizontal stretch as UpdateEntryAnchors.
		UIWidget widget = GetComponent<UIWidget>();
		widget.leftAnchor.target = transform.parent.parent;
		widget.leftAnchor.absolute = 50;
		widget.rightAnchor.target = transform.parent.parent;
		widget.rightAnchor.absolute = -50;
		widget.updateAnchors = UIRect.AnchorUpdate.OnStart;
		widget.ResetAndUpdateAnchors();
	}

	/// <summary>
	/// Stretches the row to its grandparent with a 50 px inset on each side; anchors resolve once
	/// at start, and ResetAndUpdateAnchors applies them immediately.
	/// </summary>
	protected void UpdateEntryAnchors()
	{
		UIWidget widget = GetComponent<UIWidget>() as UIWidget;
		widget.leftAnchor.target = transform.parent.parent;
		widget.leftAnchor.absolute = 50;

		widget.rightAnchor.target = transform.parent.parent;
		widget.rightAnchor.absolute = -50;

		widget.updateAnchors = UIRect.AnchorUpdate.OnStart;
		widget.ResetAndUpdateAnchors();
	}

	protected void AnchorObjectiveEntry(GameObject currentObjectiveEntry)
	{
		if (lastObjectiveEntry != null)
		{
			UIWidget widget;
			widget = currentObjectiveEntry.GetComponent<UIWidget>();
			// Top edge sits at the previous row's bottom (relative 0).
			widget.leftAnchor.Set(lastObjectiveEntry.transform, 0, 0);
			widget.rightAnchor.Set(lastObjectiveEntry.transform, 1, 0);
			widget.topAnchor.Set(lastObjectiveEntry.transform, 0, 0);
			// Bottom edge is the previous row's bottom minus the previous row's height, so for
			// example a previous row 40 high gives this row a 40 px span directly beneath it.
			widget.bottomAnchor.Set(lastObjectiveEntry.transform, 0, -lastObjectiveEntry.GetComponent<UIWidget>().height);

			widget.updateAnchors = UIRect.AnchorUpdate.OnStart;
			widget.ResetAndUpdateAnchors();
		}
		else
		{
			UIWidget widget = currentObjectiveEntry.GetComponent<UIWidget>();
			// First row: pinned to the parent's top, extending 15 px past the parent's right edge,
			// with its own height below the top.
			widget.leftAnchor.Set(currentObjectiveEntry.transform.parent, 0, 0);
			widget.rightAnchor.Set(currentObjectiveEntry.transform.parent, 1, 15);
			widget.topAnchor.Set(currentObjectiveEntry.transform.parent, 1, 0);
			widget.bottomAnchor.Set(currentObjectiveEntry.transform.parent, 1,
				-currentObjectiveEntry.GetComponent<UIWidget>().height);

			widget.updateAnchors = UIRect.AnchorUpdate.OnStart;
			widget.ResetAndUpdateAnchors();
		}
	}

	protected void AddObjective(QuestGoalBase objective, int objectiveIndex, bool setInactive = false)
	{
		GameObject entryObject = NGUITools.AddChild(objectiveList, objectivePrefab);
		// Rows built without a live quest get a null log.
		if (quest == null)
		{
			entryObject.GetComponent<QuestEntryObjectiveScript>().Init(objective, null, objectiveIndex);
		}
		else
		{
			entryObject.GetComponent<QuestEntryObjectiveScript>().Init(objective, quest.log, objectiveIndex);
		}
		if (setInactive)
		{
			entryObject.GetComponent<QuestEntryObjectiveScript>().objectiveToggle.gameObject.SetActive(false);
		}

		// Only the first row falls back to a quest-level description, and only when Init left its
		// label empty.
		if (String.IsNullOrEmpty(entryObject.GetComponent<QuestEntryObjectiveScript>().objectiveLabel.text) &&
			objectiveIndex == 0)
		{
			if (quest != null)
			{
				entryObject.GetComponent<QuestEntryObjectiveScript>().objectiveLabel.text = quest.Description;
			}
			else
			{
				entryObject.GetComponent<QuestEntryObjectiveScript>().objectiveLabel.text = questStatic.goals.Description;
			}
		}

		// Anchoring reads lastObjectiveEntry, so it must run before that field is moved to the new
		// row.
		AnchorObjectiveEntry(entryObject);

		lastObjectiveEntry = entryObject;
	}

	public Quest getQuest()
	{
		return quest;
	}
}
