/*
 * Shows the market newspaper as grid pages of other players' listings, with native ads mixed in
 * when available. Init attaches ad load handlers and, when a fresh native placement is wanted and
 * the placement exists, loads it and waits; otherwise it calls UpdateNewspaper directly. Either ad
 * callback also ends in UpdateNewspaper, which sends the newspaper command and waits for the
 * market update before Populate builds pages over several frames. Entries and pages are reused
 * from queues rather than always instantiated. Selecting an entry opens one shared confirmation
 * popup, and both it and the item popup can replace this menu with the owner's user market.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityCommon;
using Market;
using Game;
using Game.Shared;
using Game.Shared.Command;
using System.Collections;
using ads;

public class NewspaperMenuScript : MenuScript
{
    public GameObject newspaperPagePrefab;
    public GameObject newspaperEntryPrefab;
    public GameObject newspaperConfirmationPrefab;
    public GameObject newspaperNativeAdPrefab;

    /// <summary>
    /// A page holds 9 listings; a page that carries a native ad gives the space of 3 listings to
    /// it, so it holds 6.
    /// </summary>
    private const int ITEMS_PER_PAGE = 9;
	private const int AD_SIZE_IN_ITEMS = 3;

	public GameObject newspaperEntryRoot;
    public GameObject newspaperPageRoot;
    public GameObject newspaperConfirmationRoot;

    public UIGrid pageGrid;
    public UIPanel pageClippingPanel;
    public GameObject loadingWidget;
    public NewspaperItemPopup itemPopup;
    public UILabel newspaperUnavailableMessage;
	public UIWidget backing;

    /// <summary>
    /// Pages built by Populate, in order; its count also picks which native ad the next page gets.
    /// </summary>
    private List<NewspaperPage> pages;
    /// <summary>
    /// Reusable entry and page objects; a queued object is handed out before a new prefab is
    /// instantiated.
    /// </summary>
    private Queue<GameObject> newspaperEntryPool;
    private Queue<GameObject> newspaperPagePool;
    private Market.NewsPaper newspaper;
    private NewspaperConfirmationPopup newspaperConfirmation;
	/// <summary>
	/// Set only when the native placement reported a successful load, so getNativeAds may read ads
	/// from it.
	/// </summary>
	private bool adsLoaded = false;

    public override void Init()
    {
		ScaleToScreen();
        base.Init();
        UIManager.Instance.hud.contextbar_.Disable();

        pages = new List<NewspaperPage>();
        newspaperEntryPool = new Queue<GameObject>();
        newspaperPagePool = new Queue<GameObject>();

        itemPopup.VisitMarket += NewspaperItemPopup_VisitMarket;
        pageClippingPanel.GetComponent<UIScrollView>().onDragStarted += UIScrollView_DragStarted;

		// Stays visible until NewspaperUpdated or the end of Populate turns it off.
		loadingWidget.SetActive(true);

		// Handlers are attached before LoadPlacement so a load result is not missed; the else
		// branch removes them again because nothing is being loaded.
		ads.UnityAdManager.onAdDidLoad += onAdDidLoad;
		ads.UnityAdManager.onAdDidFailLoad += onAdDidFailLoad;

		if (GameServerState.Instance.getLocalAdData().LoadNewNativePlacement () &&  UnityAdManager.HasPlacement(GameServerState.Instance.getLocalAdData().NativeMarketPlacementName))
		{
			// The cached native ad is dropped so getNativeAds falls through to the freshly loaded
			// placement once adsLoaded is set.
			GameServerState.Instance.getLocalAdData().ClearNativeAd ();
			ads.UnityAdManager.LoadPlacement(GameServerState.Instance.getLocalAdData().NativeMarketPlacementName, string.Empty);
		}
		else
		{
			ads.UnityAdManager.onAdDidLoad -= onAdDidLoad;
			ads.UnityAdManager.onAdDidFailLoad -= onAdDidFailLoad;
			UpdateNewspaper ();
		}
    }

	void UpdateNewspaper()
	{
        newspaperUnavailableMessage.gameObject.SetActive(false);

        //Refresh Newspaper
        ServerCommand cmd = GameServerState.Instance.getNewsPaper();
        // The best offer is applied before validation, so the validated command is the one that
        // gets executed.
        Offer offer = GameServerState.Instance.findBestOffer(cmd, false);
        GameServerState.Instance.applyOffer(cmd, offer);
        ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(cmd);

		// On OK or IS_RESPONSE the command is sent and Populate waits for marketupdated; any other
		// code skips the request and builds pages from the last viewed paper.
		if (code == ServerCommand.ValidationCode.OK || code == ServerCommand.ValidationCode.IS_RESPONSE)
        {
            // Subscribed before commandExecute so the handler is in place even if the update is
            // raised during that call; NewspaperUpdated removes it.
            GameServerState.Instance.marketupdated += NewspaperUpdated;
            GameServerState.Instance.commandExecute(cmd);
        }
        else
        {
            StartCoroutine(Populate());
        }
	}

    void onAdDidLoad(string placement, string network, string eventName)
    {
        Debug.Log("NewspaperPage: onAdDidLoad " + placement);
		// Results for other placements are ignored and leave the handlers attached.
		if (!placement.Equals(GameServerState.Instance.getLocalAdData().NativeMarketPlacementName))
			return;

        Debug.Log("Updating Newspaper on ad load");

		// Handlers detach on the first matching result, so only one of the two callbacks reaches
		// UpdateNewspaper per Init.
		ads.UnityAdManager.onAdDidLoad -= onAdDidLoad;
		ads.UnityAdManager.onAdDidFailLoad -= onAdDidFailLoad;

		adsLoaded = true;

		UpdateNewspaper ();
    }

    void onAdDidFailLoad(string placement, string network, string eventName)
    {
		if (!placement.Equals(GameServerState.Instance.getLocalAdData().NativeMarketPlacementName))
			return;

		Debug.Log("NewspaperPage: onAdDidFailLoad " + placement);

		ads.UnityAdManager.onAdDidLoad -= onAdDidLoad;
		ads.UnityAdManager.onAdDidFailLoad -= onAdDidFailLoad;
    
        UpdateNewspaper();
    }

    void NewspaperUpdated(object sender, System.EventArgs args)
    {
        loadingWidget.SetActive(false);
        GameServerState.Instance.marketupdated -= NewspaperUpdated;

        StartCoroutine(Populate());
    }

	/// <summary>
	/// Prefers the native ad cached in local ad data, wrapped as a one-item list; otherwise, only
	/// after a successful load, the placement's ads; null when neither applies.
	/// </summary>
	List<NativeAd> getNativeAds()
	{
		if (GameServerState.Instance.getLocalAdData ().NativeAd != null) 
		{
			return new List<NativeAd> () { GameServerState.Instance.getLocalAdData ().NativeAd };
		} 
		else if (adsLoaded) 
		{
			ads.NativeAdPlacement placement = UnityAdManager.GetNativeAdPlacement (GameServerState.Instance.getLocalAdData ().NativeMarketPlacementName);
			Debug.LogFormat ("nativeAdPlacement found = {0}", placement != null);
			if (placement != null)
				return placement.getAds ();
		}

		return null;
	}

    /// <summary>
    /// Coroutine started by UpdateNewspaper or NewspaperUpdated. It filters the last viewed paper
    /// and walks the listings one per frame, closing a page whenever it fills or the list ends;
    /// with no paper or no usable listing it shows the unavailable message. Either way it then
    /// refreshes the clipping panel, hides the spinner and makes every page fully opaque.
    /// </summary>
    IEnumerator Populate()
    {
		loadingWidget.SetActive(true);

        newspaper = GameServerState.Instance.getLastViewedPaper();

        if (newspaper != null)
        {
            // Keeps listings owned by other users whose item exists in static data and whose item
            // level is at most the player's level.
            List<PaperListing> listings = newspaper.ads.FindAll(n => { return n.owner.user != GameServerState.Instance.getActivePlayer().getUserId()
				&& GameServerState.Instance.getStaticData().getItemByID(n.listing.itemId) != null
				&& GameServerState.Instance.getStaticData().getItemByID(n.listing.itemId).getLevel() <= GameServerState.Instance.getPlayerLevel();
			});

			List<NativeAd> nativeAds = null;
			nativeAds = getNativeAds ();

            if (listings.Count > 0)
            {
                List<PaperListing> pageListings = new List<PaperListing>();
                // 9 - 3 = 6 listings on a page that carries an ad.
                int maxItemsWithAd = ITEMS_PER_PAGE - AD_SIZE_IN_ITEMS;
                NativeAd nativeAdToInclude = null;

                for (int i = 0; i < listings.Count; i++)
                {
                    pageListings.Add(listings[i]);

                    // Picks the ad for the page being filled, the one at index pages.Count, when
                    // that many ads exist.
                    if (nativeAds != null && nativeAds.Count > 0 && nativeAds.Count > pages.Count && nativeAdToInclude == null)
                    {
                        nativeAdToInclude = nativeAds[pages.Count];
                    }

                    // A page is closed at the last listing, at 9 listings, or at 6 when an ad is
                    // pending. With 20 listings and 2 ads: page one gets listings 1 to 6 and ad 0,
                    // page two 7 to 12 and ad 1, page three 13 to 20 with no ad, closed by the
                    // last listing.
                    if (i == listings.Count - 1
                        || (pageListings.Count > 0 && pageListings.Count % ITEMS_PER_PAGE == 0)
                        || (nativeAdToInclude != null && pageListings.Count > 0 && pageListings.Count % maxItemsWithAd == 0))
                    {
                        // Parented to the grid before Reposition so the new page takes its slot.
                        GameObject go = RetrieveNewspaperPage();
                        go.transform.parent = pageGrid.transform;
                        pageGrid.Reposition();

                        NewspaperPage page = go.GetComponent<NewspaperPage>();
                        page.Init(this, pageListings, nativeAdToInclude);
                        pages.Add(page);

                        if (nativeAds != null)
                        {
                            // The next page gets the ad at the new pages.Count, or none once the
                            // ads run out.
                            nativeAdToInclude = nativeAds.Count > pages.Count ? nativeAds[pages.Count] : null;
                        }

                        pageListings.Clear();
                    }

                    // Yielding after each listing spreads page building across frames.
                    yield return null;
                }
            }
            else
            {
                this.newspaperUnavailableMessage.gameObject.SetActive(true);
            }
        }
        else
        {
            this.newspaperUnavailableMessage.gameObject.SetActive(true);
        }

        this.pageClippingPanel.Refresh();

		loadingWidget.SetActive(false);

        // Every page under the grid is set fully opaque once building ends.
        for (int i = 0; i < this.pageGrid.transform.childCount; i++)
        {
            this.pageGrid.transform.GetChild(i).GetComponent<UIWidget>().alpha = 1.0f;
        }
    }

    List<PaperListing> ShufflePaper(List<PaperListing> listings)
    {
        List<PaperListing> newList = new List<PaperListing>();

        UnityEngine.Random.InitState(GameServerState.Instance.getPlayerUserID().GetHashCode());

        while (listings.Count > 0)
        {
            int newElement = UnityEngine.Random.Range(0, listings.Count - 1);
            PaperListing temp = listings[newElement];
            listings.Remove(temp);
            newList.Add(temp);
        }

        return newList;
    }

    List<PaperListing> TrimPaper(List<PaperListing> listings)
    {
        if (listings.Count <= ITEMS_PER_PAGE * 2)
        {
            return listings;
        }

        int itemsToRemove = listings.Count % ITEMS_PER_PAGE;

        UnityEngine.Random.InitState(GameServerState.Instance.getPlayerUserID().GetHashCode());

        while (itemsToRemove > 0)
        {
            listings.Remove(listings[UnityEngine.Random.Range(0, listings.Count - 1)]);
            itemsToRemove--;
        }

        return listings;
    }

    /// <summary>
    /// Reuses a queued page if there is one, else instantiates the prefab under the page root;
    /// Populate then reparents it to the grid.
    /// </summary>
    GameObject RetrieveNewspaperPage()
    {
        GameObject go = null;

        if (newspaperPagePool.Count > 0)
        {
            go = newspaperPagePool.Dequeue() as GameObject;
        }
        else
        {
            go = NGUITools.AddChild(newspaperPageRoot, newspaperPagePrefab);
        }

        return go;
    }

    void DismissNewspaperPage(NewspaperPage page)
    {
        page.transform.parent = newspaperPageRoot.transform;
        newspaperPagePool.Enqueue(page.gameObject);
    }

    /// <summary>
    /// Same reuse scheme as pages, for entries under the entry root.
    /// </summary>
    public GameObject RetrieveNewspaperEntry()
    {
        GameObject go = null;

        if (newspaperEntryPool.Count > 0)
        {
            go = newspaperEntryPool.Dequeue() as GameObject;
        }
        else
        {
            go = NGUITools.AddChild(newspaperEntryRoot, newspaperEntryPrefab);
        }

        return go;
    }

    /// <summary>
    /// Native ad entries are always instantiated fresh; they have no queue.
    /// </summary>
    public GameObject RetrieveNewspaperNativeAd()
    {
        return NGUITools.AddChild(newspaperEntryRoot, newspaperNativeAdPrefab);
    }

    /// <summary>
    /// Returns an entry to the entry root and the queue and detaches this menu's selection handler,
    /// so the handler is not left attached while the entry waits for reuse.
    /// </summary>
    public void DismissNewspaperEntry(NewspaperEntry entry)
    {
        entry.transform.parent = this.newspaperEntryRoot.transform;
        newspaperEntryPool.Enqueue(entry.gameObject);
        entry.ElementSelected -= NewspaperEntry_ElementSelected;
    }

    /// <summary>
    /// Restores the context bar and removes the handlers added in Init and ShowConfirmation before
    /// TransitionComplete.
    /// </summary>
    public override void Pop()
    {
        base.Pop();

        UIManager.Instance.hud.contextbar_.Enable();

        pageClippingPanel.GetComponent<UIScrollView>().onDragStarted -= UIScrollView_DragStarted;

        if (newspaperConfirmation != null)
        {
            newspaperConfirmation.VisitUserMarket -= VisitMarket;
        }

        TransitionComplete();
    }

    public void NewspaperEntry_ElementSelected(NewspaperEntry entry)
    {
		ShowConfirmation(entry);
    }

    public void CloseButtonPressed()
    {
        // When the target is the entity selected on its grid, a press only deselects it; otherwise
        // the menu closes.
        if (target != null && target.Grid.SelectedEntity == target)
        {
            target.Grid.DeselectEntity();
        }
        else
        {
            UIManager.Instance.PopMenu();
        }
    }

    public override void AndroidBackPressed()
    {
        CloseButtonPressed();
    }

    /// <summary>
    /// Hides the confirmation popup as soon as a page drag starts.
    /// </summary>
    void UIScrollView_DragStarted()
    {
        if (newspaperConfirmation != null)
        {
            newspaperConfirmation.Hide();
        }
    }

    /// <summary>
    /// Replaces this menu with the owner's user market, flagged to return to the paper, and hands
    /// on the same target.
    /// </summary>
    void NewspaperItemPopup_VisitMarket(NewspaperItemPopup.VisitMarketArgs args)
    {
        UIManager.Instance.PopMenu();

		target.ActiveMenu = UIManager.Instance.PushMenu("menu_market_user", null);
		target.ActiveMenu.GetComponent<MarketMenuUser>().Init(returnToPaper: true);
		target.ActiveMenu.GetComponent<MarketMenuUser>().FetchMarket(args.owner.user);
        target.ActiveMenu.GetComponent<MarketMenuUser>().target = target;
    }

    /// <summary>
    /// Same as the item popup route, but the market also focuses on the chosen listing.
    /// </summary>
    void VisitMarket(PaperListing paperListing)
    {
        UIManager.Instance.PopMenu();

        target.ActiveMenu = UIManager.Instance.PushMenu("menu_market_user", null);
		target.ActiveMenu.GetComponent<MarketMenuUser>().Init(returnToPaper: true);
		target.ActiveMenu.GetComponent<MarketMenuUser>().FetchMarket(paperListing.owner.user);
		target.ActiveMenu.GetComponent<MarketMenuUser>().target = target;
		target.ActiveMenu.GetComponent<MarketMenuUser>().FocusOn(paperListing.listing);
    }

    void ShowConfirmation(NewspaperEntry entry)
    {
        // The popup is created once and its VisitUserMarket handler attached once; later calls
        // only reactivate it.
        if (newspaperConfirmation == null)
        {
            newspaperConfirmation = NGUITools.AddChild(newspaperConfirmationRoot, newspaperConfirmationPrefab).GetComponent<NewspaperConfirmationPopup>();
            newspaperConfirmation.VisitUserMarket += VisitMarket;
        }
        else
        {
            newspaperConfirmation.gameObject.SetActive(true);
        }

        newspaperConfirmation.Show(entry);
    }

    void HideConfirmation()
    {
        newspaperConfirmation.Hide();
    }

    /// <summary>
    /// Detaches from server and ad events in case the menu is destroyed before a callback removed
    /// them; removing a handler that is not attached has no effect.
    /// </summary>
    protected virtual void OnDestroy()
    {
        GameServerState.Instance.marketupdated -= NewspaperUpdated;
		ads.UnityAdManager.onAdDidLoad -= onAdDidLoad;
		ads.UnityAdManager.onAdDidFailLoad -= onAdDidFailLoad;
    }
}
