/*
 * Runs the goals menu, which lists either the player's active quests or the achievements in a
 * scrolling NGUI grid. Init resets the entry lookups and starts PopulateList as a coroutine. That
 * coroutine sorts the server's list, builds rows across frames, sends expire and view commands,
 * appends completed achievement chains and repositions the grid, after which
 * GridRepositionComplete slides the rows in and releases lockCollection. Comparing activeListType
 * with listTypeToDisplay decides whether a run clears the grid or keeps the existing rows and adds
 * only the missing ones. Row events for collection or daily replacement destroy that row and
 * repopulate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using DG.Tweening;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class GoalMenuScript : MenuScript
{
	public GameObject contents;
	public GameObject loadingSpinner;
	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject closeButton;
	public GameObject questEntryPrefab;
	public GameObject achievementPrefab;
	public UIButton questsButton;
	public UIButton achievementsButton;
	public ParticleSystem particles;
	public GameObject achievementNotification;
	/// <summary>
	/// When the same list is rebuilt, each row's animationRoot is parked under this transform and
	/// tweened back once the grid has repositioned.
	/// </summary>
	public Transform reparentTarget;
	public Collider fader;

	/// <summary>
	/// Per-row delay in seconds for the fly-in, so the row at sibling index 3 starts 0.3 s after
	/// the first.
	/// </summary>
	protected const float ENTRY_RELEASE_DELAY = 0.1f;
	
	private Grid worldGrid;
	
	private QuestMenuManager manager;
	
	/// <summary>
	/// Rows keyed by live quest instance ID, so a repopulate never adds a second row for the same
	/// quest.
	/// </summary>
	private Dictionary<int, GoalListEntry> instanceGoalEntryLookup;
	/// <summary>
	/// Completed-achievement rows keyed by static database ID.
	/// </summary>
	private Dictionary<int, GoalListEntry> staticGoalEntryLookup;

	private enum ListType { LIST_TYPE_QUESTS, LIST_TYPE_ACHIEVEMENTS};

	private ListType listTypeToDisplay;
    /// <summary>
    /// Starts different from listTypeToDisplay, whose default and Start value is the quests list,
    /// so the first populate clears the grid and builds every row.
    /// </summary>
    private ListType activeListType = ListType.LIST_TYPE_ACHIEVEMENTS;

	// New quest
	private bool waitingForReplacement;
	private QuestListEntryScript placeholder;
	/// <summary>
	/// Highest locked count seen since the last ClearList; it offsets where new quest rows are
	/// inserted.
	/// </summary>
	private int activeLockedQuests;

    private const int ACHIEVEMENT_SCROLL_MOMENTUM = 50;
    private const int QUEST_SCROLL_MOMENTUM = 50;
    
    protected Coroutine populateCoroutine;

	/// <summary>
	/// Set to true while a populate runs and cleared in GridRepositionComplete.
	/// </summary>
	public bool lockCollection = false;
	
	// Properties To Set //
	public QuestMenuManager Manager
	{
		set {manager = value;}
	}
	
	public bool WaitingForReplacement
	{
		get{return waitingForReplacement;}
		set{waitingForReplacement = value;}
	}

	protected override void Start()
	{
		ScaleToScreen();
		
		listTypeToDisplay = ListType.LIST_TYPE_QUESTS;
		
		base.Start();

		// The HUD context bar stays disabled while the menu is open; Pop enables it again.
		UIManager.Instance.hud.contextbar_.Disable();
	}
	
    protected void StartPopulate()
    {
        // Stopping an earlier run keeps two coroutines from adding rows to the same grid at once.
        if (populateCoroutine != null)
        {
            StopCoroutine(populateCoroutine);
            populateCoroutine = null;
        }

        populateCoroutine = StartCoroutine(PopulateList());
    }

	public override void Init()
	{
		base.Init();
		
		// The fader collider is enabled only when there is no current island.
		if (fader != null)
		{
			IslandDataContainer currentIsland = GameStateManager.Instance.GetCurrentIsland();
			if (currentIsland == null)
			{
				fader.enabled = true;
			}
			else
			{
				fader.enabled = false;
			}
		}
		DOTween.defaultTimeScaleIndependent = true;
		
		
		// Fresh lookups on each Init; they must exist before PopulateList or ClearList touch them.
		instanceGoalEntryLookup = new Dictionary<int, GoalListEntry>();
		staticGoalEntryLookup = new Dictionary<int, GoalListEntry>();

		if (manager != null)
		{
			// Restores the flag that CloseButtonPressed stored on the manager at the last close.
			waitingForReplacement = manager.GoalMenuWaiting;
		}

        StartPopulate();
	}
	
    private void PopMenuEventHandler()
	{
        UIManager.Instance.PopMenu();
	}
    
	protected override void cameraScroller_TouchPassed()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);
	}
	
	// Transition Events //
	public override void Show()
	{
		base.Show();
		
		TweenAlpha tween_alpha = contents.GetComponent<TweenAlpha>() as TweenAlpha;
		tween_alpha.enabled = true;
		tween_alpha.PlayForward();
	}
		
	public override void Pop()
    {
        base.Pop();
		
		TweenAlpha tween_alpha = contents.GetComponent<TweenAlpha>() as TweenAlpha;
		// TransitionComplete runs once the fade-out has finished.
		EventDelegate.Add(tween_alpha.onFinished, TransitionComplete);
		tween_alpha.PlayReverse();
		UIManager.Instance.hud.contextbar_.Enable();
	}
	
	public void CloseButtonPressed()
	{
		// Stores the waiting flag on the manager so the next Init can restore it.
		manager.GoalMenuWaiting = waitingForReplacement;
		
		UIManager.Instance.PopMenu();
	}
	
	// SCROLLING LIST //
	private void ClearList()
	{
		loadingSpinner.SetActive(true);
		loadingSpinner.GetComponent<TweenRotation>().PlayForward();

        // Only the tab that is not being displayed stays clickable.
        questsButton.isEnabled = (listTypeToDisplay == ListType.LIST_TYPE_ACHIEVEMENTS);
        achievementsButton.isEnabled = (listTypeToDisplay == ListType.LIST_TYPE_QUESTS);

		activeLockedQuests = 0;

		instanceGoalEntryLookup.Clear();
		staticGoalEntryLookup.Clear();
		
		// Children are destroyed one at a time from index 0 until the grid reports none left.
		while (grid.gameObject.transform.childCount > 0)
		{
			NGUITools.Destroy(grid.gameObject.transform.GetChild(0).gameObject);
		}
		
	    scrollView.ResetPosition();
	}
	
	// POPULATE LIST //
	private IEnumerator PopulateList()
	{
		// Panel restriction stays off and lockCollection on until GridRepositionComplete, so rows
		// can move freely during the rebuild.
		scrollView.restrictWithinPanel = false;
		lockCollection = true;
		IEnumerable<Quest> unorderedList = new List<Quest>();
		switch (listTypeToDisplay)
		{
		    case ListType.LIST_TYPE_QUESTS:
			    unorderedList = GameServerState.Instance.getQuestManager().getActiveQuests(GameServerState.Instance.getActivePlayer());
			    break;
		    case ListType.LIST_TYPE_ACHIEVEMENTS:
                unorderedList = GameServerState.Instance.getQuestManager().getActiveAchievements(GameServerState.Instance.getActivePlayer());
			    break;
		    default:
			    Debug.LogErrorFormat("ERROR: Unsupported goals list requested ({0}).", listTypeToDisplay.ToString());
			    break;
		}

		// Switching list type clears the grid; rebuilding the same type keeps the existing rows.
		if (activeListType != listTypeToDisplay)
		{
			ClearList();
		}
		
	    // Order: done quests first, then generated ones, then those with a timer active now, then
	    // higher sortPriority, then lower database ID; false sorts before true, hence the
	    // negations.
	    var newQuestResult = unorderedList.OrderByDescending(q => q.IsDone)
	                                    .ThenBy(q => !q.isGenerated())
	                                    .ThenBy(q => !q.timer.isActiveAt(GameServerState.Instance.getTime()))
	                                    .ThenByDescending(q => q.getStaticQuest().sortPriority)
	                                    .ThenBy(q => q.getStaticQuest().getDatabaseID());
	                        
        // Materialised once, so the loop and the Count() call below do not rerun the query.
        unorderedList = newQuestResult.ToList();               
	            
		int numLockedQuests = 0;

		int index = 0;

		DateTime startTime = DateTime.Now;

		// We already have the list populated, just need to reparent.
        if (activeListType == listTypeToDisplay)
		{
    		// Existing rows' animation roots are parked so GridRepositionComplete can slide them
    		// back after the grid moves.
    		SendAnimRootsTo(reparentTarget);
		}

		// Any daily placeholder from an earlier run is unhooked and destroyed before the rows are
		// rebuilt.
		if (placeholder != null)
		{
			placeholder.OnDailyGoalReplaced -= questListEntry_OnDailyGoalReplaced;
			NGUITools.Destroy(placeholder.gameObject);
			placeholder = null;
		}

		var viewedQuestIds = new List<int>();
		foreach (Quest quest in unorderedList)
		{
		    // New quests are recorded before the skip checks below, so quests skipped or expired
		    // in this pass are still reported as viewed.
		    if (listTypeToDisplay == ListType.LIST_TYPE_QUESTS && quest.IsNew)
		    {
		        viewedQuestIds.Add(quest.getStaticQuest().getDatabaseID());
		    }
		    
			ServerTime currentTime = GameServerState.Instance.getTime();
			// Quests with property 4 are skipped, as is every quest with an inactive timer after
			// the first one.
			if (quest.getStaticQuest().hasProperty(4) ||
			    	(!quest.timer.isActiveAt(currentTime) && numLockedQuests > 0))
			{
				continue;
			}

            // An unfinished quest whose timer has expired gets an expire command; if it validates
            // and runs, the quest gets no row, otherwise the quest carries on through the checks
            // below.
            if (listTypeToDisplay == ListType.LIST_TYPE_QUESTS &&
                quest.timer.hasExpired(currentTime) && !quest.IsDone)
            {
                var expire = GameServerState.Instance.questExpire(quest);
                var expireOffer = GameServerState.Instance.findBestOffer(expire, false);
                GameServerState.Instance.applyOffer(expire, expireOffer);
                if (GameServerState.Instance.commandValidate(expire) == ServerCommand.ValidationCode.OK)
                {
                    GameServerState.Instance.commandExecute(expire);
                    continue;
                }
            }

			// numLockedQuests stays at most 1 here: the first inactive quest is counted, and later
			// ones were skipped above.
			if (!quest.timer.isActiveAt(currentTime) && numLockedQuests == 0)
			{
				numLockedQuests ++;
			}

			// Only quests with property 2, or done quests with an inactive timer, get a row; the
			// rest still advance index.
			if (quest.getStaticQuest().hasProperty(2) ||
			    	(!quest.timer.isActiveAt(currentTime) && quest.IsDone))
			{
				// This quest isn't in the list yet.
				if (!instanceGoalEntryLookup.ContainsKey(quest.GetInstanceID()))
				{
					// add item
					if (listTypeToDisplay == ListType.LIST_TYPE_QUESTS)
					{
						GameObject questEntry = NGUITools.AddChild(grid.gameObject, questEntryPrefab);
						
						if (activeListType == listTypeToDisplay)
						{
							// Inserting at index plus activeLockedQuests puts a new row among the
							// kept rows at its sorted place; a freshly cleared list just appends.
							questEntry.transform.SetSiblingIndex(index+activeLockedQuests);
						}
						else
						{										
							questEntry.transform.SetAsLastSibling();
						}

                        var questScript = questEntry.GetComponent<QuestListEntryScript>();
                        // Rows start with animationRoot hidden; GridRepositionComplete shows and
                        // animates them.
                        questScript.animationRoot.SetActive(false);
						questScript.AddEntry(quest, this);
						questScript.OnGoalCollected += questListEntry_OnGoalCollected;
						questScript.OnDailyGoalReplaced += questListEntry_OnDailyGoalReplaced;
                        
						instanceGoalEntryLookup.Add(quest.GetInstanceID(), questScript);
					}
					else
					{
						GameObject achievementEntry = NGUITools.AddChild(grid.gameObject, achievementPrefab);
						// Achievement rows go to sibling position Count()-1 of the sorted list,
						// e.g. 12 quests place the row at index 11.
						achievementEntry.transform.SetSiblingIndex(unorderedList.Count()-1);						
						var achievementScript = achievementEntry.GetComponent<AchievementListEntry>();
                        achievementScript.animationRoot.SetActive(false);
                        achievementScript.AddEntry(quest, this);
						achievementScript.OnGoalCollected += questListEntry_OnGoalCollected;
						instanceGoalEntryLookup.Add(quest.GetInstanceID(), achievementScript);
					}
				}
			}
			index ++;

			//Make sure we dont waste too much time populating.
			if ((DateTime.Now - startTime).TotalMilliseconds >= 16f)
			{
				yield return null;
				startTime = DateTime.Now;
			}
		}

        // All new quests are marked viewed in one command after the loop.
        if (viewedQuestIds.Count > 0)
        {
            var questView = GameServerState.Instance.questView(viewedQuestIds);
            var viewOffer = GameServerState.Instance.findBestOffer(questView, false);
            GameServerState.Instance.applyOffer(questView, viewOffer);
            if (GameServerState.Instance.isValidCommand(questView, true))
            {
                GameServerState.Instance.commandExecute(questView);
            }
        }

		// With no locked quest there is no replacement to wait for.
		if (numLockedQuests == 0)
		{
			waitingForReplacement = false;
		}

		// activeLockedQuests only grows until the next ClearList resets it.
		if (numLockedQuests > activeLockedQuests)
		{
			activeLockedQuests = numLockedQuests;
		}

		if (listTypeToDisplay == ListType.LIST_TYPE_ACHIEVEMENTS)
		{
			// Completed chains are appended after the live achievements.
			PopulateCompletedAchievements();
		}

		// Hooked before Reposition; GridRepositionComplete unhooks itself.
		grid.onReposition += GridRepositionComplete;

		grid.Reposition();
		
		if (activeListType != listTypeToDisplay)
		{
		    scrollView.ResetPosition();
		}

		// Set only when a run reaches its end, so a run stopped midway by StartPopulate leaves
		// activeListType unchanged.
		activeListType = listTypeToDisplay;

        populateCoroutine = null;
	}
	
	private void SendAnimRootsTo(Transform reparentTarget)
	{
	    var scriptList = grid.GetChildList();
        for (var i = 0; i < scriptList.Count; i ++)
        {
            var entry = scriptList[i].GetComponent<GoalListEntry>();

            if (entry != null)
            {
                entry.animationRoot.transform.SetParent(reparentTarget);
            }
        }
	}
	
	/// <summary>
	/// Creates a daily placeholder row only when the player has reached the daily unlock level and
	/// has fewer daily quests than the maximum, otherwise returns null; an index of -1 appends the
	/// row.
	/// </summary>
	private QuestListEntryScript AddPlaceholderDaily(int index = -1)
	{
        if (GameServerState.Instance.getPlayerLevel() >= GameServerState.Instance.getStaticData().getDailyQuestStaticState().dailyUnlockLevel &&
            GameServerState.Instance.getQuestManager().getNumDailyQuests(GameServerState.Instance.getActivePlayer()) <
            GameServerState.Instance.getStaticData().getDailyQuestStaticState().maxDailyQuests)
        {		
			GameObject entry = NGUITools.AddChild(grid.gameObject, questEntryPrefab);
			if (index != -1)
			{
				entry.transform.SetSiblingIndex(index);
			}
			else
			{
				entry.transform.SetAsLastSibling();
			}
			
			// Its content is visible at once only when the same list type is being rebuilt.
			entry.GetComponent<QuestListEntryScript>().animationRoot.SetActive(activeListType == listTypeToDisplay);
			entry.GetComponent<QuestListEntryScript>().AddPlaceholderEntry(this, waitingForReplacement);
			
			return entry.GetComponent<QuestListEntryScript>();
		}

		return null;
	}

	private void PopulateCompletedAchievements()
	{
		List<QuestStatic> completedAchievements = new List<QuestStatic>();

		// Add completed achievements
	    var achievements = GameServerState.Instance.getStaticData().achievementList();
		for (int i = 0; i < achievements.Count; i ++)
		{            
            // Filter out non-achievements
			if (achievements[i].hasProperty(1))
			{
				completedAchievements.Add(achievements[i]);
			}
		}

		// Find tier to show.
		List<QuestStatic> achievementsToShow = new List<QuestStatic>();
		for (int i = 0; i < completedAchievements.Count; i ++)
		{
			QuestStatic currentAchievement = completedAchievements[i];

			// Uncollected first tiers are skipped; collected ones are resolved to their last
			// collected tier.
			if (GameServerState.Instance.getQuestManager().isQuestCollected(GameServerState.Instance.getActivePlayer(), currentAchievement))
			{
				currentAchievement = HighestTierAchievement(currentAchievement);
				
				if (currentAchievement!= null)
				{
					achievementsToShow.Add(currentAchievement);
				}
			}
		}

		for (int i = 0; i < achievementsToShow.Count; i ++)
		{
			// One row per database ID; an existing row is moved to the end so completed rows stay
			// after the live ones.
			if (!staticGoalEntryLookup.ContainsKey(achievementsToShow[i].getDatabaseID()))
			{
				GameObject achievementEntry = NGUITools.AddChild(grid.gameObject, achievementPrefab);
				AchievementListEntry achievementScript = achievementEntry.GetComponent<AchievementListEntry>();
                achievementScript.animationRoot.SetActive(false);
                achievementScript.AddCompletedEntry(achievementsToShow[i], this);
				staticGoalEntryLookup.Add(achievementsToShow[i].getDatabaseID(), achievementScript);
			}
			else
			{
				AchievementListEntry achievementScript = staticGoalEntryLookup[achievementsToShow[i].getDatabaseID()] as AchievementListEntry;
				achievementScript.transform.SetAsLastSibling();
			}
		}
	}
	
	/// <summary>
	/// Walks down through collected children, restarting the scan at each new level, and returns
	/// the last tier only if it ends the chain. Example: with A → B → C, B collected but not C, the
	/// walk stops at B, which still has a follow-up, so the result is null; with C collected too it
	/// returns C.
	/// </summary>
	private QuestStatic HighestTierAchievement(QuestStatic currentQuest)
	{
		QuestStatic highestTierQuest = null;

		int i = 0;
		while (i < currentQuest.next.Length)
		{
			if (GameServerState.Instance.getQuestManager().isQuestCollected(GameServerState.Instance.getActivePlayer(), currentQuest.next[i]))
			{
				// Step down to the collected child and check its children.
				currentQuest = currentQuest.next[i];
				i = 0;
			}
			else
			{
				i ++;
			}
		}

		// Only report the achievement once the end of its chain is reached.
		if (currentQuest.next.Length == 0)
		{
			highestTierQuest = currentQuest;
		}
		
		return highestTierQuest;
	}
	
	private void GridRepositionComplete()
	{
		loadingSpinner.SetActive(false);
		
		List<Transform> scriptList = grid.GetChildList();
		float panelHeight = grid.transform.parent.GetComponent<UIPanel>().height;
		// maxEntries is how many rows fit in the panel, e.g. 600 / 120 = 5, so rows at sibling
		// indices 0 to 5 fly in and later rows are placed directly.
		int maxEntries = Mathf.RoundToInt(panelHeight/grid.cellHeight);

		GoalListEntry entry = null;
		foreach (var child in scriptList)
        {
            entry = child.gameObject.GetComponent<GoalListEntry>();

		    if (entry != null)
		    {
                entry.animationRoot.SetActive(true);

				if (entry.animationRoot.transform.parent == entry.transform) // not sent to the reparent target
				{
					UIWidget widget = entry.GetComponent<UIWidget>();

					if (child.GetSiblingIndex() <= maxEntries)
					{
						// Killing first stops any running tween on this root, so two tweens never
						// move it at once.
						DG.Tweening.DOTween.Kill(entry.animationRoot.gameObject);
						// Starts a full screen height below and eases to -30 over 0.35 s,
						// staggered by sibling index; the scroll bars update as each tween ends.
						entry.animationRoot.transform.localPosition = new Vector3(0, -Screen.height, 0);
						entry.animationRoot.transform.DOLocalMoveY(-30f, 0.35f).SetEase(Ease.OutQuad).SetDelay(child.GetSiblingIndex() * ENTRY_RELEASE_DELAY).OnComplete(()=>{scrollView.UpdateScrollbars();});
					}
					else
					{
						entry.animationRoot.transform.localPosition = new Vector3(0, -30f, 0);
					}
				}
				else
				{
					// Parked roots go back under their row and ease to -30 from wherever they are.
					DG.Tweening.DOTween.Kill(entry.animationRoot.gameObject);
					entry.animationRoot.transform.SetParent(entry.transform);
					entry.animationRoot.transform.DOLocalMoveY(-30f, 0.35f).SetEase(Ease.OutQuad);
				}

		    }
        }

		// Unhooked so later Reposition calls do not rerun this; collection and panel restriction
		// resume.
		grid.onReposition -= GridRepositionComplete;
		lockCollection = false;
		scrollView.restrictWithinPanel = true;
	}
	
	private void TweenFinished()
	{
		// Removes itself from the tweener that fired, so it runs once for each subscription.
		EventDelegate.Remove(UITweener.current.onFinished, TweenFinished);

		scrollView.InvalidateBounds();
		
	}
	
	// Child Events //
	private void questListEntry_OnGoalCollected(GoalListEntry entry)
	{
		// Unhooks, drops the lookup entry, destroys the row and repopulates the same list type, so
		// the other rows are kept and reparented.
		entry.OnGoalCollected -= questListEntry_OnGoalCollected;

		if (instanceGoalEntryLookup.ContainsKey(entry.getQuest().GetInstanceID()))
		{
			instanceGoalEntryLookup.Remove(entry.getQuest().GetInstanceID());
		}

		scrollView.restrictWithinPanel = false;
		NGUITools.Destroy(entry.gameObject);
		UpdateList();
	}

	private void questListEntry_OnDailyGoalReplaced(QuestListEntryScript entry)
	{
		// Same removal steps as for a collected goal, for a replaced daily quest.
		entry.OnDailyGoalReplaced -= questListEntry_OnDailyGoalReplaced;
		
		if (instanceGoalEntryLookup.ContainsKey(entry.getQuest().GetInstanceID()))
		{
			instanceGoalEntryLookup.Remove(entry.getQuest().GetInstanceID());
		}
		
		NGUITools.Destroy(entry.gameObject);
		UpdateList();
	}

	// Button Events //
	public void RefreshList()
	{
		// Clears first, so even the same list type is rebuilt from an empty grid.
		ClearList();
		
		StartPopulate();
	}
	
	public void UpdateList()
	{
		StartPopulate();
	}
	
	public void ViewAchievements()
	{
		listTypeToDisplay = ListType.LIST_TYPE_ACHIEVEMENTS;
		RefreshList();
		
		// Opening achievements hides the notification if it is showing.
		if (achievementNotification.activeInHierarchy)
		{
			ToggleAchievementNotification();
		}

        scrollView.momentumAmount = ACHIEVEMENT_SCROLL_MOMENTUM;
	}
	
	public void ViewQuests()
	{
		listTypeToDisplay = ListType.LIST_TYPE_QUESTS;
		RefreshList();

        scrollView.momentumAmount = QUEST_SCROLL_MOMENTUM;
	}
	
	public void ToggleAchievementNotification()
	{
		achievementNotification.SetActive(!achievementNotification.activeInHierarchy);
	}
}
