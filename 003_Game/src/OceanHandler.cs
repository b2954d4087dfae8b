using UnityEngine;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using DG.Tweening;

/// <summary>
/// Handles updating the ocean's scale and position as a players island expands
/// </summary>
public class OceanHandler : MonoBehaviour
{
	/// <summary>
	/// Chunk whose ocean height is used before any unlocked chunk is found; its gridId must be a
	/// key in oceanHeightLookup or the lookup throws.
	/// </summary>
	[ShowInInspector]
	public GridChunk startingChunk;
	[Serializable]
	public class OceanData {
		public float height;
		public GameObject waterEdge;

		/// <summary>
		/// Always restarts the edge alpha from 0 to 1, after the given delay.
		/// </summary>
		public void FadeIn(float duration, float delay = 0f)
		{
			TweenAlpha tween = waterEdge.GetComponent<TweenAlpha>();
			if(tween)
			{
				// set up tween from existing values
				tween.enabled = true;
				tween.value = 0;
				EventDelegate.Remove(tween.onFinished, FadeOutComplete);
				tween.delay = delay;
				tween.from = 0;
				tween.to = 1;
				tween.duration = duration;
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}

		/// <summary>
		/// Fades from whatever alpha the edge has now down to 0, then deactivates the edge object.
		/// </summary>
		public void FadeOut(float duration, float delay = 0f)
		{
			TweenAlpha tween = waterEdge.GetComponent<TweenAlpha>();
			if(tween)
			{
				// set up tween from existing values
				tween.enabled = true;
				tween.delay = delay;
				tween.SetStartToCurrentValue();
				tween.to = 0;
				tween.duration = duration;
				tween.ResetToBeginning();
				tween.PlayForward();

				// add callback for when tween is finished
				EventDelegate.Add(tween.onFinished, FadeOutComplete);
			}
		}

		private void FadeOutComplete()
		{
			waterEdge.SetActive(false);
		}
	}

	[System.Serializable]
	public class OceanHeightLookup : UnityCommon.Util.UDictionary<int, OceanData> {}

	[SerializeField]
	[ShowInInspector]
	public OceanHeightLookup oceanHeightLookup;

	[ShowInInspector]
	public AudioClip sfx;

	private Grid grid;

	private TweenPosition positionTween;
	
	// Use this for initialization
	void Start () {
		if(grid == null) {
			grid = FindObjectOfType(typeof(Grid)) as Grid;
		}
		grid.DataSyncComplete += grid_DataSyncComplete;
		Init ();

		UIManager.Instance.hud.PlayerLevelUp += UIManager_PlayerLevelUp;
	}

	void Awake()
	{
		positionTween = GetComponent<TweenPosition>();
	}

	void OnDestroy()
	{
		if(grid != null)
		{
			grid.DataSyncComplete -= grid_DataSyncComplete;
		}
		if(UIManager.Instance != null && UIManager.Instance.hud != null)
		{
			UIManager.Instance.hud.PlayerLevelUp -= UIManager_PlayerLevelUp;
		}
	}

	void grid_DataSyncComplete ()
	{
		Init();
	}

	/// <summary>
	/// Places the ocean at the target chunk's height and leaves only that chunk's water edge
	/// active.
	/// </summary>
	void Init ()
	{
		OceanData oceanData = TargetOceanData();
		// set ocean height to lowest starting chunk
		transform.localPosition = new Vector3(transform.localPosition.x, oceanData.height, transform.localPosition.z);
		
		// turn on/off ocean edges
		List<OceanData> oceanValues = new List<OceanData>(oceanHeightLookup.Values);
		for(int i = 0; i < oceanValues.Count; i++)
		{
			OceanData data = oceanValues[i];
			data.waterEdge.SetActive(data == oceanData);
		}
	}

	/// <summary>
	/// Get the topmost ocean to display
	/// </summary>
	/// <returns>The ocean data.</returns>
	OceanData TargetOceanData()
	{
		OceanData targetOcean = oceanHeightLookup[startingChunk.GridData.gridId];
		// loop through chunks, get the first unlocked grid chunk we find
		for(int i = 0; i < grid.chunks.Length; i++)
		{
			GridChunk gridChunk = grid.chunks[i];
			if(oceanHeightLookup.ContainsKey(gridChunk.GridData.gridId) && Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), gridChunk.GridData.gridId))
			{
				// Keeps the lowest height among unlocked chunks, so the sea sits under the lowest
				// open land.
				if(targetOcean == null || oceanHeightLookup[gridChunk.GridData.gridId].height < targetOcean.height)
				{
					// locked or unlocked, show ocean under it
					targetOcean = oceanHeightLookup[gridChunk.GridData.gridId];
				}
				// if we found a grid that is unlocked disable any locked grid that may be showing
				// then make thr unlocked grid visible
				gridChunk.enabled = true;
				continue;
			}
			// Chunks listed in the lookup that are still locked are hidden; chunks not listed are
			// left as they are.
			if(oceanHeightLookup.ContainsKey(gridChunk.GridData.gridId))
			{
				gridChunk.enabled = false;
				continue;
			}
		}
		return targetOcean;
	}

	void UIManager_PlayerLevelUp(int level)
	{
		// Level-ups that arrive before the grid has synced are ignored; Init will place the ocean
		// once the sync completes.
		if(grid != null && grid.SyncToGridComplete && Game.GameServerState.Instance != null && GameStateManager.Instance != null && GameStateManager.Instance.GetCurrentIsland() != null)
		{
			for(int i = 0; i < grid.chunks.Length; i++)
			{
				GridChunk gridChunk = grid.chunks[i];
				// find the chunk that was unlocked and do not any other chunks that are disabled/unlocked
				if(oceanHeightLookup.ContainsKey(gridChunk.GridData.gridId) && !gridChunk.enabled && 
					Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), gridChunk.GridData.gridId) &&
					level >= gridChunk.GridData.UnlockAtLevel)
				{
					UnlockGridChunk(gridChunk);
				}
			}
		}
	}

	void UnlockGridChunk(GridChunk gridChunk)
	{
		// play unlock sfx
		if(sfx != null)
		{
			AudioManager.PlaySound(sfx);
		}
		// turn on unlocked grid chunk, UIGrid will handle turning off everything else
		gridChunk.enabled = true;
		// focus camera on unlocked grid chunk
		CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
		cameraScroller.CameraMovementEnded += OceanHandler_CameraMovementEnded;

		// The ocean tweens from its current height to the new chunk's height.
		positionTween.SetStartToCurrentValue();
		positionTween.to = new Vector3(transform.localPosition.x, oceanHeightLookup[gridChunk.GridData.gridId].height, transform.localPosition.z);
		positionTween.ResetToBeginning();
		positionTween.PlayForward();

		for(int i = 0; i < grid.chunks.Length; i++)
		{
			if(oceanHeightLookup.ContainsKey(grid.chunks[i].GridData.gridId))
			{
				OceanData ocean = oceanHeightLookup[grid.chunks[i].GridData.gridId];
				// if we're already on become visible fade it out
				if(ocean.waterEdge.activeSelf)
				{
					ocean.FadeOut(0.5f);
				}
				else
				{
					// show target, hide others
					ocean.waterEdge.SetActive(grid.chunks[i] == gridChunk);
					if(ocean.waterEdge.activeSelf)
					{
						// The new edge waits for the ocean tween to finish, then fades in over 2
						// seconds.
						ocean.FadeIn(2f, positionTween.duration);
					}
				}
			}
		}
		// Focus point is the chunk centre: half its tile width and height from its origin.
		Vector3 newPos = gridChunk.transform.position + new Vector3(gridChunk.gridWidth / 2f * grid.tileWidth, 0, gridChunk.gridHeight / 2f * grid.tileHeight);
		cameraScroller.FocusOn(newPos, cameraScroller.maxZoom, 3.0f);

		Game.IslandService islandService = gridChunk.Owner;
		islandService.LoadWorldEntitiesForGridChunk(gridChunk);
	}

	void OceanHandler_CameraMovementEnded()
	{
		CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
		cameraScroller.CameraMovementEnded -= OceanHandler_CameraMovementEnded;
	}
}
