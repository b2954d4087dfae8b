/*
 * Lays out a special in-app purchase pack. The public Init finds the store item, shows its
 * localized price and builds a purchase command with the best offer applied. The private Init then
 * fills the pack from the offer's bonus loot bags, or from the inspector defaults if the offer
 * gives none. The first bag supplies the title, the sale text and an optional sticker. Items from
 * all bags go into row grids under a layout table, and TriggerPurchaseItem passes the widget to
 * PurchaseItem listeners.
 */
using System;
using UnityEngine;
using UnityCommon.Singleton;
using Game;
using Game.Shared;
using System.Collections.Generic;
using UnityIAP;
using Game.Shared.Command;
using UnityCommon;

public class SpecialIAPWidget : MonoBehaviour
{
	public delegate void PurchaseItemDelegate(SpecialIAPWidget widget);
	public enum PurchaseCurrencyType { RealMoney, InGameCurrency }

	private const int MAX_ITEMS_DISPLAYED = 4;
	public GameObject featuredItemGridPrefab;
	public GameObject tableItemPrefab;
	public UI2DSprite priceSticker;
	public UILabel salePercent;
	public UILabel packTitle;
	public UITable layoutGrid;
	public UILabel footerLabel;
	public int itemsPerRow;
	public float itemGridCellWidth;

	public TitleAlignment titleAlignment;

	// Used if offer doesn't specify bonus items
	public List<LootBagStatic> defaultBonusItems;

	private PurchaseCurrencyType purchaseCurrencyType;
	public UILabel buyLabel;

	public event PurchaseItemDelegate PurchaseItem;

	public Game.Shared.Command.ServerCommand PurchaseCommand { get; private set; }

	public void Init(string purchaseId, Game.Shared.Offer offer)
	{
		purchaseCurrencyType = PurchaseCurrencyType.RealMoney;
		var purchaseItem = IAPHandler.Instance.GetPurchaseItemById(purchaseId);

		// If the store has no item for this id, the price label and PurchaseCommand stay unset,
		// but the bonus items are still laid out.
		if (purchaseItem != null)
		{
			buyLabel.text = purchaseItem.localizedPriceString;
			PurchaseCommand = new ClientGameMakePurchase(GameServerState.Instance.getTime(), GameServerState.Instance.getActivePlayer().getUserId(), purchaseItem, false);
			GameServerState.Instance.applyOffer(PurchaseCommand, GameServerState.Instance.findBestOffer(PurchaseCommand, false));
		}
			
		Init(offer.getBonusItems());
	}

	private void Init(List<LootBagStatic> bonusItems)
	{
		if (bonusItems == null)
		{
			bonusItems = defaultBonusItems;
		}

		UIGrid lastUiGrid = null;
		int totalItemsDisplayed = 0;

		if (bonusItems.Count > 0)
		{
			salePercent.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(bonusItems[0].getDescription());

			var stickerLocKey = string.Format("{0}_PERCENT", bonusItems[0].getDescription());
			var stickerText = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(stickerLocKey);
			// A lookup that returns its own key is treated as having no sticker text, so the
			// sticker is hidden.
			if (stickerText.Equals(stickerLocKey))
			{
				priceSticker.gameObject.SetActive(false);
			}
			else
			{
				priceSticker.GetComponentInChildren<UILabel>().text = stickerText;
			}

			packTitle.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(bonusItems[0].getName());
		}

		foreach (LootBagStatic loot in bonusItems)
		{
			// First, fixed items
			if (loot.getFixedItems().Count > 0)
			{
				// Both loops share one cap of four items, so once four are shown, later bags add
				// nothing. Each grid holds itemsPerRow items, and a full grid is laid out before
				// the next is made; with three per row, the fourth item starts a second grid.
				for (int i = 0; i < loot.getFixedItems().Count && totalItemsDisplayed < MAX_ITEMS_DISPLAYED; totalItemsDisplayed++, i++)
				{
					LootBagItem item = loot.getFixedItems()[i];

					if (lastUiGrid == null || lastUiGrid.transform.childCount == itemsPerRow)
					{
						if (lastUiGrid)
						{
							lastUiGrid.Reposition();
						}

						lastUiGrid = CreateNewLayoutGrid();
					}

					AddFeaturedItem(lastUiGrid, item);
				}
			}

			// Then dice-rolled items
			if (loot.getTableItems().Count > 0)
			{
				for (int i = 0; i < loot.getTableItems().Count && totalItemsDisplayed < MAX_ITEMS_DISPLAYED; totalItemsDisplayed++, i++)
				{
					LootBagItem item = loot.getTableItems()[i];

					if (lastUiGrid == null || lastUiGrid.transform.childCount == itemsPerRow)
					{
						if (lastUiGrid)
						{
							lastUiGrid.Reposition();
						}

						lastUiGrid = CreateNewLayoutGrid();
					}

					AddFeaturedItem(lastUiGrid, item);
				}
			}
		}
		lastUiGrid.Reposition();

		// Figure out where to put the title text
		switch (titleAlignment)
		{
		case TitleAlignment.Center: 
			// The sale text moves to the child index half the layout table's child count, rounded
			// down, and the title is placed just before it.
			salePercent.transform.SetSiblingIndex(Mathf.FloorToInt(layoutGrid.transform.childCount/2));
			packTitle.transform.SetSiblingIndex(salePercent.transform.GetSiblingIndex() - 1); 
			break;
		case TitleAlignment.Top: 
			packTitle.transform.SetAsFirstSibling();
			salePercent.transform.SetAsLastSibling(); 
			break;
		}

		layoutGrid.Reposition();

		int totalItemsCount = 0;
		// The footer counts only fixed items and appears when they are more than the four that can
		// be shown.
		foreach (LootBagStatic loot in bonusItems)
		{
			totalItemsCount += loot.getFixedItems().Count;
		}

		footerLabel.gameObject.SetActive(totalItemsCount > MAX_ITEMS_DISPLAYED);
	}

	public void TriggerPurchaseItem()
	{
		if (PurchaseItem != null)
		{
			PurchaseItem(this);
		}
	}

	void Start()
	{
		priceSticker.gameObject.SetActive(true);
	}
		
	private void AddFeaturedItem(UIGrid targetGrid, LootBagItem item)
	{
		var go = NGUITools.AddChild(targetGrid.gameObject, tableItemPrefab);

		// Monsters are shown by their egg sprite, other entities by their icon.
		if (item.getStaticData() is MonsterStatic)
		{
			go.GetComponentInChildren<UI2DSprite>().sprite2D = (item.getStaticData() as MonsterStatic).Egg;
		}
		else
		{
			go.GetComponentInChildren<UI2DSprite>().load(item.getStaticData().IconRef);
		}
		go.GetComponent<EntityStaticRepresentation>().EntityStatic = item.getStaticData();

		// A single item shows no count. Larger counts use group separators, such as x1,500 in an
		// English culture.
		if (item.getCount() == 1)
		{
			go.GetComponentInChildren<UILabel>().gameObject.SetActive(false);
		}
		else
		{
			go.GetComponentInChildren<UILabel>().text = "x" + item.getCount().ToString("N0");
		}
	}

	private UIGrid CreateNewLayoutGrid()
	{
		UIGrid grid = NGUITools.AddChild(layoutGrid.gameObject, featuredItemGridPrefab).GetComponent<UIGrid>();
		grid.maxPerLine = itemsPerRow;
		grid.cellWidth = itemGridCellWidth;

		return grid;
	}

	public enum TitleAlignment
	{
		Center,
		Top
	}
}
