/*
 * Lists the monsters that can be teleported to one island. The first Init gathers every Monster on
 * the core island's grids and passes them to the second. That overload sends old rows back to a
 * pool, adds a pooled row for each matching island entry of each monster, sets up the row's drag
 * behavior and drop handler, and sorts active rows first. A drop over the menu target raises
 * MonsterDropped and remembers the dragged element until ReturnDropped sends it back, while any
 * other drop returns it at once.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared.Command;
using UnityEngine;

public class TeleportMonsterList : MonoBehaviour
{
	public GameObject monsterEntryPrefab;
	public UIGrid grid;
	public GameObject entityPool;
	public TweenAlpha alphaTween;
	public TweenScale scaleTween;
	public UIScrollView scrollView;

	public delegate void MonsterDroppedDelegate(MonsterDroppedArgs args);
    public event MonsterDroppedDelegate MonsterDropped;

	public class MonsterDroppedArgs : System.EventArgs
    {
        public Monster monster;
        public IslandStatic islandStatic;
        public GameObject gameObject;
        public GameTeleportPrep2 command;
    }

	/// <summary>
	/// Holds only the most recent successful drop, and ReturnDropped clears it.
	/// </summary>
	private DraggableUIElement dropped;

	private TeleporterMenuScript parent;
	private IslandStatic islandStatic;

	public void Init(TeleporterMenuScript parent, IslandStatic islandStatic)
	{
		IslandStatic core = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
		var grids = core.getGrids();
		var allCoreMonsters = new List<Monster>();
		foreach(var gridLoaded in grids.Values)
		{
			var entities = GameServerState.Instance.getEntitiesOnGrid(core.getDatabaseID(), gridLoaded.gridId);
			if(entities == null)
			{
				continue;
			}
			foreach(var curr in entities.Values)
			{
				if(curr is Monster)
				{
					allCoreMonsters.Add(curr as Monster);
				}
			}
		}
		
		Init(parent, islandStatic, allCoreMonsters);
	}

	public void Init(TeleporterMenuScript parent, IslandStatic islandStatic, List<Monster> monsters)
	{
		this.parent = parent;
		this.islandStatic = islandStatic;
		scrollView.ResetPosition();
		grid.onCustomSort = TeleportMonsterSort;
		
		// Child 0 is taken each time because dismissing reparents it into the pool, which shrinks
		// the grid until it is empty.
		while(grid.transform.childCount > 0)
		{
			DismissIslandEntry(grid.transform.GetChild(0).GetComponent<TeleportMonsterEntry>());
		}

		foreach(var monsterStatic in monsters)
		{
            MonsterDataContainer monsterContainer = GameServerState.Instance.getStaticData().monsterContainer(monsterStatic.getStaticData().getDatabaseID());
            // A monster whose data lists the same island more than once gets one row per matching
            // entry.
            foreach (MonsterDataContainer.IslandEntry islandEntry in monsterContainer.IslandData)
            {
                IslandDataContainer dataContainer = GameServerState.Instance.getStaticData().islandContainer(islandEntry.island.Id);
			    // This is a reference comparison between the island info object and the island
			    // this list was opened for.
			    if(dataContainer.IslandInfo == islandStatic)
			    {
                    TeleportMonsterEntry entry = RetrieveMonsterEntry();
                    entry.transform.parent = grid.transform;
                    entry.Init(parent, monsterStatic, islandStatic);
                    entry.GetComponent<UIDragScrollView>().scrollView = scrollView;
                    // With returnWhenDropped off, the element stays where it was dropped until
                    // dtdp_ItemDropped decides whether to send it back.
                    entry.draggable.reparentTarget = parent.reparentTarget;
                    entry.draggable.returnWhenDropped = false;
                    // The handler is removed first because pooled rows keep their subscriptions
                    // between uses.
                    entry.EntryDropped -= dtdp_ItemDropped;
                    entry.EntryDropped += dtdp_ItemDropped;
			    }
            }
		}

		grid.sorting = UIGrid.Sorting.Custom;
		grid.onCustomSort = MonsterTeleportSort;
		grid.Reposition();
		scrollView.ResetPosition();
	}

    /// <summary>
    /// Comparing B to A orders true before false, so active rows come first. For example, A active
    /// and B inactive gives false.CompareTo(true) = -1, which puts A ahead.
    /// </summary>
    public static int MonsterTeleportSort(Transform a, Transform b)
    {
        TeleportMonsterEntry entryA = a.GetComponent<TeleportMonsterEntry>();
        TeleportMonsterEntry entryB = b.GetComponent<TeleportMonsterEntry>();
        
        return entryB.Active.CompareTo(entryA.Active);
    }

	private void dtdp_ItemDropped(TeleportMonsterEntry entry)
	{
		// A drop counts only when there is a listener and the element is over the menu target's
		// object. Otherwise it goes straight back.
		if(MonsterDropped != null && entry.DraggableUIElement.IsOver(parent.target.gameObject))
		{
			MonsterDroppedArgs args = new MonsterDroppedArgs();
			args.islandStatic = islandStatic;
			args.monster = entry.Monster;
			args.gameObject = entry.DraggableUIElement.gameObject;
			args.command = entry.TeleportPrepCommand;
			dropped = entry.DraggableUIElement;
			MonsterDropped.Invoke(args);
		}
		else
		{
			entry.DraggableUIElement.ReturnToOrigin(true);
		}
	}

	/// <summary>
	/// Reuses the first pooled row, or creates one from the prefab under the pool. The caller moves
	/// it to the grid so the next call gets a different row.
	/// </summary>
	private TeleportMonsterEntry RetrieveMonsterEntry()
	{
		TeleportMonsterEntry entry = null;
		if(entityPool.transform.childCount > 0)
		{
			entry = entityPool.transform.GetChild(0).GetComponent<TeleportMonsterEntry>();
		}
		else 
		{
			entry = NGUITools.AddChild(entityPool, monsterEntryPrefab).GetComponent<TeleportMonsterEntry>();
		}
		return entry;
	}

	private void DismissIslandEntry(TeleportMonsterEntry islandEntry)
	{
		islandEntry.transform.parent = entityPool.transform;
	}
	
	/// <summary>
	/// Sorts by descending level of UIMonster components and treats a pair as equal when either
	/// transform has no UIMonster.
	/// </summary>
	private static int TeleportMonsterSort(Transform monster1, Transform monster2)
	{
        UIMonster uiMonster1 = monster1.GetComponent<UIMonster>();
		UIMonster uiMonster2 = monster2.GetComponent<UIMonster>();

		if(uiMonster1 == null || uiMonster2 == null)
            return 0;

        return uiMonster2.InstanceItem.getLevel().CompareTo(uiMonster1.InstanceItem.getLevel());
    }

	public void Show()
	{
		alphaTween.PlayForward();
		scaleTween.PlayForward();
	}

	public void ReturnDropped()
	{
		if(dropped != null)
		{
			dropped.ReturnToOrigin(true);
			dropped = null;
		}
	}
}
