/*
 * Shows a player's market as a scrolling grid: slots below the market size get a user entry and
 * the rest get a locked entry, of which only the first in the player's own market can be bought.
 * Market data arrives asynchronously: a visit command is validated,
 * MarketLoadingStatusChanged(false) is raised, marketupdated is hooked once and the command is
 * executed. The update handler then raises the event with true and rebuilds the grid through
 * DisplayMarket and Populate. Entries are pooled: CleanupMarket unhooks each grid child and parks
 * it under entryRoot, and Populate reuses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using Game;
using Game.Shared.Command;
using Market;
using UnityCommon;
using UnityEngine;

public class MarketEntriesListUser : MonoBehaviour
{
    public GameObject userMarketEntryPrefab;

    public GameObject userMarketLockedEntryPrefab;

    public UIScrollView scrollView;

    public UIGrid grid;

    public GameObject entryRoot;

    public UIPanel clippingPanel;

    public UICenterOnChild centerOnChild;

    /// <summary>
    /// Raised with false when a market request is sent and with true when its data arrives; Awake
    /// hooks it so the loading flag follows it.
    /// </summary>
    public delegate void MarketLoadingStatusChangedDelegate(bool loadComplete);

    public delegate void BeginSellProcessDelegate(int slotIndex);

    public delegate void MarketPopulationCompleteDelegate();

    public delegate void ModifyListingDelegate(MarketListing listing);

    /// <summary>
    /// Raised with false when a purchase command is sent and with true once the server's response
    /// has been handled.
    /// </summary>
    public delegate void PurchaseProcessingDelegate(bool complete);

    public PlayerMarket CurrentPlayerMarket
    {
        get { return currentPlayerMarket; }
    }


    /// <summary>
    /// Parked entries wait here under entryRoot between displays; DismissEntry fills this queue and
    /// RetrieveEntry drains it.
    /// </summary>
    private Queue<MarketEntryUser> unusedEntryPool;
    private Queue<MarketEntryLocked> unusedLockedEntryPool;
    private Vector3 clippingPanelOrigin;
    private PlayerMarket currentPlayerMarket;
    /// <summary>
    /// Locked entries of the current display in ascending slot order, so the front is always the
    /// next slot to unlock.
    /// </summary>
    private Queue<MarketEntryLocked> lockedEntries;
    /// <summary>
    /// Unlock command shown in the confirmation dialog; it is cleared once the dialog is answered.
    /// </summary>
    private GameMarketUnlockSlot confirmingCommand;
    /// <summary>
    /// Entry whose purchase awaits a server response; being a single field, it tracks one purchase
    /// at a time.
    /// </summary>
    private MarketEntryUser buyingFromEntry;

    /// <summary>
    /// True between a market request and the arrival of its data; FocusOn defers its work while
    /// this is set.
    /// </summary>
    private bool loading;

    public event BeginSellProcessDelegate BeginSellProcess;
    public event MarketLoadingStatusChangedDelegate MarketLoadingStatusChanged;
    public event MarketPopulationCompleteDelegate MarketPopulationComplete;
    public event ModifyListingDelegate ModifyListing;
    public event PurchaseProcessingDelegate PurchaseProcessing;

    /// <summary>
    /// The one pending deferred focus; a newer request replaces it.
    /// </summary>
    private MarketPopulationCompleteDelegate lastFocusHandler;

    /// <summary>
    /// Compares the market owner with the active player, so currentPlayerMarket must already be
    /// set.
    /// </summary>
    public bool SelfMarket()
    {
        return currentPlayerMarket.owner.user == GameServerState.Instance.getActivePlayer().getUserId();
    }

    /// <summary>
    /// Unlike VisitFriendMarket, this also accepts IS_VISITING and IS_RESPONSE, and it leaves the
    /// current grid in place until the data arrives.
    /// </summary>
    public void FetchMarket(string userId)
    {
        ServerCommand serverCommand = GameServerState.Instance.visitMarket(userId);
        Game.Shared.Offer bestOffer = GameServerState.Instance.findBestOffer(serverCommand);

        GameServerState.Instance.applyOffer(serverCommand, bestOffer);

        ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(serverCommand);
        if (code == ServerCommand.ValidationCode.VALID || code == ServerCommand.ValidationCode.IS_VISITING ||
            code == ServerCommand.ValidationCode.IS_RESPONSE)
        {
            if (MarketLoadingStatusChanged != null)
            {
                MarketLoadingStatusChanged(false);
            }

            // The handler unhooks itself after its first call, so each request leads to one
            // rebuild.
            GameServerState.Instance.marketupdated += GameServerState_MarketUpdated;
            GameServerState.Instance.commandExecute(serverCommand); }
    }

    /// <summary>
    /// Entry point once market data is at hand; the pools and lockedEntries are created here, so
    /// the cleanup and unlock paths rely on one display having run.
    /// </summary>
    public void DisplayMarket(PlayerMarket playerMarket)
    {
        currentPlayerMarket = playerMarket;

        // Configure Clipping Panel
        if (!clippingPanel.isAnchored)
        {
            clippingPanel.topAnchor.target = clippingPanel.bottomAnchor.target = clippingPanel.leftAnchor.target =
                clippingPanel.rightAnchor.target = transform.parent;
            clippingPanel.topAnchor.absolute = 0;
            clippingPanel.bottomAnchor.absolute = 0;
            clippingPanel.rightAnchor.absolute = 0;
            clippingPanel.leftAnchor.absolute = 0;
            clippingPanel.updateAnchors = UIRect.AnchorUpdate.OnEnable;

            clippingPanel.ResetAndUpdateAnchors();
        }

        // Pools are created once, so entries queued from an earlier display are reused.
        unusedEntryPool = unusedEntryPool ?? new Queue<MarketEntryUser>();
        unusedLockedEntryPool = unusedLockedEntryPool ?? new Queue<MarketEntryLocked>();
        lockedEntries = new Queue<MarketEntryLocked>();
        string marketTitle = SOLVEDEXLocalization.Instance.getString("LABEL_USER_MARKET_TITLE");

        // The {PLAYER_NAME} token in the localized title is replaced with the owner's name.
        Regex playerNameRegEx = new Regex("{PLAYER_NAME}");
        marketTitle = playerNameRegEx.Replace(marketTitle, playerMarket.owner.playerName);

        Populate(playerMarket);
    }

    /// <summary>
    /// Rebuilds the grid from scratch, one entry per slot up to maxMarketSlots, then repositions it
    /// and raises MarketPopulationComplete, which is when a deferred FocusOn runs.
    /// </summary>
    public void Populate(PlayerMarket playerMarket)
    {
        currentPlayerMarket = playerMarket;

        // Cleaning Market Entries
        CleanupMarket();

        // Example: with size 3 and 5 max slots, slots 0 to 2 get user entries and slots 3 and 4
        // get locked entries, of which only slot 3 is purchasable, and only in the player's own
        // market.
        for (int i = 0; i < GameServerState.Instance.maxMarketSlots(); ++i)
        {
            if (i < playerMarket.size)
            {
                MarketEntryUser marketEntry = RetrieveEntry();
                // The name is zero-padded to three digits so names sort by slot: 7 gives
                // market_entry_007, 42 gives market_entry_042, and 123 stays market_entry_123.
                marketEntry.name = "market_entry_" + (i / 100 >= 1 ? string.Empty : "0") + (i / 10 >= 1 ? string.Empty : "0") + i;
                marketEntry.gameObject.transform.parent = grid.transform;
                marketEntry.Init(SelfMarket(), i);
                marketEntry.GetComponent<UIDragScrollView>().scrollView = scrollView;


                MarketListing marketListing;
                if (playerMarket.listings.TryGetValue(i, out marketListing))
                {
                    marketEntry.DisplayListing(playerMarket.owner, marketListing, playerMarket.isSold(i));
                }
                else
                {
                    marketEntry.SetEmpty();
                }

                // A sold slot can only have its earnings collected and an unsold one can only be
                // bought, so each entry gets one of those two handlers; every user entry can be
                // listed in or modified.
                if (playerMarket.isSold(i))
                {
                    marketEntry.CollectEarnings += MarketEntryUser_CollectEarnings;
                }
                else
                {
                    marketEntry.BuyMarketEntry += MarketEntryUser_BuyMarketEntry;
                }
                marketEntry.ListInSlot += MarketEntryUser_ListInSlot;
                marketEntry.ModifyListing += MarketEntryUser_ModifyListing;
            }
            else
            {
                MarketEntryLocked lockedEntry = RetrieveLockedEntry();
                lockedEntry.name = "market_entry_locked_" + (i / 100 >= 1 ? string.Empty : "0") + (i / 10 >= 1 ? string.Empty : "0") + i;
                lockedEntry.gameObject.transform.parent = grid.transform;
                // Purchasable only in the owner's own market and only for the first locked slot,
                // whose index equals size.
                lockedEntry.Init(
                    playerMarket.owner.user == GameServerState.Instance.getActivePlayer().getUserId() &&
                    i == playerMarket.size, playerMarket, i);
                lockedEntry.GetComponent<UIDragScrollView>().scrollView = scrollView;
                lockedEntry.BuyButtonPressed += lockedEntry_BuyButtonPressed;
                // Enqueued in slot order, which ProcessUnlockSlot relies on when it unlocks from
                // the front.
                lockedEntries.Enqueue(lockedEntry);
            }
        }

        grid.Reposition();

        if (MarketPopulationComplete != null) MarketPopulationComplete();
    }

    /// <summary>
    /// Clears the grid right away and accepts only VALID, unlike FetchMarket and RefreshMarket.
    /// </summary>
    public void VisitFriendMarket(Friend friend)
    {
        ServerCommand serverCommand = GameServerState.Instance.visitMarket(friend.getUserId());
        Game.Shared.Offer bestOffer = GameServerState.Instance.findBestOffer(serverCommand);

        GameServerState.Instance.applyOffer(serverCommand, bestOffer);

        ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(serverCommand);
        if (code == ServerCommand.ValidationCode.VALID)
        {
            CleanupMarket();

            if (MarketLoadingStatusChanged != null)
            {
                MarketLoadingStatusChanged(false);
            }

            GameServerState.Instance.marketupdated += new System.EventHandler(GameServerState_MarketUpdated);
            GameServerState.Instance.commandExecute(serverCommand);
        }
    }

    /// <summary>
    /// Sends a visit to the market owner's core island; once it is valid, the camera settings are
    /// saved, the command runs, every menu is popped and a loading menu titled with the owner's
    /// name is pushed.
    /// </summary>
    public void VisitOwnersIsland()
    {
        GameVisitFriend serverCommand = GameServerState.Instance.visitFriend(currentPlayerMarket.owner.user,
            Game.Shared.GameServerStateBase.coreIsland().getDatabaseID());
        var bestOffer = GameServerState.Instance.findBestOffer(serverCommand);

        GameServerState.Instance.applyOffer(serverCommand, bestOffer);

        if (GameServerState.Instance.isValidCommand(serverCommand))
        {
            CameraScroller.SaveCameraSettings();
            GameServerState.Instance.commandExecute(serverCommand);

            UIManager.Instance.PopAll();
            GameObject loadingMenu = UIManager.Instance.PushMenu("menu_loading_island");
            LoadingIslandMenu loadingIslandMenu = loadingMenu.GetComponent<LoadingIslandMenu>();
            loadingIslandMenu.Init(currentPlayerMarket.owner.playerName);
            UIManager.Instance.hud.contextbar_.Disable();
        }
    }

    /// <summary>
    /// Centers the grid on the first entry whose listing matches by item, count and price; while
    /// loading, the request is parked until the grid has been rebuilt.
    /// </summary>
    public void FocusOn(MarketListing listing)
    {
        if (loading)
        {
            QueueFocusOn(listing);
        }
        else
        {
            MarketEntryUser currentEntry = null;

            for (int i = 0; i < grid.transform.childCount; ++i)
            {
                var currentUserEntry = grid.transform.GetChild(i).GetComponent<MarketEntryUser>();
                if (currentUserEntry != null && currentUserEntry.Listing != null)
                {
                    if (currentUserEntry.Listing.itemId == listing.itemId &&
                        currentUserEntry.Listing.count == listing.count &&
                        currentUserEntry.Listing.price == listing.price)
                    {
                        currentEntry = currentUserEntry;
                        break;
                    }
                }
            }

            // With no match, centering is switched off and nothing is highlighted.
            if (currentEntry == null)
            {
                if (centerOnChild != null)
                {
                    centerOnChild.enabled = false;
                }
                return;
            }

            if (centerOnChild != null)
            {
                centerOnChild.enabled = true;
                // Both handlers unhook themselves after one call, so each centering adds one pair.
                centerOnChild.onFinished += UICenterOnChild_OnFinished;
                centerOnChild.onCenter += UICenterOnChild_OnCenter;
                centerOnChild.CenterOn(currentEntry.transform);
            }
        }
    }

    public void UpdateAnchors()
    {
        if (clippingPanel != null)
        {
            clippingPanel.UpdateAnchors();
        }
    }

    /// <summary>
    /// Highlights the object that centerOnChild reports rather than the parameter.
    /// </summary>
    void UICenterOnChild_OnCenter(GameObject centeredObject)
    {
        if (centerOnChild == null)
        {
            return;
        }
        Highlight(centerOnChild.centeredObject);

        centerOnChild.onCenter -= UICenterOnChild_OnCenter;
    }

    void UICenterOnChild_OnFinished()
    {
        if (centerOnChild == null)
        {
            return;
        }
        centerOnChild.enabled = false;
        centerOnChild.onFinished -= UICenterOnChild_OnFinished;
    }

    /// <summary>
    /// Replays the object's TweenScale from its start; objects without one are left unchanged.
    /// </summary>
    private void Highlight(GameObject go)
    {
        TweenScale tweenScale = go.GetComponent<TweenScale>();
        if (tweenScale != null)
        {
            tweenScale.ResetToBeginning();
            tweenScale.PlayForward();
        }
    }

    /// <summary>
    /// Only one deferred focus is kept: the previous handler is removed before the new one is
    /// added, and the new one removes itself before it calls FocusOn.
    /// </summary>
    private void QueueFocusOn(MarketListing listing)
    {
        if (lastFocusHandler != null)
        {
            MarketPopulationComplete -= lastFocusHandler;
            lastFocusHandler = null;
        }

        lastFocusHandler = () =>
        {
            MarketPopulationComplete -= lastFocusHandler;
            FocusOn(listing);
        };
        MarketPopulationComplete += lastFocusHandler;
    }

    /// <summary>
    /// Unhooks marketupdated so a pending request cannot call DisplayMarket on a destroyed list.
    /// </summary>
    void OnDestroy()
    {
        GameServerState.Instance.marketupdated -= GameServerState_MarketUpdated;
    }

    /// <summary>
    /// Hooking here also means the event always has a subscriber after Awake, so its null checks
    /// pass.
    /// </summary>
    void Awake()
    {
        MarketLoadingStatusChanged += MarketEntriesListUser_MarketLoadingStatusChanged;
    }

    void MarketEntriesListUser_MarketLoadingStatusChanged(bool doneLoading)
    {
        loading = !doneLoading;
    }

    /// <summary>
    /// Each child's handlers are removed and the child is reparented to entryRoot, which takes it
    /// out of the grid. The inner while therefore ends when the grid is empty, and the outer loop
    /// makes no second pass.
    /// </summary>
    private void CleanupMarket()
    {
        for (int i = 0; i < grid.transform.childCount; ++i)
        {
            while (grid.transform.childCount > 0)
            {
                Transform currentEntry = grid.transform.GetChild(0);
                if (currentEntry.GetComponent<MarketEntryUser>() != null)
                {
                    MarketEntryUser marketEntryUser = grid.transform.GetChild(0).GetComponent<MarketEntryUser>();
                    marketEntryUser.BuyMarketEntry -= MarketEntryUser_BuyMarketEntry;
                    marketEntryUser.CollectEarnings -= MarketEntryUser_CollectEarnings;
                    marketEntryUser.ListInSlot -= MarketEntryUser_ListInSlot;
                    marketEntryUser.ModifyListing -= MarketEntryUser_ModifyListing;
                    DismissEntry(marketEntryUser);
                }
                else if (currentEntry.GetComponent<MarketEntryLocked>() != null)
                {
                    MarketEntryLocked marketEntryLocked = grid.transform.GetChild(0).GetComponent<MarketEntryLocked>();
                    marketEntryLocked.BuyButtonPressed -= lockedEntry_BuyButtonPressed;
                    DismissLockedEntry(marketEntryLocked);
                }

            }
        }

        lockedEntries.Clear();
    }

    /// <summary>
    /// The player's own market is rebuilt at once from viewMarket; another player's market is
    /// requested again and rebuilt when marketupdated fires.
    /// </summary>
    private void RefreshMarket()
    {
        if (SelfMarket())
        {
            DisplayMarket(GameServerState.Instance.viewMarket());
        }
        else
        {
            ServerCommand serverCommand = GameServerState.Instance.visitMarket(currentPlayerMarket.owner.user);
            Game.Shared.Offer bestOffer = GameServerState.Instance.findBestOffer(serverCommand);

            GameServerState.Instance.applyOffer(serverCommand, bestOffer);

            ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(serverCommand);
            if (code == ServerCommand.ValidationCode.VALID || code == ServerCommand.ValidationCode.IS_VISITING)
            {
                CleanupMarket();

                if (MarketLoadingStatusChanged != null)
                {
                    MarketLoadingStatusChanged(false);
                }

                GameServerState.Instance.marketupdated += new System.EventHandler(GameServerState_MarketUpdated);
                GameServerState.Instance.commandExecute(serverCommand);
            }
        }
    }

    /// <summary>
    /// Reuses a parked entry when the pool has one, otherwise instantiates the prefab under
    /// entryRoot; the caller moves it into the grid and calls Init.
    /// </summary>
    private MarketEntryUser RetrieveEntry()
    {
        MarketEntryUser entry = null;

        if (unusedEntryPool.Count > 0)
        {
            entry = unusedEntryPool.Dequeue();
        }
        else
        {
            entry = NGUITools.AddChild(entryRoot, userMarketEntryPrefab).GetComponent<MarketEntryUser>();
        }
        return entry;
    }

    private MarketEntryLocked RetrieveLockedEntry()
    {
        MarketEntryLocked entry = null;

        if (unusedLockedEntryPool.Count > 0)
        {
            entry = unusedLockedEntryPool.Dequeue();
        }
        else
        {
            entry = NGUITools.AddChild(entryRoot, userMarketLockedEntryPrefab).GetComponent<MarketEntryLocked>();
        }
        return entry;
    }

    private void DismissEntry(MarketEntryUser entry)
    {
        entry.gameObject.transform.parent = entryRoot.transform;
        unusedEntryPool.Enqueue(entry);
    }

    /// <summary>
    /// BuyButtonPressed is removed here as well, so locked entries are unhooked even when they are
    /// dismissed outside CleanupMarket.
    /// </summary>
    private void DismissLockedEntry(MarketEntryLocked entry)
    {
        entry.gameObject.transform.parent = entryRoot.transform;
        entry.BuyButtonPressed -= lockedEntry_BuyButtonPressed;
        unusedLockedEntryPool.Enqueue(entry);
    }

    /// <summary>
    /// The EventDelegate binds BeginSellProcessAnimComplete by name through reflection, so renaming
    /// that method breaks the callback; the slot index is passed as its only parameter.
    /// </summary>
    private void MarketEntryUser_ListInSlot(MarketEntryUser.ListInSlotArgs args)
    {
        EventDelegate eD = new EventDelegate(this, "BeginSellProcessAnimComplete");
        eD.parameters[0].value = args.slotIndex;
        TweenOutMarketEntry(args.entry, eD);
    }

    private void MarketEntryUser_ModifyListing(MarketEntryUser sender, MarketListing listing)
    {
        EventDelegate eD = new EventDelegate(this, "BeginModifyProcessAnimComplete");
        eD.parameters[0].value = listing;
        TweenOutMarketEntry(sender, eD);
    }

    /// <summary>
    /// Moves the entry onto the clipping panel so the grid's own tween does not carry it, slides
    /// the grid by one cell width, and flies the entry out to the left while it scales; onComplete
    /// runs when the entry's position tween finishes.
    /// </summary>
    private void TweenOutMarketEntry(MarketEntryUser entry, EventDelegate onComplete)
    {
        entry.transform.parent = clippingPanel.transform;
        clippingPanelOrigin = clippingPanel.transform.localPosition;

        TweenPosition gridTween = grid.GetComponent<TweenPosition>();
        gridTween.SetStartToCurrentValue();
        gridTween.SetEndToCurrentValue();
        // Example: a current x of -200, with the grid's parent at 50 and cells 300 wide, gives 200
        // - 50 + 300 = 450.
        gridTween.to.x = (gridTween.to.x * -1) - grid.transform.parent.localPosition.x + grid.cellWidth;
        gridTween.PlayForward();

        TweenPosition tween = entry.PositionTween;
        if (onComplete != null)
        {
            tween.AddOnFinished(onComplete);
        }
        tween.SetStartToCurrentValue();
        tween.SetEndToCurrentValue();
        // The target x lies half the entry's width past the left edge of the view: a view 800 wide
        // and an entry 200 wide give -900.
        tween.to.x = (clippingPanel.GetViewSize().x * -1) - (entry.GetComponent<UIWidget>().width * 0.5f);
        // The y moves half the entry's height toward zero: y 120 with height 100 gives 70, and y
        // -30 gives 20.
        tween.to.y = entry.transform.localPosition.y +
                     ((entry.transform.localPosition.y >= 0 ? -1 : 1) * (entry.GetComponent<UIWidget>().height * 0.5f));
        tween.PlayForward();

        entry.ScaleTween.PlayForward();
    }

    /// <summary>
    /// Called by name from the EventDelegate built in MarketEntryUser_ListInSlot.
    /// </summary>
    void BeginSellProcessAnimComplete(int slotIndex)
    {
        if (BeginSellProcess != null)
        {
            BeginSellProcess(slotIndex);
        }
    }

    /// <summary>
    /// Called by name from the EventDelegate built in MarketEntryUser_ModifyListing.
    /// </summary>
    void BeginModifyProcessAnimComplete(MarketListing listing)
    {
        if (ModifyListing != null)
        {
            ModifyListing(listing);
        }
    }

    /// <summary>
    /// Collects a sold slot's earnings using the entry's own offer, or the best offer if it has
    /// none, then shows the reward and refreshes the market.
    /// </summary>
    private void MarketEntryUser_CollectEarnings(MarketEntryUser.CollectEarningsArgs args)
    {
        GameMarketCollect serverCommand = GameServerState.Instance.marketCollect(args.slotIndex);
        if (args.marketEntry.MarketCollectOffer != null)
        {
            GameServerState.Instance.applyOffer(serverCommand, args.marketEntry.MarketCollectOffer);
        }
        else
        {
            Debug.Log("ERROR: No offer found.");
            var bestOffer = GameServerState.Instance.findBestOffer(serverCommand);
            GameServerState.Instance.applyOffer(serverCommand, bestOffer);
        }

        if (GameServerState.Instance.isValidCommand(serverCommand))
        {
            // The reward is read before the command runs, then shown on the HUD and handed back to
            // GameServerState, after which this list is not used again.
            IList<InventoryEntity> received = GameServerState.Instance.commandReward(serverCommand);
            GameServerState.Instance.commandExecute(serverCommand);
            UIManager.Instance.hud.ItemGained(args.marketEntry.itemSprite.gameObject, received, false, null);

            GameServerState.ReturnInventoryEntityList(received);

            RefreshMarket();
        }
    }

    /// <summary>
    /// Raises loading done before DisplayMarket, so a focus deferred during loading runs directly
    /// once Populate finishes.
    /// </summary>
    private void GameServerState_MarketUpdated(object sender, EventArgs args)
    {
        if (MarketLoadingStatusChanged != null)
        {
            MarketLoadingStatusChanged(true);
        }

        DisplayMarket(GameServerState.Instance.getLastViewedMarket());
        GameServerState.Instance.marketupdated -= GameServerState_MarketUpdated;

        GameStateManager.Instance.SyncUI(true, null);
    }

    /// <summary>
    /// A prebuilt command in args is used as is; otherwise one is built for the listing with the
    /// entry's offer or the best offer.
    /// </summary>
    private void MarketEntryUser_BuyMarketEntry(MarketEntryUser.BuyMarketEntryArgs args)
    {
        GameMarketBuy_v2 serverCommand = null;

        if (args.command == null)
        {
            serverCommand = GameServerState.Instance.marketBuy(currentPlayerMarket, args.listing);
            if (args.user.MarketBuyOffer != null)
            {
                GameServerState.Instance.applyOffer(serverCommand, args.user.MarketBuyOffer);
            }
            else
            {
                var bestOffer = GameServerState.Instance.findBestOffer(serverCommand);
                GameServerState.Instance.applyOffer(serverCommand, bestOffer);
            }
        }
        else
        {
            serverCommand = args.command;
        }

        ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(serverCommand);
        // On success the response handler is hooked before execution, and the cost is read before
        // the command runs so the HUD can show it as removed.
        if (code == ServerCommand.ValidationCode.VALID || code == ServerCommand.ValidationCode.IS_VISITING)
        {
            GameServerState.Instance.MarketPurchaseResponseReceived +=
                GameServerState_MarketPurchaseResponseReceieved;

            if (PurchaseProcessing != null)
            {
                PurchaseProcessing(false);
            }

            buyingFromEntry = args.user;
            List<InventoryEntity> costItem = GameServerState.Instance.commandCost(serverCommand);
            GameServerState.Instance.commandExecute(serverCommand);
            UIManager.Instance.hud.ItemRemoved(costItem);
        }
        else if(code == ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE)
        {
            AudioManager.PlaySound(AllData.Instance.MenuData.SoundStorageFull, AudioManager.SoundContext.ANY);

            // This local grid is the scene's Grid, not the UIGrid field; a vault at its max level
            // gets a message of its own.
            var grid = FindObjectOfType<Grid>();

            if (grid.Vault != null && ((grid.Vault.InstanceItem as Game.Structure).getLevel() == (grid.Vault.EntityStatic as Game.StructureStatic).maxLevel))
            {
                UIManager.Instance.DisplayNotification("ERROR_" + "INSUFFICIENT_INVENTORY_VAULT_MAX_LEVEL");
            }
            else
            {
                // Message keys are ERROR_ followed by the validation code's name, for example
                // ERROR_INSUFFICIENT_INVENTORY_SPACE.
                UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
            }
        }
        else if(code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
        {
            UIManager.Instance.DisplayBuyCurrency("ERROR_" + code.ToString(), serverCommand);
        }
        else
        {
            UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
        }
    }

    /// <summary>
    /// Only the first cost item fills {CURRENCY_TYPE} and {CURRENCY_COUNT} in the confirmation
    /// text; a command with no cost is dropped with a log line.
    /// </summary>
    private void lockedEntry_BuyButtonPressed(GameMarketUnlockSlot command)
    {
        IList<InventoryEntity> costItem = GameServerState.Instance.commandCost(command);
        if (costItem.Count == 0)
        {
            Debug.Log("ERROR: No associated cost with unlocking Market slot.");
            return;
        }

        InventoryEntity iE = costItem[0];
        string confirmMessage = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_PURCHASE_MARKET_SLOT");
        Regex currencyTypeRegex = new Regex("{CURRENCY_TYPE}");
        confirmMessage = currencyTypeRegex.Replace(confirmMessage, SOLVEDEXLocalization.Instance.getString(iE.getStaticData().getName()));
        Regex currencyCountRegex = new Regex("{CURRENCY_COUNT}");
        confirmMessage = currencyCountRegex.Replace(confirmMessage, iE.getCount().ToString());

        ConfirmationScript confScript = (UIManager.Instance.DisplayConfirmation(confirmMessage)).GetComponent<ConfirmationScript>();
        confScript.ConfirmationSubmitted += ProcessUnlockSlot;
        // Kept for ProcessUnlockSlot, which runs when the dialog is answered.
        confirmingCommand = command;
    }

    /// <summary>
    /// Runs the stored unlock on confirmation if it is still valid; the command is cleared whatever
    /// the answer.
    /// </summary>
    private void ProcessUnlockSlot(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (args.confirmed)
        {
            if (confirmingCommand != null &&
                GameServerState.Instance.isValidCommand(confirmingCommand))
            {
                List<InventoryEntity> costItem = GameServerState.Instance.commandCost(confirmingCommand);
                GameServerState.Instance.commandExecute(confirmingCommand);
                UIManager.Instance.hud.ItemRemoved(costItem);
                // One locked slot is unlocked per cost item; a purchasable MarketEntryLocked has
                // exactly one, so normally one slot opens.
                for (int i = 0; i < costItem.Count; ++i)
                {
                    if (lockedEntries.Count > 0)
                    {
                        // The front entry is the lowest locked slot. It is swapped for an empty
                        // user entry at the same index, hooked only for listing and modifying, and
                        // the next locked entry becomes purchasable.
                        MarketEntryLocked lockedEntry = lockedEntries.Dequeue();
                        MarketEntryUser unlockedEntry = RetrieveEntry();
                        unlockedEntry.transform.parent = grid.transform;
                        unlockedEntry.Init(SelfMarket(), lockedEntry.SlotIndex);
                        unlockedEntry.SetEmpty();
                        unlockedEntry.name = "market_entry_" + (lockedEntry.SlotIndex / 100 >= 1 ? string.Empty : "0") + (lockedEntry.SlotIndex / 10 >= 1 ? string.Empty : "0") + lockedEntry.SlotIndex;
                        unlockedEntry.ListInSlot += MarketEntryUser_ListInSlot;
                        unlockedEntry.ModifyListing += MarketEntryUser_ModifyListing;
                        DismissLockedEntry(lockedEntry);
                        grid.Reposition();
                        if (lockedEntries.Count > 0)
                        {
                            lockedEntries.Peek().SetPurchasable(true, currentPlayerMarket);
                        }
                    }
                }
            }
        }

        confirmingCommand = null;
    }

    /// <summary>
    /// One-shot handler. If the response's item equals CoinsID, the already-sold notice is shown
    /// and the market is refreshed; any other item marks the entry sold. PurchaseProcessing(true)
    /// is raised in both cases.
    /// </summary>
    private void GameServerState_MarketPurchaseResponseReceieved(ResponseMarketBuy_v2 command)
    {
        GameServerState.Instance.MarketPurchaseResponseReceived -= GameServerState_MarketPurchaseResponseReceieved;
        
        if (GameServerState.CoinsID() != command.item)
        {
            buyingFromEntry.SetSold();
        }
        else
        {
            UIManager.Instance.DisplayNotification("NOTIFICATION_MARKET_ITEM_ALREADY_SOLD");
            RefreshMarket();
        }

        buyingFromEntry = null;

        if (PurchaseProcessing != null)
        {
            PurchaseProcessing(true);
        }
    }
}
