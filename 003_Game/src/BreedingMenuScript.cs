/*
 * Runs the breeding menu. Monsters found on the world grid are listed as draggable entries, and
 * dropping one on the drop zone moves its sprite into the first empty drop point. BreedMonsters
 * then reads the monster parked in each point and passes the list to the target's
 * UIBreedingGround. The grab and drop events turn the drop zone's collider on only while a drag is
 * in progress. Awake must run before Init, because Init uses the tweens and lists that Awake sets
 * up.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;

using DG.Tweening;

public class BreedingMenuScript : MenuStructureScript
{
	public GameObject breedingEntryPrefab;
	public GameObject dropSlotPrefab;

	public UIGrid grid;
	public UIScrollView scrollView;

	public GameObject breedingButton;
	public Transform reparentTarget;

	public GameObject levelTwoNotification;
	public UILabel levelNotificationLabel;
	
	public UIDropZone dropZone;
	
	private List<GameObject> monsterList = null;
	private List<UIMonster> gridMonsters = null;
	
	private TweenScale scaleTween;
	private TweenAlpha alphaTween;

	protected override void Start()
	{
		base.Start();
	}

	protected override void Awake()
	{
		base.Awake();
		monsterList = new List<GameObject>();
		gridMonsters = new List<UIMonster>();
		scaleTween = gameObject.GetComponent<TweenScale>();
		alphaTween = gameObject.GetComponent<TweenAlpha>();

		// Puts the configured minimum breeding level into the localized text at
		// {MIN_BREEDING_LEVEL}, so the label is built once per menu instance.
		string localizedMessage = SOLVEDEXLocalization.Instance.getString("NOTIFICATION_MIN_BREED_LEVEL");
		System.Text.RegularExpressions.Regex regex = 
			new System.Text.RegularExpressions.Regex("{MIN_BREEDING_LEVEL}");
		localizedMessage = regex.Replace(localizedMessage, GameServerState.Instance.getStaticData().getPlayerStaticState().minBreedLevel.ToString());
		levelNotificationLabel.text = localizedMessage;
	}

	public override void Init()
	{ 
		ScaleToScreen();
		grid.onCustomSort = BreedingSort;
		// Stores the on-screen scale as the tween's end value, so PlayReverse in Pop shrinks the
		// menu from its current size.
		scaleTween.to = transform.localScale;
		breedingButton.GetComponent<UIFollowEntity>().Init(target, new Vector2(0, -target.GetLocalPosY()) );
		levelTwoNotification.GetComponent<UIFollowEntity>().Init(target, new Vector2(0, 3) );
		dropZone.Init(target, true);
		Populate();
		base.Init();
	}

	private void Populate()
	{
		Grid gridObj = UnityEngine.Object.FindObjectOfType<Grid>();
		List<UIMonster> monsters = gridObj.GridMonsters();
		foreach(UIMonster monster in monsters)
		{
			// Stops at the first null monster, so no entries are made for any later monsters in
			// the list.
			if (monster == null) break;
			GameObject obj = NGUITools.AddChild(grid.gameObject, breedingEntryPrefab);
			BreedingEntry entry = obj.GetComponent<BreedingEntry>();
			entry.Init(this, scrollView, monster);
			// Both drop handlers go on the same multicast event and run in subscription order. The
			// placement logic therefore runs before the drop zone collider is switched off.
			entry.EntryDropped += new BreedingEntry.EntryDroppedDelegate(BreedingMenuScript_ItemDropped);
			entry.EntryDropped += new BreedingEntry.EntryDroppedDelegate(this.monsterList_ElementDropped);  
			entry.EntryGrabbed += new BreedingEntry.EntryGrabbedDelegate(this.monsterList_ElementGrabbed);

			DraggableUIElement uiElement = entry.dropSprite.GetComponent<DraggableUIElement>();
			uiElement.reparentTarget = reparentTarget;
		}

		// A grid with at most one entry is emptied completely, so a single monster is never
		// listed.
		if (grid.transform.childCount <= 1)
		{
			while (grid.transform.childCount > 0)
			{
				NGUITools.Destroy(grid.GetChild(0).gameObject);
			}
		}
	}

	/// <summary>
	/// Only reacts while this menu is on top. Pressing it deselects the target and closes the menu.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (isDown && UIManager.Instance.TopMenu() == gameObject)
		{
			target.Deselect();
			UIManager.Instance.PopMenu();
		}
	}

	public override void Pop()
	{
		base.Pop();
		if (scaleTween && alphaTween)
		{
			// TransitionComplete runs when the fade-out finishes, not as soon as Pop is called.
			EventDelegate.Add(alphaTween.onFinished, TransitionComplete);
			alphaTween.enabled = true;
			alphaTween.PlayReverse();
			scaleTween.enabled = true;
			scaleTween.PlayReverse();
		}
	}


	public void BreedMonsters()
	{
		List<Game.Entity> monsterLst = new List<Game.Entity>();
		foreach (GameObject dp in dropPoints)
		{
			// Every drop point must hold exactly one child. An empty or doubly filled point aborts
			// with a notification before anything is sent.
			if (dp.transform.childCount != 1)
			{
				UIManager.Instance.DisplayNotification("NOTIFICATION_BREEDING_NEED_MONSTERS");
				return;
			}

			Game.Entity monster = null;
			DraggableUIElement draggableUIElement = dp.transform.GetChild(0).GetComponent<DraggableUIElement>();
			BreedingEntry entry = null;
			if (draggableUIElement != null)
			{
				entry = draggableUIElement.MParent.GetComponent<BreedingEntry>();
			}

			if (entry != null)
			{
				monster = entry.ReferenceMonster.InstanceItem;
			}

			// If a monster can't be resolved it is skipped, so the list can end up shorter than
			// the number of drop points.
			if (monster != null) monsterLst.Add(monster);
		}

		target.GetComponent<UIBreedingGround>().BreedMonsters(monsterLst);

		if (UIManager.Instance.TopMenu() == gameObject)
		{
			// Disables the button's collider before closing, so the button can't take a second
			// tap.
			breedingButton.GetComponent<BoxCollider>().enabled = false;
			UIManager.Instance.PopMenu();
		}
	}

	private void BreedingMenuScript_ItemDropped(BreedingEntry entry)
	{
		// Collects the other entries of the same species (same EntityStatic) so they can be greyed
		// out or restored together.
		List<BreedingEntry> entries = new List<BreedingEntry>();
		for (int i = 0; i < grid.transform.childCount; ++i)
		{
			BreedingEntry match = grid.transform.GetChild(i).GetComponent<BreedingEntry>();
			if (match != entry && match.ReferenceMonster.EntityStatic == entry.ReferenceMonster.EntityStatic) entries.Add(match);
		}

		if (entry.DraggableUIElement.IsOver(dropZone.gameObject))
		{
			// An entry below the minimum breed level shows the notification and returns to its
			// origin without taking a drop point.
			if (entry != null && entry.GetMonster().InstanceItem.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().minBreedLevel)
			{
				levelTwoNotification.SetActive(true);
				levelTwoNotification.GetComponent<Animator>().SetTrigger("Enter");
				entry.DraggableUIElement.ReturnToOrigin(false);
				return;
			}
			bool pointAvailable = false;
			foreach (GameObject dp in dropPoints)
			{
				if (dp.transform.childCount == 0)
				{
					GameObject dropObj = entry.DraggableUIElement.gameObject;
					dropObj.transform.parent = dp.transform;
					dropObj.layer = LayerMask.NameToLayer("HUD");
					TweenPosition tp = dropObj.GetComponent<TweenPosition>();
					tp.SetStartToCurrentValue();
					tp.to = Vector2.zero;
					tp.ResetToBeginning();
					tp.PlayForward();
					pointAvailable = true;
					// Moves the sprite to the point's centre (local zero) and shrinks it to 0.4
					// scale over 0.35 seconds.
					dropObj.transform.DOScale(new Vector3(0.4f, 0.4f, 0.4f), 0.35f);

					break;
				}
			}

			if (!pointAvailable)
			{
				entry.DraggableUIElement.ReturnToOrigin(false);
			}

			// Same-species entries are deactivated even when no point was free and the dragged
			// entry went back to its origin.
			SetEntriesActive(entries.ToArray(), false);
		}
		else
		{
			entry.DraggableUIElement.ReturnToOrigin(false);
			SetEntriesActive(entries.ToArray(), true);
		}
	}

	private void SetEntriesActive(BreedingEntry[] entries, bool active)
	{
		foreach (BreedingEntry be in entries) be.SetActive(active, false);
	}

	/// <summary>
	/// Sorts by level in descending order. With a at level 3 and b at level 5, 5.CompareTo(3)
	/// returns 1, so the level-5 entry is placed first.
	/// </summary>
	public static int BreedingSort(Transform a, Transform b)
	{
		Game.Monster aMonster = a.GetComponent<BreedingEntry>().ReferenceMonster.InstanceItem as Game.Monster ;
		Game.Monster bMonster = b.GetComponent<BreedingEntry>().ReferenceMonster.InstanceItem as Game.Monster;

		return bMonster.getLevel().CompareTo(aMonster.getLevel());
	}

	private void monsterList_ElementGrabbed(BreedingEntry entry)
	{
		dropZone.Collider.enabled = true;
	}
	private void monsterList_ElementDropped(BreedingEntry entry)
	{
		dropZone.Collider.enabled = false;
	}
}
