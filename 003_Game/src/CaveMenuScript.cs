/*
 * Runs the cave menu. Grid monsters are listed as draggable entries, and only the first drop point
 * is used. Dropping a monster there returns any current occupant to its origin, parks the new
 * sprite and starts the mission-details coroutine for that monster. Grabbing an entry unsubscribes
 * its own handler and hides the details once the slot is empty. Start only gathers the drop
 * points, so dropPoints must be filled before any drop arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;

public class CaveMenuScript : MenuStructureScript {
	
	public GameObject monsterEntryPrefab;
	public CaveMissionDetails missionDetails;
	public UIGrid monsterGrid;
	public UIPanel monsterPanel;
	
	public Transform reparentTarget;
	public UIDropZone dropZone;
	private Coroutine detailsRoutine;

	protected override void Start()
	{
		GatherDropPoints();
	}

	public override void Init()
	{ 
		base.Init();
		
		ScaleToScreen();
		dropZone.Init(target, true);
		PopulateMonsterList();
		
		if (target is UICave)
		{
			missionDetails.Init((target as UICave));
			// Details are prepared for the cave but stay hidden until a monster is dropped.
			missionDetails.gameObject.SetActive(false);
		}
	}

	private void PopulateMonsterList()
	{
		Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
		List<UIMonster> monsters = grid.GridMonsters();
		foreach(UIMonster monster in monsters)
		{
			// Uses Unity's object truth test, so null or destroyed monsters get no entry.
			if (monster)
			{
				GameObject obj = NGUITools.AddChild(monsterGrid.gameObject, monsterEntryPrefab);
				CaveMonsterEntry entry = obj.GetComponent<CaveMonsterEntry>();
				entry.Init(this, monsterPanel.GetComponent<UIScrollView>(), monster);
				entry.EntryDropped += new CaveMonsterEntry.EntryDroppedDelegate(this.dtdp_ItemDropped);
				entry.EntryGrabbed += new CaveMonsterEntry.EntryGrabbedDelegate(this.dtdp_ItemGrabbed);
			}
		}
	}
	
	public override void Pop(){
		base.Pop();
		UIManager.Instance.hud.contextbar_.ShowDefault();
		TransitionComplete();
	}

	/// <summary>
	/// Returns true as soon as any drop point has no children, and false if every point is filled
	/// or there are none.
	/// </summary>
	public bool CanDrop()
	{
		foreach (GameObject dp in dropPoints)
		{
			if (dp.transform.childCount == 0)
			{
				return true;
			}
		}
		return false;
	}

	private void dtdp_ItemDropped(CaveMonsterEntry entry)
	{
		if (entry.dropSprite.IsOver(dropZone.gameObject) && dropPoints.Count > 0)
		{
			GameObject dropPoint = dropPoints[0];
		
			// Moves every current occupant back under its original parent and to its origin until
			// the slot is empty, so the slot holds at most the new monster.
			while (dropPoint.transform.childCount > 0)
			{
				DraggableUIElement item = dropPoint.transform.GetChild(0).gameObject.GetComponent<DraggableUIElement>();
				item.gameObject.transform.parent = item.MParent;
				item.ReturnToOrigin(true);
				NGUITools.MarkParentAsChanged(item.gameObject);
			}
			GameObject dropObj = entry.dropSprite.gameObject;
			dropObj.transform.parent = dropPoint.transform;
			dropObj.layer = LayerMask.NameToLayer("HUD");
			TweenPosition tp = dropObj.GetComponent<TweenPosition>();
			tp.SetStartToCurrentValue();
			tp.to = Vector3.zero;
			tp.ResetToBeginning();
			tp.PlayForward();
			// Subscribes the grab handler again because dtdp_ItemGrabbed removes itself. The
			// placed entry then reacts exactly once to its next grab.
			entry.EntryGrabbed += new CaveMonsterEntry.EntryGrabbedDelegate(dtdp_ItemGrabbed);
			
			if (entry.ReferenceMonster.InstanceItem is Monster)
			{
				// Stops any running details coroutine first, so only the details of the last
				// dropped monster are shown.
				if (detailsRoutine != null)
				{
					StopCoroutine(detailsRoutine);
				}
				detailsRoutine = StartCoroutine(missionDetails.ShowDetails(entry.ReferenceMonster.InstanceItem as Monster));
			}
			
			if (missionDetails.IsHidden())
			{
				missionDetails.gameObject.SetActive(true);
				missionDetails.Show();
			}
		}
		else
		{
			entry.dropSprite.ReturnToOrigin(true);
		}
	}

	private void dtdp_ItemGrabbed(CaveMonsterEntry entry)
	{
		// Removal works with a new delegate instance because delegates compare equal by target and
		// method.
		entry.EntryGrabbed -= new CaveMonsterEntry.EntryGrabbedDelegate(dtdp_ItemGrabbed);
		
		// Hides the details only if the first drop point holds no child at that moment.
		if (!missionDetails.IsHidden() && dropPoints.Count > 0 && dropPoints[0].transform.childCount == 0)
		{
			missionDetails.Hide();
		}
	}

}
