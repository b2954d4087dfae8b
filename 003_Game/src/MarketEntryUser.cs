/*
 * Drives one slot of a market screen, either in the player's own market or in another player's
 * market, as chosen by the flag passed to Init. DisplayListing or SetEmpty sets the slot's visuals
 * and its full and sold flags. For a listing, it asks GameServerState for a collect or buy command
 * with its best offer applied, reads the resulting coin amounts, and keeps a prepared buy command
 * for later. Clicks are then routed by those flags into one of four events, and purchases go
 * through a confirmation popup first. The slot only raises events and validates commands; it does
 * not execute them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Market;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon;

public class MarketEntryUser : MonoBehaviour
{
	public delegate void BuyMarketEntryDelegate(MarketEntryUser.BuyMarketEntryArgs args);
	public delegate void ModifyListingDelegate(MarketEntryUser sender, MarketListing listing);
	public delegate void CollectEarningsDelegate(MarketEntryUser.CollectEarningsArgs args);
	public delegate void ListInSlotDelegate(MarketEntryUser.ListInSlotArgs args);

	/// <summary>
	/// Payload for BuyMarketEntry: the listing shown, this slot, and the buy command built in
	/// DisplayListing with its best offer already applied.
	/// </summary>
	public class BuyMarketEntryArgs : EventArgs
	{
		public MarketListing listing;
		public MarketEntryUser user;
		public GameMarketBuy_v2 command;
	}

	/// <summary>
	/// Payload for ListInSlot, raised when an empty slot in the player's own market is clicked.
	/// </summary>
	public class ListInSlotArgs : EventArgs
	{
		public MarketEntryUser entry;
		public int slotIndex;
	}

	/// <summary>
	/// Payload for CollectEarnings, raised when a sold slot in the player's own market is pressed.
	/// </summary>
	public class CollectEarningsArgs : EventArgs
	{
		public int slotIndex;
		public MarketEntryUser marketEntry;
	}

	public UI2DSprite backingSprite;
	public UI2DSprite itemSprite;
	public UI2DSprite currencySprite;
	public UI2DSprite plankSprite;
	public UI2DSprite quantityBacking;
	public UI2DSprite advertiseSprite;
	public AlphaSprite plusIcon;
	public UILabel itemName;
	public UILabel itemQuantity;
	public UILabel itemCost;
	public UILabel emptyLabel;
	public GameObject quantityWidget;
	public GameObject buyButton;
	public GameObject costWidget;
	public GameObject inProgressOverlay;
	public event BuyMarketEntryDelegate BuyMarketEntry;
	public event CollectEarningsDelegate CollectEarnings;
	public event ListInSlotDelegate ListInSlot;
	public event ModifyListingDelegate ModifyListing;
	public Color backingColorEnabled;
	public Color backingColorDisabled;
	public Color innerFrameEnabled;
	public Color innerFrameDisabled;

	/// <summary>
	/// Best offer for this slot's buy command, assigned by DisplayUserListing.
	/// </summary>
	public Offer MarketBuyOffer { get; set; }

	/// <summary>
	/// Rebuilt by every DisplayListing call and reused by the confirmation popup and BuyItem, so it
	/// reflects the listing as of the last display.
	/// </summary>
	protected GameMarketBuy_v2 buyCommand;

	/// <summary>
	/// Best offer for collecting this slot's earnings, assigned by DisplaySelfListing.
	/// </summary>
	public Offer MarketCollectOffer { get; set; }

	public TweenPosition PositionTween { get; set; }

	public TweenScale ScaleTween { get; set; }

	protected MarketListing listing;

	public MarketListing Listing
	{
		get
		{
            return listing;
		}
	}

	MarketOwner owner;
	/// <summary>
	/// Slot position passed to the collect command and to the ListInSlot and CollectEarnings args.
	/// </summary>
	int slotIndex;
	/// <summary>
	/// Decides whether clicks list, modify and collect (own market) or buy (another market).
	/// </summary>
	bool selfMarket = false;
	/// <summary>
	/// True after DisplayListing and false after SetEmpty; OnClick uses it to tell an empty slot
	/// from a listed one.
	/// </summary>
	bool full = false;
	bool isSold = false;

	/// <summary>
	/// Must run before DisplayListing or SetEmpty, since both branch on selfMarket. The tween
	/// properties are null when this object has no such component.
	/// </summary>
	public void Init(bool self, int slotIndex)
	{
		PositionTween = GetComponent<TweenPosition>();
		ScaleTween = GetComponent<TweenScale>();

		this.slotIndex = slotIndex;
		selfMarket = self;
	}

	public void DisplayListing(MarketOwner owner, MarketListing listing, bool isSold)
	{
		this.listing = listing;
		this.owner = owner;

		full = true;
		this.isSold = isSold;

		// Restores the listed backing color, undoing the disabled color set by SetEmpty or
		// SetSold.
		backingSprite.color = new Color(0.93f, 0.8f, 0.6f);
		quantityWidget.gameObject.SetActive(true);
		currencySprite.gameObject.SetActive(true);
		itemCost.gameObject.SetActive(true);
		itemName.gameObject.SetActive(true);
		itemSprite.gameObject.SetActive(true);
		// The advertise marker shows only when listing.advertise is zero or more.
		advertiseSprite.gameObject.SetActive(listing.advertise >= 0);
		// In the player's own market the button stays hidden unless SetSold below turns it back on
		// for collecting.
		buyButton.gameObject.SetActive(!selfMarket);
		emptyLabel.gameObject.SetActive(false);

		plankSprite.color = Color.white;

		if (selfMarket)
		{
			DisplaySelfListing(listing);
		}
		else
		{
			DisplayUserListing(owner, listing);
		}

		// SetSold runs after the details are filled because it overwrites the name text and
		// recolors widgets they set.
		if (isSold)
		{
			SetSold();
		}

        // This command is separate from the one DisplayUserListing builds; it is stored for the
        // popup and BuyItem, and validated here to detect a level lock.
        buyCommand = GameServerState.Instance.marketBuy(owner, listing);
		GameServerState.Instance.applyOffer(buyCommand, GameServerState.Instance.findBestOffer(buyCommand, false));

		ServerCommand.ValidationCode validationResult = GameServerState.Instance.commandValidate(buyCommand);

		// Level lock: the name shows the unlock level, the buy button's collider is disabled, and
		// every child widget except itemName is darkened.
		if(validationResult == ServerCommand.ValidationCode.INSUFFICIENT_LEVEL){
			Debug.Log("LOCKOUT " + gameObject.name);
			string lockoutString = SOLVEDEXLocalization.Instance.getString("LABEL_UNLOCKS_AT_LEVEL");
			// Replaces the {LEVEL} placeholder with the listed item's required level from static
			// data.
			lockoutString = System.Text.RegularExpressions.Regex.Replace(lockoutString, "{LEVEL}", GameServerState.Instance.getStaticData().getItemByID(listing.itemId).getLevel().ToString());
			itemName.text = lockoutString;

			buyButton.GetComponent<BoxCollider>().enabled = false;
			List<UIWidget> allWidgets = GetComponentsInChildren<UIWidget>().ToList();
			for(int index = 0; index < allWidgets.Count; index ++){
				if(allWidgets[index] != itemName){
					// Multiplying by Color.gray halves red, green and blue and keeps alpha, so
					// white (1,1,1,1) becomes (0.5,0.5,0.5,1).
					allWidgets[index].color *= Color.gray;
					if(allWidgets[index] is UILabel){
						UILabel tempLabel = allWidgets[index] as UILabel;
						// Outline colors of outlined labels are halved the same way.
						if(tempLabel.effectStyle == UILabel.Effect.Outline8 || tempLabel.effectStyle == UILabel.Effect.Outline){
							tempLabel.effectColor *= Color.gray;
						}
					}
				}
				
			}
    	}
    }

    /// <summary>
    /// The quantity comes straight from the listing, while the coin amount shown is the coin reward
    /// of this slot's collect command after its best offer is applied.
    /// </summary>
    private void DisplaySelfListing(MarketListing listing)
    {
        EntityStatic item = GameServerState.Instance.getStaticData().getItemByID(listing.itemId);
        GameMarketCollect collect = GameServerState.Instance.marketCollect(slotIndex);

        MarketCollectOffer = GameServerState.Instance.findBestOffer(collect, false);

        GameServerState.Instance.applyOffer(collect, MarketCollectOffer);

        IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(collect);
        InventoryEntity currencyEntitity = null;

        // Takes the first reward whose ID is the coin ID; if none matches, currencyEntitity stays
        // null.
        for (int index = 0; index < rewards.Count; index++)
        {
            if (rewards[index].getDatabaseID() == GameServerStateBase.CoinsID())
            {
                currencyEntitity = rewards[index];
                break;
            }
        }

        InventoryEntity sellingItemEntity = new InventoryEntity(listing.itemId, listing.count);

        SetItemDetails(sellingItemEntity, currencyEntitity);

        // The list is handed back only after SetItemDetails has read from it, and nothing from it
        // is kept afterwards.
        GameServerState.ReturnInventoryEntityList(rewards);

    }

    /// <summary>
    /// Shows the reward entry that matches the listed item's database ID and the coin entry of the
    /// command's cost, both read after the best offer is applied, so the price reflects any offer.
    /// </summary>
    private void DisplayUserListing(MarketOwner owner, MarketListing listing)
    {
        EntityStatic item = GameServerState.Instance.getStaticData().getItemByID(listing.itemId);
        GameMarketBuy_v2 c = GameServerState.Instance.marketBuy(owner, listing);

        MarketBuyOffer = GameServerState.Instance.findBestOffer(c, false);

        GameServerState.Instance.applyOffer(c, MarketBuyOffer);

        List<InventoryEntity> costs = GameServerState.Instance.commandCost(c);
        IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(c);
        InventoryEntity sellingItemEntity = null;

        for (int index = 0; index < rewards.Count; index++)
        {
            if (rewards[index].getDatabaseID() == item.getDatabaseID())
            {
                sellingItemEntity = rewards[index];
                break;
            }
        }



        InventoryEntity costEntity = null;

        for (int index = 0; index < costs.Count; index++)
        {
            if (costs[index].getDatabaseID() == GameServerStateBase.CoinsID())
            {
                costEntity = costs[index];
                break;
            }
        }

        SetItemDetails(sellingItemEntity, costEntity);

        GameServerState.ReturnInventoryEntityList(rewards);
    }

    /// <summary>
    /// Dereferences both arguments, so neither may be null. Example: a reward of 5 items costing
    /// 120 coins shows "x5" and "120". The currency's font properties are then applied to the cost
    /// label.
    /// </summary>
    private void SetItemDetails(InventoryEntity sellingItem, InventoryEntity costItem)
    {
        itemSprite.load(sellingItem.getStaticData().IconRef);
        itemQuantity.text = "x" + sellingItem.getCount().ToString();
        itemName.text = SOLVEDEXLocalization.Instance.getString(sellingItem.staticData.getName());
        itemName.color = Color.white;

        EntityStatic currency = costItem.staticData;
        currencySprite.load(currency.IconRef);
        itemCost.text = costItem.getCount().ToString();

        FontProperties.ApplyProperties(currency.fontProperties, itemCost);
    }

    /// <summary>
    /// In the own market, the button is reactivated and the name reads the collect label, so the
    /// slot now acts as a collect button. In another market, it shows the sold label and hides the
    /// button.
    /// </summary>
    public void SetSold()
    {
        itemName.color = new Color(1, 0.5f, 0.5f);
        itemSprite.color = Color.gray;
        backingSprite.color = backingColorDisabled;
        plankSprite.color = new Color(0.66f, 0.66f, 0.66f);
        quantityBacking.color = Color.gray;
        itemQuantity.color = Color.gray;
        // Subtracts 0.5 from each RGB channel of the current outline color and leaves alpha;
        // because this is relative, each call darkens it again.
        itemQuantity.effectColor -= new Color(0.5f, 0.5f, 0.5f, 0);

        if (selfMarket)
        {
            buyButton.SetActive(true);
            itemName.text = SOLVEDEXLocalization.Instance.getString("LABEL_MARKET_COLLECT");
        }
        else
        {
            itemName.text = SOLVEDEXLocalization.Instance.getString("LABEL_SOLD");
            buyButton.SetActive(false);
        }
    }

    public void SetLocked()
    {
    }

    /// <summary>
    /// Resets full and isSold, so the next click on an own-market slot goes to ListInSlot. Own
    /// slots show the plus icon, while other markets hide the item sprite entirely.
    /// </summary>
    public void SetEmpty()
    {
        advertiseSprite.gameObject.SetActive(false);
        isSold = false;
        full = false;

        backingSprite.color = backingColorDisabled;

        if (selfMarket)
        {
            itemSprite.sprite2D = plusIcon;
        }
        else
        {
            itemSprite.gameObject.SetActive(false);
        }

        itemSprite.color = Color.white;
        plankSprite.color = Color.white;
        itemCost.gameObject.SetActive(false);
        quantityWidget.gameObject.SetActive(false);
        currencySprite.gameObject.SetActive(false);
        itemName.text = selfMarket ? SOLVEDEXLocalization.Instance.getString("LABEL_TAP_TO_LIST") : string.Empty;
        itemName.color = Color.white;
        emptyLabel.gameObject.SetActive(true);
        buyButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the buy confirmation for another player's unsold listing when BuyMarketEntry has a
    /// subscriber, or raises CollectEarnings for a sold own slot. Unlike OnClick, it does not test
    /// full or the level lock.
    /// </summary>
    public void ButtonPressed()
    {
        UIManager manager = UIManager.Instance;

        if (!selfMarket && !isSold && BuyMarketEntry != null)
        {
            MarketBuyConfirmationScript confirmationScript = manager.PushMenu("menu_popup_market_buy", manager.frontPopupRoot).GetComponent<MarketBuyConfirmationScript>();
            confirmationScript.Init(buyCommand);
            // Each popup gets its own subscription, and only a confirmed submission leads to
            // BuyItem.
            confirmationScript.ConfirmationSubmitted += BuyConfirmation_ConfirmationSubmitted;
        }
        else if (selfMarket && isSold && CollectEarnings != null)
        {
            MarketEntryUser.CollectEarningsArgs args = new MarketEntryUser.CollectEarningsArgs();
            args.slotIndex = slotIndex;
            args.marketEntry = this;

            CollectEarnings(args);
        }
    }

    /// <summary>
    /// Press feedback for own-market slots: the backing color is halved on press and doubled on
    /// release, e.g. 0.93 becomes 0.465 and back to 0.93, so the color is restored only when
    /// presses and releases pair up.
    /// </summary>
    protected void OnPress(bool isDown)
    {
        if (!selfMarket)
        {
            return;
        }

        backingSprite.color *= isDown ? new Color(0.5f, 0.5f, 0.5f, 1) : new Color(2, 2, 2, 1);
    }

    /// <summary>
    /// The order of checks is buy (other market, unsold, full, subscribed, not level-locked), then
    /// collect (own, sold), list (own, empty), modify (own, full, unsold). Because collect is
    /// tested before modify, a sold own slot never reaches ModifyListing.
    /// </summary>
    protected void OnClick()
    {
        UIManager manager = UIManager.Instance;

        if (!selfMarket && !isSold && full && BuyMarketEntry != null && GameServerState.Instance.commandValidate(buyCommand) != ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)
        {
            MarketBuyConfirmationScript confirmationScript = manager.PushMenu("menu_popup_market_buy", manager.frontPopupRoot).GetComponent<MarketBuyConfirmationScript>();
            confirmationScript.Init(buyCommand);
            confirmationScript.ConfirmationSubmitted += BuyConfirmation_ConfirmationSubmitted;
        }
        else if (selfMarket && isSold && CollectEarnings != null)
        {
            MarketEntryUser.CollectEarningsArgs args = new MarketEntryUser.CollectEarningsArgs();
            args.slotIndex = slotIndex;
            args.marketEntry = this;

            CollectEarnings(args);
        }
        else if (!full && selfMarket)
        {
            if (ListInSlot != null)
            {
                MarketEntryUser.ListInSlotArgs args = new MarketEntryUser.ListInSlotArgs();
                args.slotIndex = slotIndex;
                args.entry = this;

                ListInSlot(args);
            }
        }
        else if (full && selfMarket && !isSold)
        {
            if (ModifyListing != null)
            {
                ModifyListing(this, listing);
            }
        }
    }

    private void BuyConfirmation_ConfirmationSubmitted(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (args.confirmed)
        {
            BuyItem();
        }
    }

    /// <summary>
    /// BuyMarketEntry is invoked without a null check; both paths that open the confirmation popup
    /// required a subscriber when the popup was opened.
    /// </summary>
    private void BuyItem()
    {
        MarketEntryUser.BuyMarketEntryArgs args = new MarketEntryUser.BuyMarketEntryArgs();
        args.listing = listing;
        args.user = this;
        args.command = buyCommand;

        BuyMarketEntry(args);
    }
}
