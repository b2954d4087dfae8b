/*
 * Runs a tutorial set as a chain of step prefabs created under this object. AttemptInitialization
 * blocks input and in-app purchases and waits for the set to be ready. Init then picks the set,
 * using the intro tutorial when none is given, and creates the menu. It either launches the first
 * pending step or, when nothing is pending, marks the intro complete on the server and restores
 * the HUD. Each step reports through its advance or reverse event, and the handlers move
 * tutorialIndex and call EndTutorial, which launches the next step or, past the last one, tears
 * everything down.
 */
using Game;
using System;
using System.Collections;
using UnityEngine;

public class TutorialLauncherScript : MonoBehaviour
{
	private TutorialManagerStatic tutorialManager;

	private TutorialBase currentTutorial;

	private GameObject menuPrefab;

	private HUDScript hud;

	/// <summary>
	/// Set once per launcher; a second Init logs an error and keeps the existing set.
	/// </summary>
	private TutorialSet activeTutorialSet;

	/// <summary>
	/// Position in activeTutorialSet.tutorialSteps. FindNextTutorialQuest may move it forward past
	/// finished steps, and a value equal to the step count means the set is done.
	/// </summary>
	private int tutorialIndex;

	/// <summary>
	/// Seconds LaunchNextTutorial waits before building a step; Init sets it to 0 after the first
	/// launch.
	/// </summary>
	private float tutorialDelay;

	/// <summary>
	/// Polls once a second until a Grid exists, then checks each frame until the grid reports its
	/// sync complete, and only then runs Init.
	/// </summary>
	private IEnumerator WaitForGridToSync(TutorialSet tutorialSet)
	{
		Grid grid = null;
		while (grid == null)
		{
			grid = (FindObjectOfType(typeof(Grid)) as Grid);
			yield return new WaitForSeconds(1f);
		}
		while (!grid.SyncToGridComplete)
		{
			yield return new WaitForEndOfFrame();
		}
		this.Init(tutorialSet);
	}

	private IEnumerator LaunchNextTutorial()
	{
		// The step is chosen after the delay, so quest changes made during the wait are taken into
		// account.
		yield return new WaitForSeconds(this.tutorialDelay);
		// This also advances tutorialIndex past steps whose quests are done; if none remain, the
		// index reaches the step count and the set ends below.
		GameServerState.Instance.getQuestManager().CurrentTutorial = this.FindNextTutorialQuest();
		if (this.tutorialIndex >= this.activeTutorialSet.tutorialSteps.Count)
		{
			this.EndTutorial();
			yield break;
		}
		GameObject tutorial = NGUITools.AddChild(base.gameObject, this.activeTutorialSet.tutorialSteps[this.tutorialIndex].TutorialScriptedPrefab);
		this.currentTutorial = tutorial.GetComponent<TutorialBase>();
		// Both handlers unsubscribe from both events before moving the index, so one step can
		// cause at most one advance or reverse.
		this.currentTutorial.AdvanceTutorial += new TutorialBase.TutorialCompleteHandler(this.Launcher_AdvanceTutorial);
		this.currentTutorial.ReverseTutorial += new TutorialBase.TutorialCompleteHandler(this.Launcher_ReverseTutorial);
		this.currentTutorial.Menu = this.menuPrefab.GetComponent<TutorialMenu>();
		this.currentTutorial.Data = this.activeTutorialSet.tutorialSteps[this.tutorialIndex];
		this.currentTutorial.ActionPrefab = this.tutorialManager.ActionPrefab;
		this.currentTutorial.NotificationPrefab = this.tutorialManager.NotificationPrefab;
		this.currentTutorial.HudNotificationPrefab = this.tutorialManager.HUDNotificationPrefab;
		this.currentTutorial.Init();
	}

	private void Launcher_AdvanceTutorial()
	{
		this.currentTutorial.AdvanceTutorial -= new TutorialBase.TutorialCompleteHandler(this.Launcher_AdvanceTutorial);
		this.currentTutorial.ReverseTutorial -= new TutorialBase.TutorialCompleteHandler(this.Launcher_ReverseTutorial);
		// Advancing past the last step leaves the index equal to the count, which EndTutorial
		// treats as the end of the set.
		this.tutorialIndex++;
		this.EndTutorial();
	}

	private void Launcher_ReverseTutorial()
	{
		this.currentTutorial.AdvanceTutorial -= new TutorialBase.TutorialCompleteHandler(this.Launcher_AdvanceTutorial);
		this.currentTutorial.ReverseTutorial -= new TutorialBase.TutorialCompleteHandler(this.Launcher_ReverseTutorial);
		// Reversing from step 0 keeps the index at 0.
		if (this.tutorialIndex > 0)
		{
			this.tutorialIndex--;
		}
		this.EndTutorial();
	}

	/// <summary>
	/// Schedules the next step while the index is still inside the set. Otherwise it finishes the
	/// set: it clears the tutorial objects, tells the set it is done and turns purchases and
	/// level-up back on.
	/// </summary>
	public void EndTutorial()
	{
		if (this.tutorialIndex < this.activeTutorialSet.tutorialSteps.Count)
		{
			base.StartCoroutine(this.LaunchNextTutorial());
		}
		else
		{
			this.DestroyTutorial();
			this.activeTutorialSet.OnTutorialSetDone();
			this.EnableIAP(true);
			UIManager.Instance.hud.EnableLevelUp(true);
			SOLVEDEXTapjoyEvents.TrackEvent("tutorial_complete");
		}
	}

	public void DestroyTutorial()
	{
		// Touch is restored on every island entity and on the grid itself, in case a step locked
		// them.
		Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
		if (grid != null)
		{
			foreach (UIGameEntity current in grid.IslandEntityMap.Values)
			{
				current.AllowTouch = true;
			}
			grid.GridTouchable = true;
		}
		UnityEngine.Object.Destroy(this.menuPrefab);
		this.menuPrefab = null;
		UnityEngine.Object.Destroy(this.currentTutorial);
		this.currentTutorial = null;
		UnityEngine.Object.Destroy(this);
	}

	private void Init(TutorialSet tutorialSet)
	{
		// Input is turned back on here after AttemptInitialization disabled it.
		InputManager.Enabled = true;
		this.tutorialManager = SingletonScriptableObjectWithPath<AllData>.Instance.tutorials;
		// A given set supplies its own menu; otherwise the manager's default menu is used. The
		// menu is created even when nothing will launch, and DestroyTutorial removes it again.
		this.menuPrefab = NGUITools.AddChild(UIManager.Instance.gameObject, (tutorialSet != null) ? tutorialSet.menuPrefab : this.tutorialManager.TutorialMenuPrefab);
		QuestStatic questStatic = null;
		if (this.activeTutorialSet != null)
		{
			Debug.LogError("TutorialLauncher already has an activeTutorialSet.");
		}
		else
		{
			this.activeTutorialSet = ((tutorialSet != null) ? tutorialSet : this.tutorialManager.introTutorial);
		}
		UIManager.Instance.hud.EnableLevelUp(false);
		questStatic = this.FindNextTutorialQuest();
		GameServerState.Instance.getQuestManager().CurrentTutorial = questStatic;
		// Launches only when a set exists, a step still has an active uncollected quest, and the
		// server does not mark the set complete.
		if (this.activeTutorialSet != null && questStatic != null && !this.IsTutorialComplete(this.activeTutorialSet))
		{
			base.StartCoroutine(this.LaunchNextTutorial());
			// StartCoroutine runs up to the first yield at once, so that first wait already used
			// the previous tutorialDelay; the 0 applies to later steps.
			this.tutorialDelay = 0f;
		}
		else
		{
			// Without an argument this checks the intro tutorial. The server command that marks it
			// complete is executed only if it validates OK.
			if (!this.IsTutorialComplete(null))
			{
				Game.Shared.Command.ServerTutorialComplete cmd = GameServerState.Instance.tutorialComplete();
				Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(cmd, false);
				GameServerState.Instance.applyOffer(cmd, offer);
				if (GameServerState.Instance.commandValidate(cmd) == Game.Shared.Command.ServerCommand.ValidationCode.OK)
				{
					GameServerState.Instance.commandExecute(cmd);
				}
			}
			// The goals and view-mode buttons and the sale sticker are restored only when not
			// visiting.
			if (!GameServerState.Instance.isVisiting())
			{
				UIManager.Instance.hud.ShowGoalsButton();
				UIManager.Instance.hud.ShowViewModeButton();
				UIManager.Instance.hud.saleSticker.allowTouch = true;
			}
			UIManager.Instance.hud.contextbar_.Enable();
			UIManager.Instance.hud.EnableLevelUp(true);
			this.EnableIAP(true);
			this.DestroyTutorial();
		}
	}

	/// <summary>
	/// Input and in-app purchases stay disabled until Init launches a step or tears down. A set
	/// that is not ready yet is initialised from its WaitForReady callback.
	/// </summary>
	public void AttemptInitialization(TutorialSet tutorialSet = null)
	{
		InputManager.Enabled = false;
		this.EnableIAP(false);
		if (tutorialSet != null && !tutorialSet.IsReady())
		{
			base.StartCoroutine(tutorialSet.WaitForReady(delegate
			{
				this.Init(tutorialSet);
			}));
		}
		else
		{
			this.Init(tutorialSet);
		}
	}

	/// <summary>
	/// Scans forward from tutorialIndex for the first step whose quest exists, is active and is not
	/// collected, and returns that quest, or null when there is none. num marks the step just after
	/// the last quest step passed, so quest-less steps leading into the found step are kept.
	/// Example: steps A (no quest), B (quest collected), C (no quest) and D (quest active),
	/// starting at 0. B sets num to 2, D matches, and the index becomes 2, so C runs before D. With
	/// no match the index ends at the step count.
	/// </summary>
	private QuestStatic FindNextTutorialQuest()
	{
		int num = this.tutorialIndex;
		while (this.tutorialIndex < this.activeTutorialSet.tutorialSteps.Count)
		{
			QuestStatic tutorialQuest = this.activeTutorialSet.tutorialSteps[this.tutorialIndex].TutorialQuest;
			if (tutorialQuest != null)
			{
				Quest quest = GameServerState.Instance.getQuest(tutorialQuest.ID);
				if (quest != null && GameServerState.Instance.getQuestManager().isQuestActive(GameServerState.Instance.getActivePlayer(), quest) && !GameServerState.Instance.getQuestManager().isQuestCollected(GameServerState.Instance.getActivePlayer(), tutorialQuest))
				{
					this.tutorialIndex = num;
					return tutorialQuest;
				}
				num = this.tutorialIndex + 1;
			}
			this.tutorialIndex++;
		}
		return null;
	}

	/// <summary>
	/// A null argument means the intro tutorial. The intro is queried on the server with null and
	/// any other set with itself; a null set with no manager logs an error and returns false.
	/// </summary>
	public bool IsTutorialComplete(TutorialSet tutorialSet = null)
	{
		if (tutorialSet == null && this.tutorialManager != null)
		{
			tutorialSet = this.tutorialManager.introTutorial;
		}
		if (tutorialSet == null)
		{
			Debug.LogError("Trying to execute IsTutorialComplete() on a null tutorial set.");
			return false;
		}
		return GameServerState.Instance.getPlayerTutorialComplete((!(tutorialSet == this.tutorialManager.introTutorial)) ? tutorialSet : null);
	}

	/// <summary>
	/// The HUDScript is looked up on first use and then cached in hud.
	/// </summary>
	private void EnableIAP(bool enabled)
	{
		if (this.hud == null)
		{
			this.hud = UIManager.Instance.hud.GetComponent<HUDScript>();
		}
		this.hud.SetIAPEnabled(enabled);
	}
}
