/*
 * Builds a scrollable list of the islands a monster belongs to. It leaves out islands missing from
 * the player's static data, the core island and the limbo island. Each row is taken from the pool
 * object's children, or created from the prefab when the pool is empty. The row is moved under the
 * grid, linked to this scroll view and initialised. The grid is then sorted by ascending teleport
 * level.
 */
using UnityEngine;
using Game;
using UnityCommon.Util;

public class MonsterInfoIslandList : MonoBehaviour 
{
	public GameObject islandEntryPrefab;
	public UIGrid grid;
	public GameObject entityPool;

	public void Init(MonsterStatic monster)
	{
        MonsterDataContainer monsterContainer = GameServerState.Instance.getStaticData().monsterContainer(monster.getDatabaseID());

		IslandStatic currentIsland = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
		IslandStatic limboIsland = GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland();

		foreach(MonsterDataContainer.IslandEntry islandEntry in monsterContainer.IslandData)
		{
            IslandDataContainer islandContainer = GameServerState.Instance.getStaticData().islandContainer(islandEntry.island.Id);
			
			//make sure the player has the island static
            if(GameServerState.Instance.getStaticData().island(islandContainer.getDatabaseID()) != null && 
			   islandContainer.IslandInfo != currentIsland &&
			   islandContainer.IslandInfo != limboIsland)
			{
	
				MonsterInfoIslandEntry islandEntryComponent = RetrieveIslandEntry();
				// Reparenting takes the entry out of the pool, so the next retrieval gets a
				// different child instead of this one again.
				islandEntryComponent.gameObject.transform.parent = grid.gameObject.transform;
				// Lets dragging a row scroll the whole list.
				islandEntryComponent.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();
				islandEntryComponent.Init(islandContainer.IslandInfo, monster);
			}
		}
		
		//sort by teleport level
		grid.onCustomSort = IslandSortByLevel;
		// Reposition applies onCustomSort, so the sort must be set before this call.
		grid.Reposition();
	}
	
	private MonsterInfoIslandEntry RetrieveIslandEntry()
	{
		MonsterInfoIslandEntry tempEntry = null;
		
		//check child count to see if there is an object to reuse
		if (entityPool.transform.childCount > 0) 
		{
			// Reuses the first pooled child; it leaves the pool only when the caller reparents it.
			tempEntry = entityPool.transform.GetChild(0).GetComponent<MonsterInfoIslandEntry>();
		} 
		else 
		{
			//create and add a object
			tempEntry = NGUITools.AddChild(entityPool, islandEntryPrefab).GetComponent<MonsterInfoIslandEntry>();
		}
		
		return tempEntry;
	}
	
	private static int IslandSortByLevel(Transform island1, Transform island2)
	{
		MonsterInfoIslandEntry island1Entry = island1.GetComponent<MonsterInfoIslandEntry>();
		MonsterInfoIslandEntry island2Entry = island2.GetComponent<MonsterInfoIslandEntry>();
		
		// Ascending order: levels 10 and 25 compare as negative, so the level 10 island comes
		// first.
		return island1Entry.IslandStatic.teleportLevel.CompareTo(island2Entry.IslandStatic.teleportLevel);
	}
}
