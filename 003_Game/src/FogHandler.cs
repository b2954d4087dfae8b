using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game;

public class FogHandler : MonoBehaviour {
	public Transform TargetRoot;
	public AudioClip Sfx;
	public List<GridStatic> auxilaryGrids;

	GridChunk chunk;
	Grid grid;
	bool isunlocked = false;
	Animator animator;
	List<GridChunk> auxGridsToUnlock = null;

	/// <summary>
	/// Init may have found the grid already; otherwise it is looked up here so the sync handler can
	/// be attached.
	/// </summary>
	void Start () {
		Init();
		
		if(grid == null)
		{
			grid = UnityEngine.Object.FindObjectOfType(typeof(Grid)) as Grid;
		}
		grid.DataSyncComplete += grid_DataSyncComplete;
		
		//Populate list of auxilary grids to be unlocked
		auxGridsToUnlock = new List<GridChunk>();
		if(auxilaryGrids!=null)
		{
			foreach(GridStatic gridStatic in auxilaryGrids)
			{
				// Collects chunks whose GridData matches each listed auxiliary grid; several
				// chunks may match one entry.
				auxGridsToUnlock.AddRange(grid.chunks.Where(x => x.GridData == gridStatic).ToList());
			}
		}
	}
	
	void OnDestroy()
	{
		if(grid != null)
		{
			grid.DataSyncComplete -= grid_DataSyncComplete;
		}
	}

	// handler for when grid is loaded by GSMan
	void grid_DataSyncComplete ()
	{
		Init();
	}

	/// <summary>
	/// Does nothing unless TargetRoot is set. Runs on Start and after every data sync; the
	/// level-up handler stays attached at most once, and UnlockIsland removes it.
	/// </summary>
	void Init()
	{
        
		if (TargetRoot != null)
		{
			animator = GetComponent<Animator>();
			chunk = GetComponent<GridChunk>();
			grid = UnityEngine.Object.FindObjectOfType(typeof(Grid)) as Grid;
            
			// Despite its name, true here means the chunk is unlocked: the fog is hidden and the
			// chunk enabled.
			bool locked = GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), chunk.GridData.gridId);

			// turn on off the foggy stuff and the gridchunk
			TargetRoot.gameObject.SetActive(!locked);
			chunk.enabled = locked;

			// listen for level up to disperse fog as well
			UIManager.Instance.hud.PlayerLevelUp -= UIManager_PlayerLevelUp;
			UIManager.Instance.hud.PlayerLevelUp += UIManager_PlayerLevelUp;
		}
	}

	/// <summary>
	/// Unlocks only when the chunk is unlocked on the server, its fog is still showing, and the new
	/// level reaches UnlockAtLevel.
	/// </summary>
	void UIManager_PlayerLevelUp(int level)
	{
		// make sure the grid is loaded and this has been inited
		if (grid != null &&
			grid.SyncToGridComplete &&
			chunk&& TargetRoot &&
			GameServerState.Instance != null &&
			GameStateManager.Instance != null &&
			GameStateManager.Instance.GetCurrentIsland() != null &&
			chunk.GridData != null)
		{
			isunlocked = Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), chunk.GridData.gridId);

			// check criteria for level up unlocking
			if (isunlocked && TargetRoot.gameObject.activeSelf && level >= chunk.GridData.UnlockAtLevel)
			{
				UnlockIsland();
			}
		}
	}
	
	void UnlockIsland()
	{
		AudioManager.PlaySound(Sfx, AudioManager.SoundContext.ANY);
		chunk.enabled = true;

		// do the thing where we zoom and pan to the unlocked area
		CameraScroller cs = Camera.main.GetComponent<CameraScroller>();
		cs.CameraMovementEnded += FogHandler_CameraMovementEnded;
		if (animator)
		{
			animator.SetTrigger("DisperseFog");
		}
		// Centre of the chunk in world space, e.g. a 10x8 chunk with 2-unit tiles is offset by
		// (10, 0, 8).
		Vector3 pos = chunk.transform.position + new Vector3((float)chunk.gridWidth/2 * grid.tileWidth, 0, (float)chunk.gridHeight/2 * grid.tileHeight);
		cs.FocusOn(pos, cs.maxZoom, 3f);

		//Load grid if unlocked
		if (isunlocked)
		{
			chunk.Owner.LoadWorldEntitiesForGridChunk(chunk);
		}
		if(auxGridsToUnlock!=null)
		{
			foreach(GridChunk auxChunk in auxGridsToUnlock)
			{
				auxChunk.enabled = true;
				
				//Load grid if unlocked
				if (isunlocked)
				{
					auxChunk.Owner.LoadWorldEntitiesForGridChunk(auxChunk);
				}
			}
		}

		// now that we've unlocked the island, don't listen for level up anymore
		UIManager.Instance.hud.PlayerLevelUp -= UIManager_PlayerLevelUp;
	}

	// without an animator, hide the fog once the camera has finished moving
	void FogHandler_CameraMovementEnded ()
	{
		CameraScroller cs = Camera.main.GetComponent<CameraScroller>();
		cs.CameraMovementEnded -= FogHandler_CameraMovementEnded;
		if (animator == null)
		{
			DisableFog();
		}
	}

	/// <summary>
	/// Hides the fog when the chunk is unlocked and shows it otherwise.
	/// </summary>
	public void DisableFog()
	{
		TargetRoot.gameObject.SetActive(!isunlocked);
	}
}
