/*
 * Map menu that lists every island except the limbo island in a table, sorted by teleport level
 * and then by database id, with an optional coming-soon entry at the end. The entries are built
 * inside a coroutine because custom map prefabs load asynchronously. Children stay inactive, with
 * their colliders off, until the table is complete. They are then shown and repositioned, and
 * their colliders are turned back on after the scroll view resets at the end of the frame. A touch
 * that passes through to the camera closes the menu.
 */
using UnityEngine;
using System.Collections;
using Game;
using System.Collections.Generic;
using UnityCommon;
using DLC;

public class MapMenuScript : MenuScript {
	public GameObject satelliteEntryPrefab;
	public GameObject mapSeparaterPrefab;
	
	public UI2DSprite loadingSpinner;
	
	public UITable islandTable;
	public UIPanel clippingPanel;

    public bool showComingSoon = true;

    private Coroutine populateCo = null;

	// Use this for initialization
	protected override void Start ()
	{
		base.Start();

		ScaleToScreen();
		
		Populate();
		
		UIManager.Instance.hud.contextbar_.Hide();
	}
	
	protected override void cameraScroller_TouchPassed()
	{
		base.cameraScroller_TouchPassed();
		UIManager.Instance.PopSpecificMenu(gameObject);
	}
	
	private void Populate()
	{
		loadingSpinner.gameObject.SetActive(true);

        // Stops any population still running before starting again, so two coroutines never add
        // entries to the same table.
        if (populateCo != null)
        {
            StopCoroutine(populateCo);
        }
        populateCo = StartCoroutine(this.PopulateCo());
	}

    private IEnumerator PopulateCo()
    {
        List<IslandStatic> islands = GameServerState.Instance.getStaticData().islandList();
		// For example, teleport levels 1, 0 and 1 with ids 5, 9 and 2 sort to ids 9, 2 and 5.
		islands.Sort(delegate(IslandStatic i1, IslandStatic i2) {
			if (i1.teleportLevel == i2.teleportLevel) {
				return i1.getDatabaseID().CompareTo(i2.getDatabaseID());
			}
			return i1.teleportLevel.CompareTo(i2.teleportLevel);
		});
		
		bool isVisiting = GameServerState.Instance.isVisiting();
		
		// Don't show limbo island
		NGUITools.AddChild(islandTable.gameObject, mapSeparaterPrefab).SetActive(false);
		for (int i=0; i<islands.Count; i++) {
			IslandStatic island = islands[i];
            IslandDataContainer islandData = GameServerState.Instance.getStaticData().islandContainer(island.getDatabaseID());
			
			if (island != GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland()) {
                GameObject prefabToUse = satelliteEntryPrefab;
                if (islandData.useCustomMapEntry)
                {
                    // Waits for the island's custom map prefab to load before adding the entry,
                    // which is why population is a coroutine.
                    WaitForObjLoadRequest<GameObject> request = new WaitForObjLoadRequest<GameObject>(islandData.customMapPrefab);
                    yield return request;
                    prefabToUse = request.Result;
                }
				GameObject go = NGUITools.AddChild(islandTable.gameObject, prefabToUse);
				MapSatelliteEntry entry = go.GetComponent<MapSatelliteEntry>();
                entry.Init(island);
                // While visiting, only islands that hasIsland reports are enabled; otherwise every
                // entry is enabled.
                entry.SetEnabled(!isVisiting || (isVisiting && GameServerState.Instance.hasIsland(island.getDatabaseID())), true);
                // Kept hidden and without a collider until all entries exist, so a partly built
                // list is never shown or clickable.
                entry.gameObject.SetActive(false);								
				BoxCollider bc = entry.GetComponent<BoxCollider>();
				if (bc != null) {
					bc.enabled = false;
				}
                
				NGUITools.AddChild(islandTable.gameObject, mapSeparaterPrefab).SetActive(false);
			}
		}

        if (showComingSoon)
        {
            GameObject go2 = NGUITools.AddChild(islandTable.gameObject, satelliteEntryPrefab);
            MapSatelliteEntry entry2 = go2.GetComponent<MapSatelliteEntry>();
            // A null island is passed for the coming-soon entry.
            entry2.Init(null);
            entry2.gameObject.SetActive(false);
            NGUITools.AddChild(islandTable.gameObject, mapSeparaterPrefab).SetActive(false);
        }

		loadingSpinner.gameObject.SetActive(false);
		
		for (int i=0; i<islandTable.transform.childCount; i++) {
			islandTable.transform.GetChild(i).gameObject.SetActive(true);
		}
		
		islandTable.Reposition();

		UIScrollView scrollView = GetComponentInChildren<UIScrollView>();
		scrollView.horizontalScrollBar.value = 0;
		// ResetPosition waits until the end of the frame, after Reposition has laid out the now
		// active children.
		yield return new WaitForEndOfFrame();
		scrollView.ResetPosition();

		// Enable background colliders
		for(int i=0; i<islandTable.transform.childCount; i++) {
			BoxCollider bc = islandTable.transform.GetChild(i).GetComponent<BoxCollider>();
			if (bc != null) {
				bc.enabled = true;
			}
		}
    }

	public override void Pop()
	{
		base.Pop();

		GetComponent<UIWidget>().alpha = 0;
		
		UIManager.Instance.hud.contextbar_.ShowDefault();
		UIManager.Instance.hud.contextbar_.Show();

		TransitionComplete();
	}
}
