/*
 * Vault screen listing the player's visible inventory in two grids inside a table: a stackable
 * grid with one entry per stack and a non-stackable grid. Init starts PopulateInventory and ties
 * grid repositioning to table repositioning. Entries are kept in vaultEntryLookup under a
 * sequential id, and selecting one enables the trash button. DestroySelectedItem opens a
 * confirmation popup whose TrashItem event sells the item and removes or updates the affected
 * entries.
 */
using Game;
using Game.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityEngine;

public class VaultUIScript : MonoBehaviour
{
	public delegate void OnItemSelectedDelegate(VaultEntryScript entry);

	private const float ENTRY_RELEASE_DEALY = 0.1f;

	public GameObject vaultEntryPrefab;

	public GameObject vaultGridPrefab;

	public GameObject vaultDividerPrefab;

	public UIGrid stackableItemGrid;

	public UIGrid nonStackableItemGrid;

	public GameObject loadingSpinner;

	public UIProgressBar capacityProgressBar;

	public UILabel capacityLabel;

	public UIWidget stackableLabel;

	/// <summary>
	/// The one selected entry; cleared after a trash.
	/// </summary>
	private VaultEntryScript selectedEntry;

	public UITable table;

	public Sprite defaultGradient;

	public Sprite overflowGradient;

	public List<GameObject> hideWhileLoading;

	/// <summary>
	/// Keyed by the vaultEntryId assigned in PopulateInventory; trash handling finds entries here
	/// and removes them from it.
	/// </summary>
	private Dictionary<int, VaultEntryScript> vaultEntryLookup;

	public event VaultUIScript.OnItemSelectedDelegate OnItemSelected;

	private void Awake()
	{
		this.vaultEntryLookup = new Dictionary<int, VaultEntryScript>();
	}

	private void QueuePopulate()
	{
		// The trash button stays off until an entry is selected.
		UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_Vault_Trash", false);
		base.StartCoroutine(this.PopulateInventory());
	}

	/// <summary>
	/// instanceCount is the stack index for stackable items and -1 otherwise. The last index, the
	/// required stack count minus one, marks the last stack. Example: an item needing 3 stacks gets
	/// entries _0, _1 and _2, and _2 is the last stack.
	/// </summary>
	private void CreateVaultEntry(InventoryEntity ie, GameObject parent, int vaultEntryIndexCount, int instanceCount = -1)
	{
		GameObject gameObject = NGUITools.AddChild(parent, this.vaultEntryPrefab);
		string text = "vault_entry_" + SOLVEDEXLocalization.Instance.getString(ie.getStaticData().getName()).ToLower();
		if (instanceCount != -1)
		{
			text = text + "_" + instanceCount;
		}
		gameObject.name = text;
		VaultEntryScript component = gameObject.GetComponent<VaultEntryScript>();
		component.Init(ie, ie.isStackable(), instanceCount == ie.getRequiredStackCount() - 1);
		component.vaultEntryId = vaultEntryIndexCount;
		component.selectable = true;
		// With the icon collider off, the icon is not draggable here, while the entry still drags
		// the scroll view.
		component.itemSprite.GetComponent<BoxCollider>().enabled = false;
		component.SetScrollView(this.stackableItemGrid.transform.parent.GetComponent<UIScrollView>());
		component.ElementSelected += new EventHandler(this.VaultEntryScript_ElementSelected);
		// Hidden until PopulateInventory has laid out every entry.
		gameObject.GetComponent<VaultEntryScript>().animationObj.SetActive(false);
		this.vaultEntryLookup[component.vaultEntryId] = component;
	}

	/// <summary>
	/// Coroutine that rebuilds the list, yielding one frame per item so creation is spread over
	/// frames, then lays out the grids and the table before revealing the entries.
	/// </summary>
	private IEnumerator PopulateInventory()
	{
		Inventory inventory = GameServerState.Instance.getPlayerInventory();
		this.UpdateItemCount();
		this.SetLoadingInProgress(true);
		while (this.stackableItemGrid.transform.childCount > 0)
		{
			NGUITools.Destroy(this.stackableItemGrid.transform.GetChild(0).gameObject);
		}
		int vaultEntryIndexCount = 0;
		Inventory displayableInventory = inventory.filterVisible(true);
		List<InventoryEntity> displayingInventoryEntities = displayableInventory.getItemList();
		foreach (InventoryEntity ie in displayableInventory.getItemList())
		{
			// Items with a zero count get no entry.
			if (ie.getCount() > 0L)
			{
				if (ie.isStackable())
				{
					for (int i = 0; i < ie.getRequiredStackCount(); i++)
					{
						this.CreateVaultEntry(ie, this.stackableItemGrid.gameObject, vaultEntryIndexCount, i);
						vaultEntryIndexCount++;
					}
				}
				else
				{
					this.CreateVaultEntry(ie, this.nonStackableItemGrid.gameObject, vaultEntryIndexCount, -1);
					vaultEntryIndexCount++;
				}
			}
			yield return null;
		}
		this.stackableItemGrid.Reposition();
		this.nonStackableItemGrid.Reposition();
		yield return null;
		this.table.Reposition();
		this.SetLoadingInProgress(false);
		List<Transform> allEntryTransforms = new List<Transform>();
		allEntryTransforms.AddRange(this.stackableItemGrid.GetChildList());
		allEntryTransforms.AddRange(this.nonStackableItemGrid.GetChildList());
		for (int j = 0; j < allEntryTransforms.Count; j++)
		{
			GameObject gameObject = allEntryTransforms[j].gameObject;
			VaultEntryScript component = gameObject.GetComponent<VaultEntryScript>();
			component.animationObj.SetActive(true);
		}
		yield return null;
		// Smooth animation is turned on only after the first layout, so later repositions animate
		// but the initial build does not.
		this.stackableItemGrid.animateSmoothly = true;
		this.nonStackableItemGrid.animateSmoothly = true;
		this.table.GetComponentInParent<UIScrollView>().UpdateScrollbars();
		yield break;
	}

	private void VaultEntryScript_ElementSelected(object sender, EventArgs args)
	{
		UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_Vault_Trash", true);
		// The previous entry is untinted before the new one is stored, so only one stays selected.
		if (sender is VaultEntryScript)
		{
			if (this.selectedEntry != null)
			{
				this.selectedEntry.SetSelected(false);
			}
			this.selectedEntry = (sender as VaultEntryScript);
			if (this.OnItemSelected != null)
			{
				this.OnItemSelected(sender as VaultEntryScript);
			}
		}
	}

	/// <summary>
	/// Sells the whole entity through a sell command with the best offer applied, and acts only if
	/// the command validates OK. The stack count is read before execution so the number of removed
	/// stacks can be worked out afterwards. Rewards are read before executing, sent to the HUD
	/// animation starting from the trashed entry, and the list is then returned.
	/// </summary>
	private void VaultUIScript_TrashItem(InventoryEntity ie, int vaultEntryId)
	{
		Game.Shared.Command.GameInventorySell cmd = GameServerState.Instance.sellItem(ie, 0);
		Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(cmd, false);
		GameServerState.Instance.applyOffer(cmd, offer);
		Game.Shared.Command.ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(cmd);
		int num = GameServerState.Instance.getPlayerInventory().countStacks(ie.getDatabaseID());
		if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.OK)
		{
			// A negative count, so the HUD shows the item leaving.
			InventoryEntity item = new InventoryEntity(ie.getDatabaseID(), ie.getCount() * -1L);
			IList<InventoryEntity> list = GameServerState.Instance.commandReward(cmd);
			GameServerState.Instance.commandExecute(cmd);
			UIManager.Instance.hud.ItemRemoved(item);
			VaultEntryScript vaultEntryScript = this.vaultEntryLookup[vaultEntryId];
			if (list != null)
			{
				UIManager.Instance.hud.ItemGained(vaultEntryScript.gameObject, list, false, null, null);
			}
			GameServerState.ReturnInventoryEntityList(list, true);
			this.selectedEntry = null;
			vaultEntryScript.SetSelected(false);
			UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_Vault_Trash", false);
			if (ie.isStackable())
			{
				int num2 = GameServerState.Instance.getPlayerInventory().countStacks(ie.getDatabaseID());
				// The number of stacks the sale removed. The loop marks up to that many ordinary
				// entries of this item and sets the last-stack entry aside. Example: 3 stacks
				// before and 1 after removes two ordinary entries and refreshes the last one. With
				// 3 before and 0 after, only two ordinary entries are found, so the leftover count
				// also removes the last-stack entry.
				int num3 = num - num2;
				VaultEntryScript vaultEntryScript2 = null;
				int num4 = -1;
				List<int> list2 = new List<int>();
				foreach (KeyValuePair<int, VaultEntryScript> current in this.vaultEntryLookup)
				{
					if (current.Value.EntityData.getDatabaseID() == ie.getDatabaseID())
					{
						if (current.Value.IsLastStack())
						{
							vaultEntryScript2 = current.Value;
							num4 = current.Key;
						}
						else if (num3 > 0)
						{
							list2.Add(current.Key);
							num3--;
						}
					}
				}
				foreach (int current2 in list2)
				{
					this.stackableItemGrid.RemoveChild(this.vaultEntryLookup[current2].transform);
					NGUITools.Destroy(this.vaultEntryLookup[current2].gameObject);
					this.vaultEntryLookup.Remove(current2);
				}
				if (num3 > 0)
				{
					this.stackableItemGrid.RemoveChild(vaultEntryScript2.transform);
					NGUITools.Destroy(vaultEntryScript2.gameObject);
					this.vaultEntryLookup.Remove(num4);
					num3 = 0;
					vaultEntryScript2 = null;
					num4 = -1;
				}
				if (vaultEntryScript2 != null)
				{
					vaultEntryScript2.RefreshLastStack();
				}
			}
			else if (GameServerState.Instance.getPlayerInventory().count(ie.getDatabaseID()) == 0L)
			{
				this.nonStackableItemGrid.RemoveChild(vaultEntryScript.transform);
				NGUITools.Destroy(vaultEntryScript.gameObject);
				this.vaultEntryLookup.Remove(vaultEntryId);
			}
			else
			{
				vaultEntryScript.Refresh();
			}
			this.UpdateCategoryLabels();
			this.UpdateItemCount();
		}
	}

	private void RepositionTable()
	{
		this.table.Reposition();
	}

	private void OnDestroy()
	{
		// Matches the subscriptions made in Init.
		this.stackableItemGrid.onReposition -= new UIGrid.OnReposition(this.RepositionTable);
		this.nonStackableItemGrid.onReposition -= new UIGrid.OnReposition(this.RepositionTable);
	}

	private void UpdateCategoryLabels()
	{
		this.stackableLabel.gameObject.SetActive(this.stackableItemGrid.transform.childCount > 0);
	}

	public void Init()
	{
		this.QueuePopulate();
		this.stackableItemGrid.onReposition += new UIGrid.OnReposition(this.RepositionTable);
		this.nonStackableItemGrid.onReposition += new UIGrid.OnReposition(this.RepositionTable);
	}

	/// <summary>
	/// The spinner is started or stopped only on a real change, while hideWhileLoading objects are
	/// set to the opposite of visible on every call.
	/// </summary>
	public void SetLoadingInProgress(bool visible)
	{
		if (!this.loadingSpinner.activeSelf && visible)
		{
			this.loadingSpinner.SetActive(true);
			this.loadingSpinner.GetComponent<TweenRotation>().PlayForward();
		}
		else if (this.loadingSpinner.activeSelf && !visible)
		{
			this.loadingSpinner.GetComponent<TweenRotation>().enabled = false;
			this.loadingSpinner.SetActive(false);
		}
		for (int i = 0; i < this.hideWhileLoading.Count; i++)
		{
			this.hideWhileLoading[i].SetActive(!visible);
		}
		this.UpdateCategoryLabels();
	}

	/// <summary>
	/// Does nothing when no entry is selected.
	/// </summary>
	public void DestroySelectedItem()
	{
		if (this.selectedEntry != null)
		{
			GameObject gameObject = UIManager.Instance.PushMenu("menu_popup_trash_item", UIManager.Instance.frontPopupRoot);
			TrashItemPopup component = gameObject.GetComponent<TrashItemPopup>();
			component.Init(this.selectedEntry.EntityData.staticData, this.selectedEntry.vaultEntryId);
			component.TrashItem += new TrashItemPopup.TrashItemDelegate(this.VaultUIScript_TrashItem);
		}
	}

	/// <summary>
	/// Example: 45 used of 50 gives a bar of 0.9 and "45 / 50"; over the limit the overflow
	/// gradient is used.
	/// </summary>
	public void UpdateItemCount()
	{
		int playerInventoryLimit = GameServerState.Instance.getPlayerInventoryLimit();
		int playerInventoryUsed = GameServerState.Instance.getPlayerInventoryUsed();
		this.capacityProgressBar.value = (float)playerInventoryUsed / (float)playerInventoryLimit;
		this.capacityLabel.text = playerInventoryUsed.ToString() + " / " + playerInventoryLimit.ToString();
		if (playerInventoryUsed > playerInventoryLimit)
		{
			this.capacityProgressBar.foregroundWidget.GetComponent<UI2DSprite>().sprite2D = (AlphaSprite)this.overflowGradient;
		}
		else
		{
			this.capacityProgressBar.foregroundWidget.GetComponent<UI2DSprite>().sprite2D = (AlphaSprite)this.defaultGradient;
		}
	}
}
