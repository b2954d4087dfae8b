/*
 * Runs the panel for changing one of the player's own market listings, with modify, delist and
 * trash tabs whose content objects follow their toggles. Init must run first: it stores the owner
 * and listing, works out when the modify cooldown ends, sets the price slider's range, and fills
 * the item display and delist cost. The slider handler writes the chosen price into the display's
 * cost item, and SubmitListingModification later reads that count back as the new price. Update
 * polls the server clock each frame to show or hide the cooldown popups. Each action builds a
 * server command, checks it and, on success, raises ModificationComplete.
 */
using UnityEngine;
using UnityCommon;
using Game;
using Game.Shared.Command;
using Game.Shared;

public class ModifyListingManager : MonoBehaviour
{
    public delegate void ModificationCompleteDelegate(ModifyListingManager sender);
    /// <summary>
    /// Raised after a delist, modification or trash command has been executed; not raised when the
    /// check fails.
    /// </summary>
    public event ModificationCompleteDelegate ModificationComplete;

    public UIToggle modifyTab;
    public UIToggle delistTab;
    public UIToggle trashTab;
    public GameObject modifyContent;
    public GameObject delistContent;
    public GameObject trashContent;

    public SellItemMarketItem itemDisplay;

    [Space, Header("Modify Listing Components")]
    public BoundItemQuantitySlider quantitySlider;
    public TweenScale cannotIncreasePopup;
    public GameObject timeRestrictedPopup;    
    public UILabel timerLabel;
    public UIToggle advertiseInMarket;

    [Space, Header("Delist Components")]    
    public UILabel delistCostLabel;
    public UI2DSprite delistCostSprite;

    private Market.MarketOwner owner;
    private Market.MarketListing listing;
    public GameObject cannotDelistPopup;
    public UILabel cannotDelistTimeRemaining;
    /// <summary>
    /// End of the modify cooldown; Update compares the server clock with it every frame to switch
    /// canDelist.
    /// </summary>
    private ServerTime canDelistAt;
    /// <summary>
    /// Starts true, so the popups only appear once Update sees a positive elapsedSeconds against
    /// canDelistAt, and they are toggled only when that result changes sign.
    /// </summary>
    private bool canDelist = true;

    public void Init(Market.MarketOwner owner, Market.MarketListing listing, ServerTime lastModifiedItem)
    {
        // With a valid last-modified time, the cooldown ends marketModifyTimer seconds after it,
        // e.g. time T with a 3600 timer gives T+3600; otherwise it is the current server time.
        if (lastModifiedItem.isValid())
        {
            canDelistAt = lastModifiedItem;
            canDelistAt.addSeconds(GameServerState.Instance.getStaticData().getPlayerStaticState().marketModifyTimer);
        }
        else
        {
            canDelistAt = GameServerState.Instance.getTime();
        }
        
        this.owner = owner;
        this.listing = listing;

        // the listing choice here is slightly arbitrary, however having a low price seems conservative
        quantitySlider.Init(GameMarketSell.minPrice(listing.itemId, listing.count), GameMarketSell.maxPrice(listing.itemId, listing.count));
        // ApplyBounds receives the minimum price and the current listed price, so the slider's top
        // bound is the present price; slider_QuantityChanged shows the cannot-increase popup when
        // the slider reaches it.
        quantitySlider.ApplyBounds(GameMarketSell.minPrice(listing.itemId, listing.count), listing.price);
        // When both bounds are equal, e.g. the listed price already equals the minimum, there is
        // nothing to choose and the slider is disabled.
        quantitySlider.SetEnabled(!(quantitySlider.MinBound == quantitySlider.MaxBound));

        itemDisplay.SetEntityStatic(GameServerState.Instance.getStaticData().getItemByID(listing.itemId));
        itemDisplay.SetQuantity(listing.count);
        // The display's cost item is seeded with coins at the current price;
        // slider_QuantityChanged later overwrites its count, and SubmitListingModification reads
        // it back.
        itemDisplay.SetCost(new InventoryEntity(GameServerStateBase.CoinsID(), listing.price));
        itemDisplay.SetItemSpriteVisible(true);
        // A non-negative advertise value counts as advertised; SubmitListingModification sends 0
        // or -1 to match.
        advertiseInMarket.value = listing.advertise >= 0;

        // Delist Menu
        EntityStatic goldType = GameServerState.Instance.getStaticData().getItemByID(GameServerStateBase.CoinsID());
        // The delist price comes from the buyback coin cost for this listing and is shown in the
        // coin font style.
        delistCostLabel.text = Game.Shared.Command.GameMarketDelist.buybackCoinCost(listing).ToString();
        FontProperties.ApplyProperties(goldType.fontProperties, this.delistCostLabel);
        delistCostSprite.load(goldType.IconRef);
    }

    /// <summary>
    /// Wired to the tab toggles; each tab's content is active exactly while its toggle is on.
    /// </summary>
    public void UpdateModifyContent()
    {
        modifyContent.SetActive(modifyTab.value);
    }

    public void UpdateDelistContent()
    {
        delistContent.SetActive(delistTab.value);
    }

    public void UpdateTrashContent()
    {
        trashContent.SetActive(trashTab.value);
    }

    #region ModifyListing Component

    public void slider_QuantityChanged()
    {
        // Popup handling is skipped while either bound is zero.
        if (quantitySlider.MinBound != 0 && quantitySlider.MaxBound != 0)
        {
            // Reaching the top bound opens the cannot-increase popup, unless that popup or the
            // time-restricted popup is already showing.
            if (quantitySlider.Count() == quantitySlider.MaxBound && !cannotIncreasePopup.gameObject.activeSelf)
            {
                if (!timeRestrictedPopup.activeSelf)
                {
                    cannotIncreasePopup.gameObject.SetActive(true);
                    cannotIncreasePopup.PlayForward();
                }
            }
            else if (quantitySlider.Count() != quantitySlider.MaxBound && cannotIncreasePopup.gameObject.activeSelf)
            {
                // Leaving the top bound plays the popup backward and deactivates it only when the
                // reverse finishes; the one-shot flag removes the callback after it fires.
                EventDelegate.Callback cb = new EventDelegate.Callback(delegate()
                {
                    cannotIncreasePopup.gameObject.SetActive(false);
                });
                EventDelegate del = new EventDelegate(cb);
                EventDelegate.Add(cannotIncreasePopup.onFinished, del, true);
                cannotIncreasePopup.PlayReverse();
            }
        }

        InventoryEntity entity = itemDisplay.CostItem;
        // Maps the slider value 0..1 linearly onto the bounds and truncates, e.g. MinBound 100,
        // MaxBound 500 and value 0.5 give 100 + (int)(400*0.5) = 300; the count is changed in
        // place and then passed to SetCost so the label refreshes.
        entity.internalSetCount(quantitySlider.MinBound + (int)((quantitySlider.MaxBound - quantitySlider.MinBound) * quantitySlider.slider.value));

        itemDisplay.SetCost(entity);
    }

    public void DelistItem()
    {
        GameMarketDelist command = GameServerState.Instance.delistMarketItem(owner, listing);
        ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);

        // The command is executed only when validation returns NONE.
        if (validationCode == ServerCommand.ValidationCode.NONE)
        {
            GameServerState.Instance.commandExecute(command);
            if (ModificationComplete != null)
                ModificationComplete(this);
        }
        else if (validationCode == ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE)
        {
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundStorageFull, AudioManager.SoundContext.ANY);

            // Special case the vault capacity problem
            Grid g = GameObject.FindObjectOfType<Grid>();
            // A vault already at its max level gets its own message key; every other case uses
            // ERROR_ plus the code's name, e.g. ERROR_INSUFFICIENT_INVENTORY_SPACE.
            if (g.Vault != null && (g.Vault.InstanceItem as Structure).getLevel() == (g.Vault.EntityStatic as StructureStatic).maxLevel)
                UIManager.Instance.DisplayNotification("ERROR_INSUFFICIENT_INVENTORY_VAULT_MAX_LEVEL");
            else
                UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
        }
        else
        {
            UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
        }
    }

    public void SubmitListingModification()
    {
        // The new price is the count of the display's cost item as set by the slider; advertising
        // is sent as 0 when ticked and -1 when not.
        GameMarketModifyListing command = GameServerState.Instance.modifyMarketListing(listing, (int)this.itemDisplay.CostItem.getCount(), this.advertiseInMarket.value ? 0 : -1);
        // The best offer is applied before validation, so its effects are part of the command that
        // is checked and executed.
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);

        if (validationCode == ServerCommand.ValidationCode.NONE)
        {
            GameServerState.Instance.commandExecute(command);
            if (ModificationComplete != null)
                ModificationComplete(this);
        }
        else
        {
            ServerTime now = GameServerState.Instance.getTime();
            // Remaining time is marketModifyTimer minus the seconds since the market was last
            // modified, e.g. 3600 - 1000 = 2600 seconds, shown as 00:43:20.
            int timeLeftSeconds = (int)(GameServerState.Instance.getStaticData().getPlayerStaticState().marketModifyTimer - GameServerState.Instance.getActivePlayer().getMarket().lastModified.elapsedSeconds(now));
            System.TimeSpan timeLeft = new System.TimeSpan(0, 0, timeLeftSeconds);

            string errorMessage = SOLVEDEXLocalization.Instance.getString("MODIFY_TIMER_DELAY").Replace("{TIMER}", string.Format("{0:hh\\:mm\\:ss}", timeLeft));
            UIManager.Instance.DisplayNotification(errorMessage);
        }
    }

    public void ConfirmTrashSlot()
    {
        // The trash action only runs after the player answers the confirmation; the handler
        // unsubscribes itself on that answer.
        ConfirmationScript confirmation = UIManager.Instance.DisplayConfirmation(SOLVEDEXLocalization.Instance.getString("CONFIRMATION_TRASH_SLOT")).GetComponent<ConfirmationScript>();
        confirmation.ConfirmationSubmitted += trashSlot_ConfirmationSubmitted;
    }

    #endregion

    void Update()
    {
        // Nothing happens until Init has set a valid canDelistAt.
        if (canDelistAt.isValid())
        {
            long seconds = GameServerState.Instance.getTime().elapsedSeconds(canDelistAt);

            // SetCanDelist is called only when elapsedSeconds against canDelistAt crosses zero, so
            // the popup tweens are not restarted every frame.
            if (canDelist) {
                if (GameServerState.Instance.getTime().elapsedSeconds(canDelistAt) > 0)
                   SetCanDelist(false);
            }
            else if (!canDelist)
            {
                if (GameServerState.Instance.getTime().elapsedSeconds(canDelistAt) <= 0)
                    SetCanDelist(true);
            }

            // While either popup is visible, both timer labels show the elapsedSeconds value as a
            // TimeSpan string, e.g. 300 seconds as 00:05:00.
            if (cannotDelistPopup.activeSelf || timeRestrictedPopup.activeSelf)
            {
                System.TimeSpan timeLeft = System.TimeSpan.FromSeconds(GameServerState.Instance.getTime().elapsedSeconds(canDelistAt));
                cannotDelistTimeRemaining.text = timeLeft.ToString();
                timerLabel.text = cannotDelistTimeRemaining.text;
            }
        }
    }

    void SetCanDelist(bool canDelist)
    {
        this.canDelist = canDelist;

        // Clearing plays both popups backward. Once each finishes, it is deactivated and
        // slider_QuantityChanged runs again, which can now open the cannot-increase popup because
        // the time-restricted one is inactive.
        if (canDelist) {
            TweenScale popup = cannotDelistPopup.GetComponent<TweenScale>();
            EventDelegate.Callback cb = new EventDelegate.Callback(delegate()
            {
                cannotDelistPopup.gameObject.SetActive(false);
                slider_QuantityChanged();
            });
            EventDelegate del = new EventDelegate(cb);
            EventDelegate.Add(popup.onFinished, del, true);
            popup.PlayReverse();

            TweenScale popup2 = timeRestrictedPopup.GetComponent<TweenScale>();
            EventDelegate.Callback cb2 = new EventDelegate.Callback(delegate ()
            {
                timeRestrictedPopup.gameObject.SetActive(false);
                slider_QuantityChanged();
            });
            EventDelegate del2 = new EventDelegate(cb2);
            EventDelegate.Add(popup2.onFinished, del2, true);
            popup2.PlayReverse();
        }
        else
        {
            // Blocking shows both cooldown popups and hides the cannot-increase popup by playing
            // it backward.
            cannotDelistPopup.gameObject.SetActive(true);
            cannotDelistPopup.GetComponent<TweenScale>().PlayForward();
            timeRestrictedPopup.gameObject.SetActive(true);
            timeRestrictedPopup.GetComponent<TweenScale>().PlayForward();
            cannotIncreasePopup.PlayReverse();
        }
    }

    void trashSlot_ConfirmationSubmitted(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        // Unsubscribing first means one confirmation dialog triggers at most one trash attempt.
        sender.ConfirmationSubmitted -= trashSlot_ConfirmationSubmitted;

        if (args.confirmed)
        {
            GameMarketTrash command = GameServerState.Instance.marketTrashSlotContents(this.listing.marketSlot);
            Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(command, false);
            GameServerState.Instance.applyOffer(command, offer);
            // The check uses isValidCommand rather than a validation code, so a rejected trash
            // shows no message and raises no event.
            if (GameServerState.Instance.isValidCommand(command))
            {
                GameServerState.Instance.commandExecute(command);
                if (ModificationComplete != null)
                    ModificationComplete(this);
            }
        }
    }
}
