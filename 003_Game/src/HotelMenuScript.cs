/*
 * Lists the monsters stored on the core island as draggable entries in a UIGrid. A map from
 * WorldEntity to entry keeps each entity listed once. Dragging an entry onto the world grid
 * removes it from the list and hooks the grid's storage placement. When the pinned toggle is off,
 * the menu then closes. When it is on, the other entries stay disabled until
 * grid_ObjectPlacementSuccessful re-enables them, re-adds the monster if placement failed, and
 * reselects the target.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using UnityCommon.Singleton;
using UnityEngine;

public class HotelMenuScript : MenuScript
{
    public GameObject entryPrefab;
    public UIGrid uiGrid;
    public Transform reparentTarget;
    public UILabel emptyHotelLabel;
    public UIToggle pinnedToggle;
    public HotelCapacityWidget capacityWidget;
    public AlphaSprite pinnedSprite;
    public AlphaSprite unpinnedSprite;

    /// <summary>
    /// Keys are the listed entities; AddEntryToList and RemoveEntryFromList keep it in step with
    /// the grid's children.
    /// </summary>
    Dictionary<WorldEntity, HotelEntryScript> worldEntityMap;

    public override void Init()
    {
        base.Init();
        //Reset scale
        ScaleToScreen();

        List<WorldEntity> storedItems =
            GameServerState.Instance.getStoredItems(EntityType.MONSTER, GameServerStateBase.coreIsland().getDatabaseID());

        DisplayEntries(storedItems);
    }

    public void DisplayEntries(List<WorldEntity> worldEntities)
    {
        // A null or empty list only shows the empty label and leaves the grid untouched.
        if (worldEntities == null || worldEntities.Count == 0)
        {
            emptyHotelLabel.gameObject.SetActive(true);
            return;
        }

        emptyHotelLabel.gameObject.SetActive(false);

        foreach (WorldEntity entity in worldEntities)
        {
            AddEntryToList(entity);
        }

        uiGrid.Reposition();
    }

    public void UpdatePinnedSprite()
    {
        pinnedToggle.GetComponent<UI2DSprite>().sprite2D = pinnedToggle.value ? pinnedSprite : unpinnedSprite;
    }

    protected override void Awake()
    {
        // Created here so the map exists before Init adds entries.
        worldEntityMap = new Dictionary<WorldEntity, HotelEntryScript>();
    }

    /// <summary>
    /// Duplicates are ignored. Each new entry gets the reparent target and both drag handlers.
    /// Repositioning is skipped unless forceReposition is set, so DisplayEntries repositions once
    /// after its loop.
    /// </summary>
    void AddEntryToList(WorldEntity entity, bool forceReposition = false)
    {
        if (worldEntityMap.ContainsKey(entity))
        {
            return;
        }

        GameObject newEntry = NGUITools.AddChild(uiGrid.gameObject, entryPrefab);
        HotelEntryScript entryScript = newEntry.GetComponent<HotelEntryScript>();
        entryScript.Init(entity);

        entryScript.draggableToGrid.reparentTarget = reparentTarget;

        entryScript.draggableToGrid.DraggedToGrid += draggableToGrid_DraggedToGrid;
        entryScript.draggableToGrid.ElementDropped += new EventHandler(draggableToGrid_ElementDropped);

        worldEntityMap.Add(entity, entryScript);
        if (forceReposition)
        {
            uiGrid.Reposition();
        }

        RefreshEmptyHotelLabel();
    }

    /// <summary>
    /// Handlers are detached before the draggable and entry objects are destroyed, and the entity
    /// leaves the map so it can be added again later.
    /// </summary>
    void RemoveEntryFromList(WorldEntity entity, bool forceReposition = false)
    {
        if (!worldEntityMap.ContainsKey(entity))
        {
            return;
        }

        HotelEntryScript hotelScript = worldEntityMap[entity];
        hotelScript.draggableToGrid.DraggedToGrid -= draggableToGrid_DraggedToGrid;
        hotelScript.draggableToGrid.ElementDropped -= new EventHandler(draggableToGrid_ElementDropped);

        NGUITools.Destroy(hotelScript.draggableToGrid.gameObject);
        NGUITools.Destroy(hotelScript.gameObject);
        worldEntityMap.Remove(entity);

        if (forceReposition)
        {
            uiGrid.Reposition();
        }

        RefreshEmptyHotelLabel();
    }

    void RefreshEmptyHotelLabel()
    {
        emptyHotelLabel.gameObject.SetActive(uiGrid.transform.childCount <= 0);
    }

    void draggableToGrid_DraggedToGrid(EntityStatic entityStatic, Grid grid, WorldEntity worldEntity)
    {
        RemoveEntryFromList(worldEntity, true);

        UIEntityTouchable touchable = target.GetComponent<UIEntityTouchable>();
        touchable.Selected = false;
        touchable.Moving = false;
        touchable.UpdateFade();

        grid.ObjectPlacementSubmission += grid.PlaceFromStorage;

        if (!pinnedToggle.value)
        {
            UIManager.Instance.PopSpecificMenu(gameObject);
        }
        else
        {
            grid.ObjectPlacementSuccessful += grid_ObjectPlacementSuccessful;
            // While pinned, every entry other than the dragged one is disabled until the placement
            // result arrives.
            for (int i = 0; i < uiGrid.transform.childCount; i++)
            {
                HotelEntryScript entry = uiGrid.transform.GetChild(i).GetComponent<HotelEntryScript>();
                if (entry != null && entry.WorldEntity != null && entry.WorldEntity != worldEntity)
                {
                    entry.SetEnabled(false);
                }
            }
        }
    }

    void grid_ObjectPlacementSuccessful(Grid targetGrid, UIGameEntity entity, bool success)
    {
        // Unsubscribes first so the handler runs once per drag, then enables every entry again.
        targetGrid.ObjectPlacementSuccessful -= grid_ObjectPlacementSuccessful;
        for (int i = 0; i < uiGrid.transform.childCount; i++)
        {
            HotelEntryScript entry = uiGrid.transform.GetChild(i).GetComponent<HotelEntryScript>();
            entry.SetEnabled(true);
        }

        // A failed placement puts the entity back in the list with an immediate reposition.
        if (!success && entity.InstanceItem != null)
        {
            AddEntryToList(entity.InstanceItem, true);
        }

        target.GridObj.GridChunk.Owner.AttemptSelectEntity(target, false);
        UIManager.Instance.hud.contextbar_.QueueContext(target.gameObject, target, target.selectedContext);

        if (capacityWidget != null)
        {
            capacityWidget.UpdateCapacity();
        }
    }

    /// <summary>
    /// A drop that did not reach the grid sends the element back to its origin.
    /// </summary>
    void draggableToGrid_ElementDropped(object sender, EventArgs args)
    {
        (sender as DraggableToGrid).ReturnToOrigin(false);
    }
}
