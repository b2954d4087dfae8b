/*
 * Builds the list of teleport destinations. Init first sends existing rows back to a pool and
 * sorts all islands by teleport level. It then collects every Monster on the core island's grids,
 * and for each monster and each island in its data it prepares a teleport command, applies the
 * best offer and validates it. A monster is filed under an island when the code is accepted and
 * the island is valid for it. One pooled row is shown per island except core, limbo and zodiac,
 * and a row's selection is turned into highlight changes and an IslandSelected event.
 */
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;

public class TeleportIslandList : MonoBehaviour
{
	public GameObject islandEntryPrefab;
	public UIGrid grid;
	public GameObject entityPool;
	public TweenPosition positionTween;
	public TweenScale scaleTween;

	public delegate void IslandSelectedDelegate(IslandSelectedArgs args);
	public event IslandSelectedDelegate IslandSelected;
	
	public class IslandSelectedArgs : System.EventArgs
	{
		public IslandStatic islandStatic;
		public List<Monster> monsterList;
	}

	private Dictionary<IslandStatic, List<Monster>> monsterLists;
	private TeleportIslandEntry selectedIslandEntry;
	private Entity teleporter;

	public void Init(Entity teleporter)
	{
		this.teleporter = teleporter;
		// Child 0 is taken each time because DismissIslandEntry reparents it into the pool, which
		// lowers childCount until the grid is empty.
		while(grid.transform.childCount > 0)
		{
			DismissIslandEntry(grid.transform.GetChild(0).GetComponent<TeleportIslandEntry>());
		}
		
		monsterLists = new Dictionary<IslandStatic, List<Monster>>();

		var islands = GameServerState.Instance.getStaticData().islandList();
        islands.Sort(IslandLevelSort);
		var core = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
		var limbo = GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland();
		var zodiac = GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland();
		
		foreach(var island in islands)
		{
			// Every island gets an empty list up front, so the indexing when filing monsters and
			// when building rows finds a key even for islands with no eligible monsters.
			monsterLists.Add(island, new List<Monster>());
		}


		var grids = core.getGrids();
		var allCoreMonsters = new List<Monster>();
		foreach(var gridLoaded in grids.Values)
		{
			var entities = GameServerState.Instance.getEntitiesOnGrid(core.getDatabaseID(), gridLoaded.gridId);
			if(entities != null)
			{
				foreach(var curr in entities.Values)
				{
					if(curr is Monster)
					{
						allCoreMonsters.Add(curr as Monster);
					}
				}
			}
		}

        
		foreach(var monsterStatic in allCoreMonsters)
		{
			MonsterDataContainer container = GameServerState.Instance.getStaticData().monsterContainer(monsterStatic.getStaticData().getDatabaseID());
            foreach (MonsterDataContainer.IslandEntry islandEntry in container.IslandData)
            {
                IslandDataContainer dataContainer = GameServerState.Instance.getStaticData().islandContainer(islandEntry.island.Id);

                GameTeleportPrep2 command = GameServerState.Instance.teleportPrep(teleporter, monsterStatic, dataContainer.getDatabaseID());
                Offer offer = GameServerState.Instance.findBestOffer(command, false);
                // Validation runs after the best offer is applied, so the code reflects the
                // command with that offer attached.
                GameServerState.Instance.applyOffer(command, offer);
                ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(command);

                // REQUIREMENTS_NOT_MET and INSUFFICIENT_CURRENCY still count, so monsters the
                // player cannot yet afford or qualify with are included. Every other code drops
                // the monster for that island.
                if (code == ServerCommand.ValidationCode.OK ||
                    code == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET ||
                    code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
                {
                    if ((monsterStatic.getStaticData() as MonsterStatic).isValidIsland(islandEntry.island.Id))
                    {
                        monsterLists[dataContainer.IslandInfo].Add(monsterStatic);
                    }
                }
            }
		}

		foreach(var island in islands)
		{
			// These are reference comparisons against the player's core, limbo and zodiac island
			// objects.
			if(island != core && island != limbo && island != zodiac)
			{
				var entry = RetrieveIslandEntry();
				entry.gameObject.transform.parent = grid.gameObject.transform;
				entry.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();
				entry.Init(island, monsterLists[island]);
				// The handler is removed before it is added, because pooled rows keep their
				// subscriptions and would otherwise raise IslandSelected twice.
				entry.EntrySelected -= TeleportIslandEntry_EntrySelected;
				entry.EntrySelected += TeleportIslandEntry_EntrySelected;
			}
		}
		
		grid.Reposition();
	}

	/// <summary>
	/// Takes the first pooled row if there is one, or else creates one from the prefab under the
	/// pool. The caller must reparent it to the grid, or the next call returns the same row.
	/// </summary>
	private TeleportIslandEntry RetrieveIslandEntry()
	{
		TeleportIslandEntry entry = null;
		if(entityPool.transform.childCount > 0)
		{
			entry = entityPool.transform.GetChild(0).GetComponent<TeleportIslandEntry>();
		}
		else
		{
			entry = NGUITools.AddChild(entityPool, islandEntryPrefab).GetComponent<TeleportIslandEntry>();
		}
		return entry;
	}

	/// <summary>
	/// Rows are parked under the pool rather than destroyed, keeping their state and event
	/// subscriptions for reuse.
	/// </summary>
	private void DismissIslandEntry(TeleportIslandEntry islandEntry)
	{
		islandEntry.transform.parent = entityPool.transform;
	}

	private void TeleportIslandEntry_EntrySelected(TeleportIslandEntry.EntrySelectedArgs args)
	{
		// With no IslandSelected listener, the highlight is not updated either.
		if(IslandSelected != null)
		{
			IslandSelectedArgs islandArgs = new IslandSelectedArgs();
			islandArgs.islandStatic = args.islandStatic;
			islandArgs.monsterList = args.monsters;

			if(selectedIslandEntry != null)
			{
				selectedIslandEntry.SetSelected(false);
			}

			selectedIslandEntry = args.selectedEntry;
			selectedIslandEntry.SetSelected(true);

			IslandSelected.Invoke(islandArgs);
		}
	}

    /// <summary>
    /// Ascending by teleport level, so levels 5, 1, 3 sort to 1, 3, 5. Ties return 0, and List.Sort
    /// does not guarantee their order.
    /// </summary>
    public static int IslandLevelSort(IslandStatic a, IslandStatic b)
    {
        
        int aTeleportLevel = a.teleportLevel;
        int bTeleportLevel = b.teleportLevel;

        return aTeleportLevel.CompareTo(bTeleportLevel);
    }
}
