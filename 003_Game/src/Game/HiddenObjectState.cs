/*
 * Tracks the hidden objects (crystals) currently spawned across islands in one shared list,
 * ActiveHiddenObjects. getValidCrystalPlacements picks one unlocked grid at random and returns the
 * hidden-object placements that are not too close to an active object on the same island.
 * SpawnCrystal records a new object at a chosen placement. CreateCrystalGameObject instantiates
 * the prefab and returns it without storing it in the object's go field, yet CollectCrystal and
 * RemoveAllCrystals destroy whatever is held in go. CollectCrystal runs the collection command
 * through GameServerState and removes the object only when the command succeeds.
 */
using System;
using Game.Shared;
using System.Collections.Generic;
using Game.Shared.Command;
using UnityEngine;

namespace Game
{

	/// <summary>
	/// One spawned instance; go stays null until something assigns it.
	/// </summary>
	public class HiddenObject
	{
		public HiddenObjectStatic staticData;
		public Vector3 pt;
		public GameObject go;
		public IslandStatic island;

	}
	public class HiddenObjectState
	{
		public List<HiddenObject> ActiveHiddenObjects = new List<HiddenObject>();

		/// <summary>
		/// Seeded once per state from RNG.createSeed, and used here to choose the grid.
		/// </summary>
		RNG uiRng = null;

		public HiddenObjectState()
		{
			uiRng = RNG.create(RNG.createSeed());
		}

		public RNG getUIRng()
		{
			return uiRng;
		}

		/// <summary>
		/// Returns an empty list when no grid matching gridId is unlocked on the island.
		/// </summary>
		public List<GeneralInitialEntityPlacement> getValidCrystalPlacements( IslandStatic island, int gridId, HiddenObjectStatic staticData = null)
		{
			List<GridStatic> spawnableStructures = new List<GridStatic>();
			foreach( GridStatic str in island.Grids)
			{
				if(str.gridId == gridId && GameServerState.Instance.IsGridUnlocked(island.getDatabaseID(), str.gridId))
				{
					spawnableStructures.Add(str);
				}
			}

			List<GeneralInitialEntityPlacement> validPlacements = new List<GeneralInitialEntityPlacement>();

			if(spawnableStructures.Count == 0)
			{
				return validPlacements;
			}
			// All candidates share the requested gridId, so this only chooses between grid entries
			// with that id.
			GridStatic grid = spawnableStructures[getUIRng().rand( spawnableStructures.Count)];


			foreach(GeneralInitialEntityPlacement placement in island.PlaceableLocations)
			{
				// Without staticData, a placement must belong to the chosen grid. With staticData,
				// the placement's entity id must match it and the grid is not checked, and
				// placements with no entity are skipped.
				if( staticData == null )
				{
					if( placement.gridStatic == null || placement.gridStatic.gridId != grid.gridId )
					{
						continue;
					}
				}
				else if( !placement.entity.IsNull )
				{
					if( placement.entity.Id != staticData.getDatabaseID() )
					{
						continue;
					}
				}
				else
				{
					continue;
				}


				// In either branch, placements whose entity is not a HiddenObjectStatic are
				// dropped.
				HiddenObjectStatic instanceData = placement.entity.Object as HiddenObjectStatic;
				if(instanceData != null)
				{
					Vector3 pt = new Vector3(placement.x, placement.y, placement.z);
					bool tooClose = false;
					for(int j = 0; j < ActiveHiddenObjects.Count; j ++)
					{
						if(ActiveHiddenObjects[j].island == island)
						{
							// Compares squared distance against 0.09 (0.3 squared) to avoid a
							// square root. For example, an active object at (0,0,0) and a
							// placement at (0.2,0.2,0) give 0.08, which is under 0.09, so that
							// placement is rejected.
							if( (ActiveHiddenObjects[j].pt - pt).sqrMagnitude < 0.3f*0.3f )
							{
								tooClose = true;
								break;
							}
						}
					}
					if(!tooClose)
					{
						validPlacements.Add(placement);
					}
				}
			}

			return validPlacements;
		}

		public void SpawnCrystal(IslandStatic island, int playerLevel, ServerTime curtime, int gridId, GeneralInitialEntityPlacement placement, HiddenObjectStatic staticData = null)
		{
			// An explicit staticData overrides the type held on the placement.
			HiddenObjectStatic instanceData = staticData;
			if( instanceData == null )
			{
				instanceData = placement.entity.Object as HiddenObjectStatic;
			}

			Vector3 pt = new Vector3(placement.x, placement.y, placement.z);
			AddHiddenObjectInstance(instanceData, island, pt, curtime);
		}

		public void SpawnAllCrystals(IslandStatic island, int playerLevel, ServerTime curTime, int gridId)
		{
		}

		/// <summary>
		/// The new instance has no game object yet.
		/// </summary>
		private void AddHiddenObjectInstance(HiddenObjectStatic staticdata, IslandStatic island, Vector3 pt, ServerTime curtime)
		{

			HiddenObject hiddenObject = new HiddenObject();
			hiddenObject.staticData = staticdata;
			hiddenObject.island = island;
			hiddenObject.pt = pt;

			ActiveHiddenObjects.Add(hiddenObject);


		}

		/// <summary>
		/// The object is parented to the last chunk whose chunkId equals the structure's grid id.
		/// If no chunk matches, it stays at the scene root. global::Grid is the scene component,
		/// not Game.Grid.
		/// </summary>
		public GameObject CreateCrystalGameObject( HiddenObject hiddeninstance, Structure structure)
		{
			GameObject go = GameObject.Instantiate(hiddeninstance.staticData.PrefabInstance);
			go.transform.position = hiddeninstance.pt;
			global::Grid gridList = UnityEngine.Object.FindObjectOfType(typeof(global::Grid)) as global::Grid;
			for (int j = 0; j < gridList.chunks.Length; j++)
            {
                if (gridList.chunks[j].chunkId == structure.getGridId()) {
					go.transform.parent = gridList.chunks[j].transform;
				}
			}
			go.GetComponent<UIHiddenObject>().HiddenObjInstance = hiddeninstance;
			go.GetComponent<UIHiddenObject>().spawningStructure = structure;
			return go;
		}

		/// <summary>
		/// The steps run in order: build the command, then find and apply the best offer, then
		/// validate. Rewards are read before the command executes, and the list is handed back via
		/// ReturnInventoryEntityList only after the HUD has used it. On failure the object stays
		/// active, and a notification keyed "ERROR_" plus the code name is shown.
		/// </summary>
		public bool CollectCrystal(HiddenObject hiddeninstance, ServerTime curtime, Structure structure)
		{
			GameHiddenObjCollect crystalCollection = GameServerState.Instance.hiddenObjCollect(hiddeninstance.staticData, hiddeninstance.island, structure);
			Offer offer = GameServerState.Instance.findBestOffer( crystalCollection );
			GameServerState.Instance.applyOffer(crystalCollection, offer);
            ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(crystalCollection);
			if( code == ServerCommand.ValidationCode.SUCCESS )
			{
				IList<InventoryEntity> rewardEntities = GameServerState.Instance.commandReward( crystalCollection );
				GameServerState.Instance.commandExecute(crystalCollection);
				UIManager.Instance.hud.ItemGained(hiddeninstance.go, rewardEntities, false);
				GameServerState.ReturnInventoryEntityList(rewardEntities);

				// Unity's bool conversion also treats an already destroyed object as false.
				if(hiddeninstance.go)
				{
					GameObject.Destroy(hiddeninstance.go);
				}
				ActiveHiddenObjects.Remove(hiddeninstance);
				return true;
			}
			else
			{	
				if( code == ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE )
				{
					AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundStorageFull);
				}
				else
				{
					AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
				}

				UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
				return false;
			}
		}

		public void RemoveAllCrystals()
		{
			for(int j = 0; j < ActiveHiddenObjects.Count; j ++)
			{
				GameObject.Destroy(ActiveHiddenObjects[j].go);
			}
			ActiveHiddenObjects.Clear();
		}
	}
}
