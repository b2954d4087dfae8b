/*
 * Fills a grid with the monster species that can be placed on one island, marking which ones the
 * player owns, for the satellite help menu. Init runs once per component: it sets the title,
 * gathers owned and placeable species, and starts the Populate coroutine, stopping any earlier run
 * first. Populate orders species by the island's monsterSort list when there is one, otherwise by
 * a packed integer key from GenerateSortValue. It then adds entries spread over several frames.
 */
using Game;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SatelliteMonsterList : MonoBehaviour
{
	public GameObject monsterNameEntryPrefab;

	public UILabel islandTitle;

	public UIGrid monsterGrid;

	private bool initialized;

	/// <summary>
	/// The running Populate coroutine, kept so that a repeated Init can stop it.
	/// </summary>
	private Coroutine populateCo;

	private int islandId = -1;

	public void SetIslandId(int islandId)
	{
		this.islandId = islandId;
	}

	public void Init(SatelliteHelpMenuScript source, int islandId)
	{
		if (initialized)
		{
			return;
		}

		this.islandId = islandId;

		islandTitle.text = SOLVEDEXLocalization.Instance.getString(Game.GameServerState.Instance.getStaticData().island(islandId).getIslandName());

		List<MonsterStatic> ownedMonsters = GameServerState.Instance.getPlayerOwnedMonsters(GameServerState.Instance.getUIPlayer(), islandId);

		if (populateCo != null)
		{
			StopCoroutine(populateCo);
		}

		populateCo = StartCoroutine(Populate(source, ownedMonsters, PlacableMonstersForIsland(islandId), islandId));
	}

	List<MonsterStatic> PlacableMonstersForIsland(int islandId)
	{
		List<MonsterStatic> species = new List<MonsterStatic>();
		List<EntityStatic> monsters = GameServerState.Instance.getStaticData().itemsOfType(Game.Shared.EntityType.MONSTER);

		for (int i = 0; i < monsters.Count; i++)
		{
			MonsterDataContainer dataContainer = GameServerState.Instance.getStaticData().monsterContainer(monsters[i].getDatabaseID());
			// A species is added once for each of its IslandData entries that names this island.
			foreach (var entry in dataContainer.IslandData) {
				if (entry.island.Id == islandId) {
					species.Add(monsters[i] as MonsterStatic);
				}
			}
		}
		return species;
	}

	/// <summary>
	/// Packs sort keys into bit ranges: bit 30 marks a locked species, its level goes at bit 23,
	/// gene count at bit 19, lowest gene index at bit 15, and bit 14 marks a diamond first cost,
	/// with the level again at bit 7. For an unlocked level-5 species with 2 genes, lowest gene
	/// index 3 and a coin cost: (2&lt;&lt;19)|(3&lt;&lt;15)|(5&lt;&lt;7) = 1147520.
	/// </summary>
	static int GenerateSortValue(MonsterStatic entityStatic, int islandId)
	{
		InventoryEntity firstCost = entityStatic.getCost(islandId)[0];

		int level = GameServerState.Instance.getPlayerLevel();
		int sortValue = 0;

		// Locked
		if (entityStatic.getLevel() > level)
		{
			sortValue |= 0x40000000;
			sortValue |= entityStatic.getLevel() << 23;
		}

		// Gene
		MonsterStatic monsterStatic = entityStatic as MonsterStatic;
		if (monsterStatic != null)
		{
			// Gene cnt
			sortValue |= monsterStatic.getGenes().Count << 19;

			// Lowest gene index
			int maxValue = int.MaxValue;
			for (int i = 0; i < monsterStatic.getGenes().Count; i++)
			{
				int value = GameServerState.Instance.getStaticData().geneIndex(monsterStatic.getGenes()[i]);
				if (value < maxValue)
				{
					maxValue = value;
				}
			}
			sortValue |= maxValue << 15;
		}

		// Res
		if (firstCost.getStaticData().getDatabaseID() == GameServerState.DiamondsID())
		{
			sortValue |= 16384;
		}

		// This is the final sort. Sort by level at last-ditch.
		sortValue |= entityStatic.getLevel() << 7;
		return sortValue;
	}

	public static int StoreSort(MonsterStatic a, MonsterStatic b, int islandId)
	{
		// The difference of the two keys gives ascending order, so unlocked species come before
		// locked ones.
		return GenerateSortValue(a, islandId) - GenerateSortValue(b, islandId);
	}

	/// <summary>
	/// Returns -1 for a species missing from the island's list, so such species sort ahead of
	/// listed ones.
	/// </summary>
	private static int MonsterSortIndex(IslandStatic island, MonsterStatic monster)
	{
		int index = -1;
		for (int i = 0; i < island.monsterSort.Count; i++)
		{
			if (island.monsterSort[i].getDatabaseID() == monster.getDatabaseID())
			{
				index = i;
				break;
			}
		}
		return index;
	}


	System.Collections.IEnumerator Populate(SatelliteHelpMenuScript source, List<MonsterStatic> ownedMonsters, List<MonsterStatic> placableMonsters, int islandId)
	{
		// Reset scroll position back to top
		monsterGrid.GetComponentInParent<UIScrollView>().ResetPosition();

		// Clear current list
		while (monsterGrid.transform.childCount > 0)
		{
			NGUITools.Destroy(monsterGrid.transform.GetChild(0).gameObject);
		}

		// Timestamp for a roughly 16 ms per-frame budget that is checked after each entry.
		var startTime = System.DateTime.Now;

		var island = GameServerState.Instance.getStaticData().island(islandId);

		if (island.monsterSort != null && island.monsterSort.Count > 0)
		{
			// Sort by island data.
			placableMonsters.Sort((l, r) =>
			{
				return MonsterSortIndex(island, l) - MonsterSortIndex(island, r);
			});
		}
		else {
			// Sort based on algorithm.
			placableMonsters.Sort((l, r) =>
			{
				return StoreSort(l, r, islandId);
			});
		}

		for (int i = 0; i < placableMonsters.Count; i++)
		{
			// When backend client uses a cached monster. Not entirely sure why this ever happens or if this is a sign of another bug.
			if (placableMonsters[i].Egg.sprite == null) continue;

			var offering = NGUITools.AddChild(monsterGrid.gameObject, monsterNameEntryPrefab);

			var entry = offering.GetComponent<SatelliteMonsterNameEntry>();
			// An entry is marked as owned when the species appears in the player's owned list.
			entry.Init(placableMonsters[i], ownedMonsters.Contains(placableMonsters[i]), islandId);
			entry.source = source;

			// Repositioning after each addition keeps the partly built list laid out between
			// frames.
			monsterGrid.Reposition();

            if ((System.DateTime.Now - startTime).TotalMilliseconds >= 16)
            {
				// Once 16 ms have passed, the coroutine yields to the next frame and restarts the
				// timer.
				yield return null;
				startTime = System.DateTime.Now;
            }
		}

		// Reset scroll position back to top
		monsterGrid.GetComponentInParent<UIScrollView>().ResetPosition();

		// Set only after every entry is built; an Init call made earlier stops this run and starts
		// over.
		initialized = true;
	}
}
