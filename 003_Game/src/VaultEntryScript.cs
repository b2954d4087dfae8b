/*
 * One vault slot showing an item icon, an optional count and a selection tint. Init fills it from
 * an inventory entity and forwards the drag events of the icon's DraggableUIElement as this
 * entry's own grabbed, dropped and dragged events. Clicks go through Select, which raises
 * ElementSelected and toggles the tint. Refresh and RefreshLastStack rewrite the count from the
 * player's inventory after it changes.
 */
using Game;
using Game.Shared;
using System;
using UnityEngine;

public class VaultEntryScript : EntityStaticRepresentation
{
	public delegate void ElementDroppedDelegate(VaultEntryScript entry);

	public delegate void ElementGrabbedDelegate(VaultEntryScript entry);

	public delegate void ElementDraggedDelegate(VaultEntryScript entry);

	private const long TIME_TO_SELECT = 1000L;

	private const float SELECTION_COLOR_DIFF = 0.35f;

	public EventHandler ElementSelected;

	public UI2DSprite itemSprite;

	public UI2DSprite itemFrame;

	public UI2DSprite countBacking;

	public UILabel countLabel;

	public GameObject animationObj;

	public GameObject countWidget;

	public bool selectable;

	public int vaultEntryId;

	private InventoryEntity entityData;

	private ServerTime pressTime;

	private bool selected;

	private DraggableUIElement draggable;

	private bool isLastStack;

	/// <summary>
	/// Selected is read from the selected field, as last set by SetSelected.
	/// </summary>
	public bool Selected
	{
		get
		{
			return this.selected;
		}
	}

	public InventoryEntity EntityData
	{
		get
		{
			return this.entityData;
		}
	}

	public DraggableUIElement DraggableUIElement
	{
		get
		{
			return this.draggable;
		}
	}

	public event VaultEntryScript.ElementDroppedDelegate ElementDropped;

	public event VaultEntryScript.ElementGrabbedDelegate ElementGrabbed;

	public event VaultEntryScript.ElementDraggedDelegate ElementDragged;

	/// <summary>
	/// A null entity makes an empty slot. Otherwise a count of 1 hides the count, an unstacked item
	/// shows its total, and a stacked slot shows the full stack capacity, or the remainder when it
	/// is the last stack.
	/// </summary>
	public void Init(InventoryEntity ie, bool isInStacks = false, bool isLastStack = false)
	{
		this.isLastStack = isLastStack;
		if (ie == null)
		{
			this.entityData = null;
			this.countWidget.SetActive(false);
			this.itemSprite.gameObject.SetActive(false);
		}
		else
		{
			this.entityData = ie;
			if (ie.getCount() == 1L)
			{
				this.countWidget.SetActive(false);
			}
			else if (!isInStacks)
			{
				this.countLabel.text = ie.getCount().ToString();
			}
			else if (isLastStack)
			{
				this.countLabel.text = ie.getLastStackSize().ToString();
			}
			else
			{
				this.countLabel.text = ie.getStackCapacity().ToString();
			}
			base.EntityStatic = GameServerState.Instance.getStaticData().getItemByID(ie.getDatabaseID());
			this.itemSprite.gameObject.SetActive(true);
			this.itemSprite.load(base.EntityStatic.IconRef);
			// The draggable is found in Awake, so Init must run after Awake.
			this.draggable.ElementGrabbed += new EventHandler(this.draggable_ElementGrabbed);
			this.draggable.ElementDropped += new EventHandler(this.draggable_ElementDropped);
			this.draggable.ElementDragged += new DraggableUIElement.ElementDraggedDelegate(this.draggable_ElementDragged);
		}
	}

	private void Awake()
	{
		// Cached here because Init and SetDraggable both use it.
		this.draggable = this.itemSprite.GetComponent<DraggableUIElement>();
	}

	public void SetScrollView(UIScrollView scrollView)
	{
		base.GetComponent<UIDragScrollView>().scrollView = scrollView;
	}

	public void SetDraggable(bool isDraggable)
	{
		// The icon's collider follows the draggable's state; when the draggable already matches,
		// the collider is left as it is.
		if (this.draggable.enabled == isDraggable)
		{
			return;
		}
		this.draggable.enabled = isDraggable;
		this.itemSprite.GetComponent<BoxCollider>().enabled = isDraggable;
	}

	/// <summary>
	/// Records when the press started, on server time, and clears it on release.
	/// </summary>
	protected new void OnPress(bool isDown)
	{
		if (isDown)
		{
			this.pressTime = GameServerState.Instance.getTime();
		}
		else
		{
			this.pressTime = ServerTime.InvalidTime();
		}
	}

	private void OnClick()
	{
		this.Select();
	}

	public void Select()
	{
		if (this.selectable)
		{
			// Listeners run before the tint flips, so they still see the old Selected value.
			if (this.ElementSelected != null)
			{
				this.ElementSelected(this, null);
			}
			this.SetSelected(!this.selected);
		}
	}

	/// <summary>
	/// The tint is relative: selecting subtracts 0.35 from the red, green and blue of the frame,
	/// count, backing and icon, and deselecting adds it back, leaving alpha unchanged. It stays
	/// correct only while true and false calls alternate.
	/// </summary>
	public void SetSelected(bool selected)
	{
		Color c = new Color(0.35f, 0.35f, 0.35f, 0f);
		if (selected)
		{
			c *= -1f;
		}
		this.itemFrame.color += c;
		this.countLabel.color += c;
		this.countBacking.color += c;
		this.itemSprite.color += c;
		this.selected = selected;
	}

	public void Refresh()
	{
		// Shows the item's total count across the inventory, not a per-stack size.
		long num = GameServerState.Instance.getPlayerInventory().count(this.EntityData.getDatabaseID());
		this.countLabel.text = num.ToString();
	}

	public bool IsLastStack()
	{
		return this.isLastStack;
	}

	public void RefreshLastStack()
	{
		if (this.isLastStack)
		{
			this.countLabel.text = GameServerState.Instance.getPlayerInventory().countLastStackSize(this.EntityData.getDatabaseID()).ToString();
		}
	}

	/// <summary>
	/// These three handlers re-raise the drag events with this entry as the argument, and only when
	/// something is listening.
	/// </summary>
	private void draggable_ElementGrabbed(object sender, EventArgs args)
	{
		if (this.ElementGrabbed != null)
		{
			this.ElementGrabbed(this);
		}
	}

	private void draggable_ElementDropped(object sender, EventArgs args)
	{
		if (this.ElementDropped != null)
		{
			this.ElementDropped(this);
		}
	}

	private void draggable_ElementDragged(DraggableUIElement.ElementDraggedArgs args)
	{
		if (this.ElementDragged != null)
		{
			this.ElementDragged(this);
		}
	}
}
