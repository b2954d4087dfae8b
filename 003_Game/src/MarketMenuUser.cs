/*
 * Runs the player market screen, whose content area holds either a market entries list or a sell
 * or modify-listing flow. The list is spawned under marketEntriesRoot and its events drive this
 * menu: loading status sets the spinner and title, and sell or modify requests tear the list down
 * and spawn a process manager under sellItemProcessRoot. When a manager reports completion, the
 * list is rebuilt and the market fetched again. A friends panel opened from the context bar
 * contracts the frame through tweens, and the frame's change event re-anchors the widgets that
 * depend on it. Awake and Init add subscriptions that Pop removes.
 */
using System;
using System.Text.RegularExpressions;
using Game;
using DG.Tweening;
using UnityCommon.Singleton;
using UnityEngine;

public class MarketMenuUser : MenuScript
{
    private const int ENTRIES_PER_PAGE = 10;

    public GameObject marketPage;
    public GameObject userEntry;
    public GameObject sellItemProcessManager;
    public GameObject marketEntriesListPrefab;
    public GameObject modifyListingManager;
    public UILabel titleLabel;
    public UI2DSprite canopySprite;
    public UI2DSprite closeButtonSprite;
    public UI2DSprite backButtonSprite;
    public GameObject blockerPopup;
    public GameObject marketFrame;

    public GameObject friendsListRoot;

    public GameObject marketEntriesRoot;

    public GameObject sellItemProcessRoot;

    public UIWidget frame;
    public UIWidget backing;
    public UIButton closeButton;
    public ContextButtonStatic friendsContextButton;

    public GameObject friendsListPrefab;
    public GameObject loadingSpinner;
    public GameObject titleWidget;

    public GameObject visitIslandButton;
    public UIButton visitIslandBtn;

    private TweenWidth widthTween;
    private TweenPosition positionTween;
    /// <summary>
    /// Market currently shown. DisplayMarket sets it, or it is replaced by the server's last viewed
    /// market when loading completes. BeginModifyProcess reads its owner and last-modified stamp.
    /// </summary>
    private Market.PlayerMarket playerMarket;
    private bool selfMarket;

    /// <summary>
    /// True when the menu was opened from the newspaper. The close sprite is then swapped for the
    /// back sprite, and closing pushes the newspaper menu again.
    /// </summary>
    private bool returnToPaper;

    private FriendsList friendsList;
    private Friend currentMarketFriend;
    private MarketEntriesListUser marketEntriesList;

    /// <summary>
    /// Builds the market list but fetches nothing, so callers follow it with FetchMarket or
    /// DisplayMarket. The HUD currency components are turned on while visiting another island, and
    /// Pop turns them off again.
    /// </summary>
    public void Init(bool returnToPaper = false)
    {
        this.returnToPaper = returnToPaper;
        ScaleToScreen();

        //passthrough context bar events
        UIManager.Instance.hud.contextbar_.ContextButtonClicked += ContextBarScript_ContextButtonClicked;

        if (GameServerState.Instance.isVisiting()) {
            UIManager.Instance.hud.SetHUDComponentsEnabled(true, UIManager.Instance.hud.currencyToggleable);
        }

        CreateMarketList();
        UpdateCloseButton();

        base.Init();
    }

    public void DisplayMarket(Market.PlayerMarket playerMarket, bool selfMarket)
    {
        this.playerMarket = playerMarket;
        this.selfMarket = selfMarket;
        marketEntriesList.DisplayMarket(playerMarket);
    }

    /// <summary>
    /// Loading is reported back through MarketLoadingStatusChanged, which toggles the spinner and
    /// sets the title once loading completes.
    /// </summary>
    public void FetchMarket(string userId) {
        marketEntriesList.MarketLoadingStatusChanged += marketEntriesList_MarketLoadingStatusChanged;
        marketEntriesList.FetchMarket(userId);
    }

    /// <summary>
    /// Removes the subscriptions made in Init and Awake and hides the HUD components enabled for
    /// visiting. It shows the context bar again if it is disabled, then signals readiness to pop
    /// straight away.
    /// </summary>
    public override void Pop()
    {
        base.Pop();

        UIManager.Instance.hud.contextbar_.ContextButtonClicked -= ContextBarScript_ContextButtonClicked;
        marketFrame.GetComponent<UIWidget>().onChange -= marketFrame_onChange;

        if (GameServerState.Instance.isVisiting()) {
            UIManager.Instance.hud.SetHUDComponentsEnabled(false, UIManager.Instance.hud.currencyToggleable);
        }

        if (UIManager.Instance.hud.contextbar_.IsDisabled()) {
            UIManager.Instance.hud.contextbar_.Show();
        }

        TransitionComplete();
    }

    /// <summary>
    /// Plays the frame's position and width tweens, and every tweener on the title, forward. Expand
    /// plays the same set in reverse. They run when the friends panel opens and closes.
    /// </summary>
    public void Contract()
    {
        positionTween.PlayForward();
        widthTween.PlayForward();

        foreach (var tween in titleWidget.GetComponents<UITweener>()) {
            tween.PlayForward();
        }
    }

    public void Expand()
    {
        positionTween.PlayReverse();
        widthTween.PlayReverse();

        foreach (var tween in titleWidget.GetComponents<UITweener>()) {
            tween.PlayReverse();
        }
    }

    /// <summary>
    /// If the target is selected on the grid and the menu was not opened from the newspaper,
    /// closing only deselects it. Otherwise this menu is popped, and in newspaper mode the
    /// newspaper menu is pushed and takes over the target.
    /// </summary>
    public override void CloseMenu()
    {
        if (!returnToPaper && target != null && target.Grid.SelectedEntity == target) {
            target.Grid.DeselectEntity();
        } else {
            UIManager.Instance.PopSpecificMenu(gameObject);
            if (returnToPaper) {
                var nms = UIManager.Instance.PushMenu("menu_market_newspaper").GetComponent<NewspaperMenuScript>();
                nms.Init();
                nms.target = target;
                nms.target.ActiveMenu = nms.gameObject;
            }
        }
    }

    public void FocusOn(Market.MarketListing listing) {
        marketEntriesList.FocusOn(listing);
    }

    public void GoBack()
    {
        // Back is ignored while the purchase blocker is up. marketEntriesList_PurchaseProcessing
        // shows the blocker until a purchase completes.
        if (blockerPopup.gameObject.activeSelf) {
            return;
        }

        //if we've transitioned to selling or modifying we want to go back to our own market
        if (sellItemProcessRoot.transform.childCount > 0) {
            // Every child is removed, whether a sell or a modify manager, before the list is
            // rebuilt for the active user.
            while (sellItemProcessRoot.transform.childCount > 0)
            {
                NGUITools.Destroy(sellItemProcessRoot.transform.GetChild(0).gameObject);
            }

            CreateMarketList();
            FetchMarket(GameServerState.Instance.getActiveUserId());
            UpdateCloseButton();
        } else {
            CloseMenu();
        }
    }

    public override bool CanHandlePress()
    {
        return true;
    }

    public override void AndroidBackPressed()
    {
        GoBack();
    }

    public void VisitOwnersIsland() {
        // Visiting is skipped when there is no list or the list shows the player's own market.
        if (marketEntriesList != null && !marketEntriesList.SelfMarket()) {
            marketEntriesList.VisitOwnersIsland();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        positionTween = marketFrame.GetComponent<TweenPosition>();
        widthTween = marketFrame.GetComponent<TweenWidth>();

        // Re-anchors dependent widgets whenever the frame changes. Pop unsubscribes this again.
        marketFrame.GetComponent<UIWidget>().onChange += marketFrame_onChange;
    }

    /// <summary>
    /// Returns early if a list already exists, so it can be called after any teardown without
    /// creating a second one. Each handler added here is removed again in DestroyMarketList and
    /// OnDestroy.
    /// </summary>
    private void CreateMarketList() {
        if (marketEntriesList != null) return;

        marketEntriesList = NGUITools.AddChild(marketEntriesRoot, marketEntriesListPrefab).GetComponent<MarketEntriesListUser>();
        marketEntriesList.MarketLoadingStatusChanged += marketEntriesList_MarketLoadingStatusChanged;
        marketEntriesList.BeginSellProcess += marketEntriesList_BeginSellProcess;
        marketEntriesList.ModifyListing += marketEntriesList_ModifyListing;
        marketEntriesList.PurchaseProcessing += marketEntriesList_PurchaseProcessing;
        marketEntriesList.MarketPopulationComplete += marketEntriesList_MarketPopulationComplete;
    }

    /// <summary>
    /// Removes the same handlers CreateMarketList added before destroying the list. It then clears
    /// the field so the next CreateMarketList builds a fresh one.
    /// </summary>
    private void DestroyMarketList() {
        if (marketEntriesList == null) return;

        marketEntriesList.MarketLoadingStatusChanged -= marketEntriesList_MarketLoadingStatusChanged;
        marketEntriesList.BeginSellProcess -= marketEntriesList_BeginSellProcess;
        marketEntriesList.ModifyListing -= marketEntriesList_ModifyListing;
        marketEntriesList.PurchaseProcessing -= marketEntriesList_PurchaseProcessing;
        marketEntriesList.MarketPopulationComplete -= marketEntriesList_MarketPopulationComplete;

        NGUITools.Destroy(marketEntriesList.gameObject);
        marketEntriesList = null;
    }

    /// <summary>
    /// Spawns the sell manager under sellItemProcessRoot. A child there makes UpdateCloseButton
    /// show the back sprite and makes GoBack return to the market list.
    /// </summary>
    private void BeginSellProcess(int slotNum)
    {
        var processGO = NGUITools.AddChild(sellItemProcessRoot, sellItemProcessManager);
        var processManager = processGO.GetComponent<SellItemProcessManager>();
        processManager.Init(slotNum);
        processManager.ListingComplete += processManager_ListingComplete;

        UpdateCloseButton();
    }

    /// <summary>
    /// Reads playerMarket, so a market must already have been displayed or loaded before a modify
    /// request arrives.
    /// </summary>
    private void BeginModifyProcess(Market.MarketListing listing) {
        var processGO = NGUITools.AddChild(sellItemProcessRoot, modifyListingManager);
        var processManager = processGO.GetComponent<ModifyListingManager>();
        processManager.Init(playerMarket.owner, listing, playerMarket.lastModified);
        processManager.ModificationComplete += listingManager_ModificationComplete;

        UpdateCloseButton();
    }

    private void ContextBarScript_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        // Only the friends button opens the panel, and only when none is open, so repeated clicks
        // do not stack panels.
        if (args.button == friendsContextButton && friendsList == null)
        {
            Contract();
            friendsList = NGUITools.AddChild(friendsListRoot, friendsListPrefab).GetComponent<FriendsList>();
            friendsList.Init();

            //setup delegates
            friendsList.FriendEntrySelected += FriendsList_FriendEntrySelected;
            friendsList.CloseButtonPressed += FriendsList_CloseButtonPressed;
        }
    }

    private void FriendsList_FriendEntrySelected(FriendEntry.FriendEntrySelectedArgs args)
    {
        // Asks the entries list to load the chosen friend's market. Its loading events then update
        // the spinner and title.
        marketEntriesList.VisitFriendMarket(args.friendData);
    }

    private void FriendsList_CloseButtonPressed()
    {
        friendsList.FriendEntrySelected -= FriendsList_FriendEntrySelected;
        friendsList.CloseButtonPressed -= FriendsList_CloseButtonPressed;
        NGUITools.Destroy(friendsList.gameObject);
        Expand();
    }

    /// <summary>
    /// Runs when the frame widget changes, for example while the Contract and Expand tweens resize
    /// it. The canopy, frame, backing, close button and list then follow the new size.
    /// </summary>
    private void marketFrame_onChange()
    {
        canopySprite.UpdateAnchors();
        frame.UpdateAnchors();
        backing.UpdateAnchors();
        closeButton.GetComponent<UIWidget>().UpdateAnchors();

        marketEntriesRoot.GetComponent<UIWidget>().UpdateAnchors();
        if (marketEntriesList != null) {
            marketEntriesList.UpdateAnchors();
        }
    }

    private void marketEntriesList_MarketLoadingStatusChanged(bool loadComplete) {

        loadingSpinner.SetActive(!loadComplete);

        if (loadComplete) {
            // Once loading finishes, the displayed market is read from server state rather than
            // from the list.
            playerMarket = GameServerState.Instance.getLastViewedMarket();

            // An empty owner name falls back to the localized new-player label. Whichever name
            // results replaces the {PLAYER_NAME} token in the localized title.
            var playerName = playerMarket.owner.playerName == string.Empty ? SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_NEW_PLAYER") : playerMarket.owner.playerName;
            string title = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_PLAYER_MARKET_TITLE");
            title = Regex.Replace(title, "{PLAYER_NAME}", playerName);
            titleLabel.text = title;

            titleWidget.GetComponent<UIWidget>().ResetAndUpdateAnchors();
        }
    }

    /// <summary>
    /// Closes the friends panel and hides the context bar before replacing the list with the sell
    /// flow.
    /// </summary>
    private void marketEntriesList_BeginSellProcess(int slotIndex)
    {
        //close friends list if open
        if (friendsList != null) {
            NGUITools.Destroy(friendsList.gameObject);
            Expand();
        }

        UIManager.Instance.hud.contextbar_.Hide();
        DestroyMarketList();
        BeginSellProcess(slotIndex);
    }

    /// <summary>
    /// Same teardown as the sell path, but it starts the modify flow for the given listing.
    /// </summary>
    private void marketEntriesList_ModifyListing(Market.MarketListing listing) {
        //close friends list if open
        if (friendsList != null) {
            NGUITools.Destroy(friendsList.gameObject);
            Expand();
        }

        UIManager.Instance.hud.contextbar_.Hide();
        DestroyMarketList();
        BeginModifyProcess(listing);
    }

    /// <summary>
    /// Detaches from the manager, clears every child of sellItemProcessRoot, then returns to the UI
    /// user's own market.
    /// </summary>
    private void processManager_ListingComplete(SellItemProcessManager sender)
    {
        sender.ListingComplete -= processManager_ListingComplete;
        while (sellItemProcessRoot.transform.childCount > 0)
        {
            NGUITools.Destroy(sellItemProcessRoot.transform.GetChild(0).gameObject);
        }

        CreateMarketList();
        FetchMarket(GameServerState.Instance.getUIUserId());
        UpdateCloseButton();
    }

    /// <summary>
    /// Only the sender is destroyed here, whereas the sell path clears every child of
    /// sellItemProcessRoot.
    /// </summary>
    private void listingManager_ModificationComplete(ModifyListingManager sender) {
        sender.ModificationComplete -= listingManager_ModificationComplete;

        //clear sell page
        NGUITools.Destroy(sender.gameObject);

        //put up market list
        CreateMarketList();
        FetchMarket(GameServerState.Instance.getUIUserId());
        UpdateCloseButton();
    }

    /// <summary>
    /// The list passes false while a purchase is in flight. The blocker then covers the menu, and
    /// GoBack does nothing until the value turns true.
    /// </summary>
    private void marketEntriesList_PurchaseProcessing(bool complete)
    {
        blockerPopup.SetActive(!complete);
    }

    private void marketEntriesList_MarketPopulationComplete() {
        // The visit-island button is shown only when the list exists and its market belongs to
        // someone other than the UI user.
        visitIslandButton.gameObject.SetActive(marketEntriesList != null && marketEntriesList.CurrentPlayerMarket.owner.user != GameServerState.Instance.getUIUserId());
    }

    /// <summary>
    /// Shows the back sprite while a sell or modify flow occupies sellItemProcessRoot, or when the
    /// menu returns to the newspaper. Otherwise it shows the close sprite.
    /// </summary>
    private void UpdateCloseButton()
    {
        if (sellItemProcessRoot.transform.childCount > 0 || returnToPaper)
        {
            closeButtonSprite.gameObject.SetActive(false);
            backButtonSprite.gameObject.SetActive(true);
        }
        else
        {
            closeButtonSprite.gameObject.SetActive(true);
            backButtonSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the list's events are detached here; the list object is not destroyed by this method.
    /// </summary>
    private void OnDestroy()
    {
        if (marketEntriesList != null) {
            marketEntriesList.MarketLoadingStatusChanged -= marketEntriesList_MarketLoadingStatusChanged;
            marketEntriesList.BeginSellProcess -= marketEntriesList_BeginSellProcess;
            marketEntriesList.ModifyListing -= marketEntriesList_ModifyListing;
            marketEntriesList.PurchaseProcessing -= marketEntriesList_PurchaseProcessing;
            marketEntriesList.MarketPopulationComplete -= marketEntriesList_MarketPopulationComplete;
            marketEntriesList = null;
        }
    }
}
