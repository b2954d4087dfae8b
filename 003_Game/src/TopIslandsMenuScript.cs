/*
 * Shows a paged weekly leaderboard for the player's core island. Init requests the data through a
 * validated command and subscribes to the response event. The response handler unsubscribes
 * itself, stores the data, labels the week and calls Populate. Populate slices out one page and
 * rebuilds the grid in a coroutine. Entry widgets are pooled by moving them between the grid and
 * objectPoolRoot; their visit events are wired once on creation and unhooked in OnDestroy.
 */
using System;

using Game;
using Game.Shared;
using Game.Shared.Command;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class TopIslandsMenuScript : MenuScript {

    public GameObject topIslandEntryPrefab;
    public GameObject topIslandMoreButtonPrefab;

    public GameObject loadingSpinner;

    public UIGrid grid;
    public GameObject objectPoolRoot;

    public UILabel rankTitle;
    public UILabel weekLabel;

    public UIButton pageForward;
    public UIButton pageBackwards;

    int ENTRIES_PER_PAGE = 20;
    int TEMP_TOTAL_ENTRIES = 100;

    Coroutine activeCo;

    int baseRank = 0;
    int activeIslandId;

    List<TopIslandEntry> allIslandEntries;

    LeaderboardData leaderboardData;

    public override void Init() {
        base.Init();

        allIslandEntries = new List<TopIslandEntry>();

        RequestLeaderboards();
        SubscribeToCameraScrollerDelegates();

        // The context bar stays disabled while this menu is open and is enabled again in
        // OnDestroy.
        UIManager.Instance.hud.contextbar_.Disable();
    }

    /// <summary>
    /// Any running page build is stopped first. The response handler is attached only when the
    /// command validates, so an invalid request leaves the menu with neither data nor a listener.
    /// </summary>
    public void RequestLeaderboards() {
        if(activeCo != null) {
            StopCoroutine(activeCo);
        }

        activeIslandId = GameServerStateBase.coreIsland().getDatabaseID();

        GameIslandLeaderboardView islandLeaderboardCommand = GameServerState.Instance.viewIslandLeaderboard(GameServerStateBase.coreIsland().getDatabaseID());
        GameServerState.Instance.applyOffer(islandLeaderboardCommand, GameServerState.Instance.findBestOffer(islandLeaderboardCommand));
        ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(islandLeaderboardCommand);
        if(validationCode == ServerCommand.ValidationCode.VALID) {
            GameServerState.Instance.IslandLeaderboardResponseReceived += OnIslandLeaderboardResponseReceived; 
            GameServerState.Instance.commandExecute(islandLeaderboardCommand);
        }
    }
    
    /// <summary>
    /// With no data yet, this only issues a request. The response handler calls Populate again once
    /// data arrives.
    /// </summary>
    public void Populate() {
        if(leaderboardData == null) {
            RequestLeaderboards();
            return;
        }

        if(activeCo != null) {
            StopCoroutine(activeCo);
        }
        activeCo = StartCoroutine(PopulateCo(leaderboardData.entries.GetRange(baseRank, ActiveRange())));
    }

    public void NextPage() {
        // The clamp keeps baseRank at 0 or above, so PreviousPage on the first page stays at 0.
        baseRank = Mathf.Clamp(baseRank += ENTRIES_PER_PAGE, 0, int.MaxValue);
        Populate();
    }

    public void PreviousPage() {
        baseRank = Mathf.Clamp(baseRank -= ENTRIES_PER_PAGE, 0, int.MaxValue);
        Populate();
    }

    protected override void cameraScroller_TouchPassed() {
        UIManager.Instance.PopSpecificMenu(gameObject); 
    }

    /// <summary>
    /// Returns the size of the current page: a full ENTRIES_PER_PAGE unless the list ends sooner.
    /// With 45 entries and baseRank 40, 40 + 20 exceeds 45, so it returns 45 - 40 = 5.
    /// </summary>
    int ActiveRange() {
        int entriesToAdd = ENTRIES_PER_PAGE;
        if(leaderboardData.entries.Count < baseRank + ENTRIES_PER_PAGE) {
            entriesToAdd = leaderboardData.entries.Count - baseRank;
        }

        return entriesToAdd;
    }

    /// <summary>
    /// The back button shows on every page but the first. The forward button shows only while
    /// entries remain beyond this page. With 45 entries and baseRank 40, the title reads "RANK 41 -
    /// 45".
    /// </summary>
    void RefreshPagingWidget() {
        pageBackwards.gameObject.SetActive(baseRank != 0);
        pageForward.gameObject.SetActive(baseRank + ENTRIES_PER_PAGE < leaderboardData.entries.Count);

        rankTitle.text = "RANK " + (baseRank + 1).ToString() + " - " + (baseRank + ActiveRange()).ToString();
    }

    void SetLoading(bool isLoading) {
        loadingSpinner.SetActive(isLoading);
    }

    IEnumerator PopulateCo(List<LeaderboardDataBase.Entry> entries) {
        SetLoading(true);
        // Each ReturnEntry moves the first grid child into the pool, so the child count falls
        // until the grid is empty.
        while (grid.transform.childCount > 0) {
            ReturnEntry(grid.transform.GetChild(0).GetComponent<TopIslandEntry>());
        }

        string title = SOLVEDEXLocalization.Instance.getString("LABEL_TOP_ISLANDS_RANKS");
        title = Regex.Replace(title, "{LOW_RANK}", (baseRank + 1).ToString());
        title = Regex.Replace(title, "{HIGH_RANK}", (baseRank + ENTRIES_PER_PAGE).ToString());
        RefreshPagingWidget();

        yield return new WaitForSeconds(0.33f);

        DateTime startTime = DateTime.Now;
        for(int i = 0; i < entries.Count; i++) {
            TopIslandEntry entry = FetchEntry();

            grid.AddChild(entry.transform);
            entry.SetDetails(entries[i], baseRank + i + 1);

            // After 16 ms of work, the coroutine yields a frame and restarts the clock, which
            // spreads a large page over several frames.
            if((DateTime.Now - startTime).TotalMilliseconds >= 16) {
                yield return null;
                startTime = DateTime.Now;
            }
        }

        // The scroll view is reset only after the frame ends, once the grid holds every new entry.
        yield return new WaitForEndOfFrame();
        grid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
        SetLoading(false);
    }

    void VisitIslandForEntry(TopIslandEntry entry) {
        Debug.Log("Visiting selected island: " + entry.Entry.userId);
        GameVisitFriend command = GameServerState.Instance.visitFriend(entry.Entry.userId, entry.IslandId);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command));
        ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);

        // Only a VALID visit saves the camera settings, executes the command, pops every menu and
        // pushes the loading menu with the owner's display name.
        if (validationCode == ServerCommand.ValidationCode.VALID)
        {
            CameraScroller.SaveCameraSettings();
            GameServerState.Instance.commandExecute(command);
            UIManager.Instance.PopAll();
            GameObject menu = UIManager.Instance.PushMenu("menu_loading_island");
            LoadingIslandMenu loadingMenu = menu.GetComponent<LoadingIslandMenu>();
            loadingMenu.Init(entry.Entry.player.getDisplayName());
            UIManager.Instance.hud.contextbar_.Disable();
        }
    }

    void VisitMarketForEntry(TopIslandEntry entry) {
        Debug.Log("Visiting selected market.");
    }

    /// <summary>
    /// Reuses the first pool child that carries a TopIslandEntry; the caller then adds it to the
    /// grid. Otherwise the prefab is created under the grid, its visit events are wired, and it is
    /// recorded so OnDestroy can unhook them.
    /// </summary>
    TopIslandEntry FetchEntry() {
        TopIslandEntry entry = null;

        if (objectPoolRoot.transform.childCount > 0)
        {
            TopIslandEntry islandEntry = null;
            for (int i = 0; i < objectPoolRoot.transform.childCount; i++)
            {
                islandEntry = objectPoolRoot.transform.GetChild(i).GetComponent<TopIslandEntry>();
                if (islandEntry != null)
                {
                    entry = islandEntry;
                    break;
                }
            }
        }

        if(entry == null) {
            entry = grid.gameObject.AddChild(topIslandEntryPrefab).GetComponent<TopIslandEntry>();
            entry.OnVisitMarket += VisitMarketForEntry;
            entry.OnVisitIsland += VisitIslandForEntry;

            allIslandEntries.Add(entry);
        }

        return entry;
    }

    void ReturnEntry(TopIslandEntry entry) {
        entry.transform.parent = objectPoolRoot.transform;
    }

    void OnDestroy() {
        GameServerState.Instance.IslandLeaderboardResponseReceived -= OnIslandLeaderboardResponseReceived;
        UnsubscribeFromCameraScrollerDelegates();

        for (int i = 0; i < allIslandEntries.Count; i++)
        {
            allIslandEntries[i].OnVisitIsland -= VisitIslandForEntry;
            allIslandEntries[i].OnVisitMarket -= VisitMarketForEntry;
        }

        UIManager.Instance.hud.contextbar_.Enable();
    }

    /// <summary>
    /// The handler removes itself, so each request takes one response. The week label comes from
    /// the text after the last '_' in the name, read as milliseconds since the Unix epoch in UTC. A
    /// name with no '_' is parsed whole, and a non-numeric suffix makes long.Parse throw.
    /// </summary>
    void OnIslandLeaderboardResponseReceived(LeaderboardData leaderboard) {
        GameServerState.Instance.IslandLeaderboardResponseReceived -= OnIslandLeaderboardResponseReceived;
        leaderboardData = leaderboard;
        
        string timeString = leaderboard.name.Substring(leaderboard.name.LastIndexOf('_') + 1);
        long milliseconds = long.Parse(timeString);
        weekLabel.text = String.Format("{0} {1}",SOLVEDEXLocalization.Instance.getString("LABEL_WEEK_OF"), (new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(milliseconds)).ToShortDateString());

        Populate();
    }
}
