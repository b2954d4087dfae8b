/*
 * Builds a horizontal strip of the player's visible generic items as draggable vault entries and
 * reports drag activity through three events. Init stores the drop target and the panel that
 * dragged entries are reparented to, then Populate rebuilds the strip; both must be set before any
 * drop is handled. A drop over the target raises ItemSelected and records the element, any other
 * drop sends the entry back, and in both cases ItemDropped follows. Scroll dragging is turned off
 * on an entry while it is dragged and turned back on when it returns.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;
using Game.Shared;
using System;
using Sirenix.OdinInspector;

public class SellItemItemSelector : MonoBehaviour
{
    public delegate void ItemSelectedDelegate(VaultEntryScript entry);
    public event ItemSelectedDelegate ItemSelected;

    public delegate void ItemGrabbedDelegate();
    public event ItemGrabbedDelegate ItemGrabbed;

    public delegate void ItemDroppedDelegate();
    public event ItemDroppedDelegate ItemDropped;

    [ShowInInspector]
    public GameObject vaultEntryPrefab;

    [ShowInInspector]
    public UIGrid grid;
    [ShowInInspector]
    public UIScrollView scrollView;

    /// <summary>
    /// The element last dropped on the target; it is never cleared here, so it stays set after
    /// later drops that miss.
    /// </summary>
    public DraggableUIElement SelectedDraggableItem { get; private set; }

	private GameObject dragTarget;
    private UIPanel reparentPanel;

	public void Init(GameObject dragTarget, UIPanel reparentTarget)
	{
		this.dragTarget = dragTarget;
        this.reparentPanel = reparentTarget;
		
		Populate();
	}

	void Populate()
	{
        // Each pass destroys the first child, so old entries are gone before the strip is rebuilt
        // and repeated Init calls do not stack entries.
        while (grid.transform.childCount > 0)
        {
            NGUITools.Destroy(grid.transform.GetChild(0).gameObject);
        }

        Inventory inv = GameServerState.Instance.getPlayerInventory();
        inv = inv.filterType(EntityType.GENERIC);
        inv = inv.filterVisible();
        List<InventoryEntity> items = inv.getItemList();
        // Keeps only items the player currently holds at least one of.
        items = items.FindAll(delegate (InventoryEntity n) { return GameServerState.Instance.getPlayerInventory().count(n.getDatabaseID()) > 0; });

        // Number of entry-wide slots that fit in the panel once the soft clip is taken off both
        // sides, e.g. width 600, softness 20 and entry width 112 give floor(560/112) = 5.
        int visibleSlots = Mathf.FloorToInt((scrollView.GetComponent<UIPanel>().width - scrollView.GetComponent<UIPanel>().clipSoftness.x * 2f) / vaultEntryPrefab.GetComponent<UIWidget>().width);
        // At least that many entries are made, with empty ones as padding, e.g. 2 items and 5
        // slots give 2 filled and 3 empty entries.
        for (int i = items.Count > visibleSlots ? items.Count : visibleSlots, x = 0; x < i; x++)
        {
            VaultEntryScript entity = NGUITools.AddChild(grid.gameObject, vaultEntryPrefab).GetComponent<VaultEntryScript>();

            if (x < items.Count)
                entity.Init(items[x], false, false);
            else
                entity.Init(null, false, false);

            // The content pivot is centred when the first padding entry is created.
            if (x == items.Count)
                scrollView.contentPivot = UIWidget.Pivot.Center;

            entity.GetComponent<UIDragScrollView>().scrollView = scrollView;
            entity.SetDraggable(true);
            entity.DraggableUIElement.reparentTarget = reparentPanel.transform;
            // Drops do not return on their own; vaultItem_ItemDropped decides whether the entry
            // goes back.
            entity.DraggableUIElement.returnWhenDropped = false;
            entity.DraggableUIElement.restrictRange = true;
            entity.DraggableUIElement.ElementReturnedToOrigin += vaultItem_ItemReturnedToOrigin;
            NGUITools.AddMissingComponent<UIDragScrollView>(entity.DraggableUIElement.gameObject).scrollView = scrollView;
            entity.ElementDropped += vaultItem_ItemDropped;
            entity.ElementGrabbed += vaultItem_ItemGrabbed;
            entity.ElementDragged += vaultItem_ItemDragged;
        }

        grid.Reposition();
        scrollView.ResetPosition();
        if (scrollView != null && scrollView.horizontalScrollBar != null)
            scrollView.horizontalScrollBar.value = 0;
    }

    void vaultItem_ItemGrabbed(VaultEntryScript entry)
    {
        if (ItemGrabbed != null)
            ItemGrabbed.Invoke();
    }

    void vaultItem_ItemDropped(VaultEntryScript entry)
    {
        // Only a drop over the drag target counts as a selection.
        if (entry.DraggableUIElement.IsOver(dragTarget))
        {
            if (ItemSelected != null)
                ItemSelected.Invoke(entry);
            SelectedDraggableItem = entry.DraggableUIElement;
        }
        else
        {
            entry.DraggableUIElement.GetComponent<UIDragScrollView>().enabled = true;
            entry.DraggableUIElement.ReturnToOrigin();
        }
        
        if (ItemDropped != null)
            ItemDropped.Invoke();
    }

    void vaultItem_ItemDragged(VaultEntryScript entry)
    {
        // Scroll dragging is off during a drag so the scroll view does not move with the entry.
        entry.DraggableUIElement.GetComponent<UIDragScrollView>().enabled = false;
    }

    void vaultItem_ItemReturnedToOrigin(DraggableUIElement sender)
    {
        sender.GetComponent<UIDragScrollView>().enabled = true;
    }
}
