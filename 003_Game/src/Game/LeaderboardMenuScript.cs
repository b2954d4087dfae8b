using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Leaderboard menu, a separate version of the globals menu
    /// </summary>
    public class LeaderboardMenuScript : MenuScript
    {
        /// <summary>
        /// How long to way between releases of leaderboard entries (we don't want them to all release at once)
        /// </summary>
        protected const float ENTRY_RELEASE_DELAY = 0.100f;

        /// <summary>
        /// How long to stay open before triggering length update, specified in seconds
        /// </summary>
        private const int REFRESH_TIME = 3600; // hour

        /// <summary>
        /// Set at the start of Populate and cleared in GridRepositionComplete, or in Populate when
        /// the leaderboards can't be requested, so the view buttons and RefreshList ignore clicks
        /// for the whole populate and fly-in cycle.
        /// </summary>
        private bool isPopulating = false;

        /// <summary>
        /// The top shippers UI grid
        /// </summary>
        public UIGrid topShipperGrid;

        /// <summary>
        /// The most helpful UI grid
        /// </summary>
        public UIGrid mostHelpfulGrid;

        /// <summary>
        /// Tween for menu
        /// </summary>
        [Space(10)]
        public TweenAlpha alphaTween;

        /// <summary>
        /// The left spinner for load progress.
        /// </summary>
        public GameObject leftSpinner;

        /// <summary>
        /// The right spinner for load progress.
        /// </summary>
        public GameObject rightSpinner;

        /// <summary>
        /// The player entry for shipper rank
        /// </summary>
        private LeaderboardEntry shipperPlayerRank;

        /// <summary>
        /// The player entry for helpful rank
        /// </summary>
        private LeaderboardEntry assistPlayerRank;

        /// <summary>
        /// Player anchor for shipping
        /// </summary>
        [Space(10)]
        public GameObject shipperPlayerParent;

        /// <summary>
        /// Player anchor for assist
        /// </summary>
        public GameObject assistPlayerParent;

        /// <summary>
        /// Prefab for entires in lists
        /// </summary>
        public GameObject leaderboardEntryPrefab;

        /// <summary>
        /// Prefab for selected player that we are viewing
        /// </summary>
        public GameObject leaderboardSelectionPrefab;

        /// <summary>
        /// Button to see monthly leaderboard
        /// </summary>
        public UIButton monthlyButton;

        /// <summary>
        /// Button to see all-time leaderboard
        /// </summary>
        public UIButton allTimeButton;

        /// <summary>
        /// The selection panel.
        /// NGUI panels for clipping scrolling lists
        /// </summary>
        public GameObject selectionPanel;

        #region Monthly Stuff

        /// <summary>
        /// Defines how the list is being viewed, since we can do two types
        /// </summary>
        private enum ListType
        {
            LIST_TYPE_INVALID = 0,  /// Value not set or set incorrectly
            LIST_TYPE_MONTHLY = 1,  /// Viewing monthly list (monthly requests)
            LIST_TYPE_ALL_TIME = 2  /// Viewing all-time list (all-time requests)
        }

        /// <summary>
        /// List type, defaults to monthly here
        /// </summary>
        private ListType listType = ListType.LIST_TYPE_MONTHLY;

        #endregion

        #region Select Type Stuff

        /// <summary>
        /// Type of leaderboard we are dealing with
        /// </summary>
        private enum LeaderboardType
        {
            LEADERBOARD_TYPE_INVALID = 0,   /// Value not set or set incorrectly
            LEADERBOARD_TYPE_SHIPPING = 1,  /// Top shippers/shipping leader board
            LEADERBOARD_TYPE_ASSIST = 2     /// And assists leaderboard
        }

        #endregion

        #region Setup

        /// <summary>
        /// Init the globals menu with the targetEntity of this menu
        /// </summary>
        /// <param name="targetEntity">Target entity.</param>
        public void Init(UIGameEntity targetEntity)
        {
			// Scaling comes before anything else so the grids are laid out at the final screen
			// size.
			ScaleToScreen();
            UIManager.Instance.hud.contextbar_.Disable();

            this.target = targetEntity;

            // Refreshing the list populates it with the data objects from the server
            RefreshList();
        }

        /// <summary>
        /// Initialise the player entries in the lists.
        /// These entries are the player's data.
        /// </summary>
        private void InitPlayerRanks()
        {
			EntityStatic entity1 = null;
			EntityStatic entity2 = null;

			int shippingScore = 0;
			int assistScore = 0;

			// Only ALL_TIME picks the all-time tickets and boards; any other value, including
			// INVALID, falls through to the monthly ones.
			if (listType == ListType.LIST_TYPE_ALL_TIME) // LIST_TYPE_ALL_TIME
            {
				entity1 = GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipShippingTicket();
				entity2 = GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipAssistTicket();

				if (GameServerState.Instance.getLastViewedShippingLeaderboard() != null)
				{
					shippingScore = GameServerState.Instance.getLastViewedShippingLeaderboard().playerScore;
				}

				if (GameServerState.Instance.getLastViewedAssistLeaderboard() != null)
				{
					assistScore = GameServerState.Instance.getLastViewedAssistLeaderboard().playerScore;
				}
            }
            else // LIST_TYPE_MONTHLY
            {
				entity1 = GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipShippingTicketMonthly();
				entity2 = GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipAssistTicketMonthly();

				if (GameServerState.Instance.getLastViewedMonthlyShippingLeaderboard() != null)
				{
					shippingScore = GameServerState.Instance.getLastViewedMonthlyShippingLeaderboard().playerScore;
				}

				if (GameServerState.Instance.getLastViewedMonthlyAssistLeaderboard() != null)
				{
					assistScore = GameServerState.Instance.getLastViewedMonthlyAssistLeaderboard().playerScore;
				}
            }

			// Runs after Populate has created both player rows, because FillPlayerEntry calls Init
			// on them and would fail on null.
			FillPlayerEntry(this.shipperPlayerRank, entity1, shippingScore);
			FillPlayerEntry(this.assistPlayerRank, entity2, assistScore);
        }

		/// <summary>
		/// A positive server score wins. Otherwise the count of the ticket item in the inventory is
		/// shown, and "0" when there is no ticket or it isn't held. For example, a score of 0 with
		/// 12 tickets held shows "12", and a score of 1500 shows "1,500".
		/// </summary>
		private void FillPlayerEntry(LeaderboardEntry leaderboardEntry, EntityStatic airshipTicket, int score)
		{
			leaderboardEntry.Init(this);
			leaderboardEntry.setUserBackingColor();
			if (airshipTicket != null)
			{
				InventoryEntity inventoryEntity = null;
				inventoryEntity = GameServerState.Instance.getPlayerInventory().hasItem(airshipTicket.getDatabaseID());

				if (inventoryEntity != null)
				{
					leaderboardEntry.leaderboardPoints.text = score > 0 ? score.ToString("N0") : inventoryEntity.getCount().ToString("N0");
				}
				else
				{
					leaderboardEntry.leaderboardPoints.text = score > 0 ? score.ToString("N0") : "0";
				}
			}
			else
			{
				leaderboardEntry.leaderboardPoints.text = score > 0 ? score.ToString("N0") : "0";
			}
		}

        /// <summary>
        /// Clear the grids out, destroy any existing objects in the scroll views
        /// </summary>
        private void Clear()
        {
			// Only the button for the list not being shown stays enabled, so the current view
			// can't be requested again.
			this.monthlyButton.isEnabled = this.listType == ListType.LIST_TYPE_ALL_TIME;
			this.allTimeButton.isEnabled = this.listType == ListType.LIST_TYPE_MONTHLY;

            // Ditch the old objects
            while (this.topShipperGrid.gameObject.transform.childCount > 0)
            {
                NGUITools.Destroy(this.topShipperGrid.gameObject.transform.GetChild(0).gameObject);
            }

            while (this.mostHelpfulGrid.gameObject.transform.childCount > 0)
            {
                NGUITools.Destroy(this.mostHelpfulGrid.gameObject.transform.GetChild(0).gameObject);
            }
        }

        /// <summary>
        /// Add a custom entry to a grid from data
        /// </summary>
        /// <param name="parentGrid">Parent grid we'll live in</param>
        /// <param name="info">Player information used to fill in display</param>
        /// <param name="score">Score for this player to fill in display</param>
        /// <param name="rank">Rank of player</param>
        /// <returns>Game object added to grid as child</returns>
        private GameObject InsertPlayer(UIGrid parentGrid, PlayerInfo info, long score, int rank)
        {
            // The new row takes its parent's layer so the grid's UI camera renders it and sends it
            // input.
            GameObject newEntry = NGUITools.AddChild(parentGrid.gameObject, this.leaderboardEntryPrefab);
            newEntry.layer = newEntry.transform.parent.gameObject.layer;

            LeaderboardEntry newEntryNGUIObject = newEntry.GetComponent<LeaderboardEntry>();
            newEntryNGUIObject.Init(info, rank, score, this);
            newEntryNGUIObject.OnVisitIsland += new LeaderboardEntry.VisitIslandDelegate(leaderboardEntry_OnVisitIsland);

            // The local player's row is tinted when the server's user id matches exactly (ordinal
            // comparison).
            if (string.Equals(info.getUserId(), GameServerState.Instance.getPlayerUserID()))
            {
                newEntry.GetComponent<LeaderboardEntry>().setUserBackingColor();
            }

            return newEntry;
        }

        /// <summary>
        /// Populate the scroll view with the leaderboard data from the server state
        /// </summary>
        /// <returns>The coroutine</returns>
        private IEnumerator Populate()
        {
            // Clear out current items in grids
            Clear();

            // Set only after Clear, because Clear reads listType to toggle the buttons.
            this.isPopulating = true;
            leftSpinner.SetActive(true);
            rightSpinner.SetActive(true);

            UIScrollView shipperScrollView = this.topShipperGrid.GetComponentInParent<UIScrollView>();
            UIScrollView helpfulScrollView = this.mostHelpfulGrid.GetComponentInParent<UIScrollView>();

            if (shipperScrollView != null)
            {
                shipperScrollView.ResetPosition();
            }

            if (helpfulScrollView != null)
            {
                helpfulScrollView.ResetPosition();
            }

            // Step one, get players
            yield return StartCoroutine(RetreiveLeaderboards());

            if (GameServerState.Instance.getLastViewedShippingLeaderboard() == null)
            {
                leftSpinner.SetActive(false);
                rightSpinner.SetActive(false);
                this.isPopulating = false;
                yield break;
            }

            // Hide panels
            this.topShipperGrid.transform.parent.GetComponent<UIPanel>().alpha = 0.0f;
            // The panels stay invisible while rows are added one per frame, so half-built lists
            // are never shown.
            this.mostHelpfulGrid.transform.parent.GetComponent<UIPanel>().alpha = 0.0f;

            // Shipping leaderboard (top shippers)
            List<PlayerInfo> playerItems = this.NotSortLeaderboard(LeaderboardType.LEADERBOARD_TYPE_SHIPPING);
            // The rank is the 1-based position in server order, so the first player gets 1. The
            // server's order is taken as the ranking.
            int rank = 0;
            foreach (var info in playerItems)
            {
				long score = 0;

				if (this.listType == ListType.LIST_TYPE_ALL_TIME)
				{
					score = info.getAirshipShippingTickets();
				}
				else
				{
					score = info.getMonthlyShippingTickets();
				}

                rank++;
                GameObject playerEntry = this.InsertPlayer(this.topShipperGrid, info, score, rank);
                // Yields once per row so a long list is spread across frames instead of stalling
                // one frame.
                yield return null;
            }

            // Init player rank item
            if (this.shipperPlayerRank == null)
            {
                GameObject newEntry = NGUITools.AddChild(this.shipperPlayerParent, this.leaderboardEntryPrefab);
                newEntry.layer = newEntry.transform.parent.gameObject.layer;

                this.shipperPlayerRank = newEntry.GetComponent<LeaderboardEntry>();
            }

            this.shipperPlayerRank.Init(this);
            // Unlike the scores in InitPlayerRanks, the rank is read without a null check, so the
            // board for the current list type must be present here.
            this.shipperPlayerRank.setUserRank(this.listType == ListType.LIST_TYPE_ALL_TIME ? GameServerState.Instance.getLastViewedShippingLeaderboard().playerRank : GameServerState.Instance.getLastViewedMonthlyShippingLeaderboard().playerRank);

            leftSpinner.SetActive(false);

            // Assists leaderboard (most helpful)
            playerItems = this.NotSortLeaderboard(LeaderboardType.LEADERBOARD_TYPE_ASSIST);
            rank = 0;
            foreach (var info in playerItems)
            {
				long score = 0;

				if (this.listType == ListType.LIST_TYPE_ALL_TIME)
				{
					score = info.getAirshipAssistTickets();
				}
				else
				{
					score = info.getMonthlyAssistTickets();
				}

                rank++;
                GameObject playerEntry = this.InsertPlayer(this.mostHelpfulGrid, info, score, rank);
                yield return null;
            }

            // Init player rank item
            if (this.assistPlayerRank == null)
            {
                GameObject newEntry = NGUITools.AddChild(this.assistPlayerParent, this.leaderboardEntryPrefab);
                newEntry.layer = newEntry.transform.parent.gameObject.layer;

                this.assistPlayerRank = newEntry.GetComponent<LeaderboardEntry>();
            }

            this.assistPlayerRank.Init(this);
            this.assistPlayerRank.setUserRank(this.listType == ListType.LIST_TYPE_ALL_TIME ? GameServerState.Instance.getLastViewedAssistLeaderboard().playerRank : GameServerState.Instance.getLastViewedMonthlyAssistLeaderboard().playerRank);

            rightSpinner.SetActive(false);

            // Init player entries
            this.InitPlayerRanks();

            // These handlers remove themselves after the first reposition, so each populate adds
            // them once and the fly-in runs once.
            this.topShipperGrid.onReposition += ShippingGridRepositionComplete;
            this.mostHelpfulGrid.onReposition += AssistGridRepositionComplete;

            // Reposition the grids
            this.topShipperGrid.Reposition();
            this.mostHelpfulGrid.Reposition();

            // Wait for end of frame to let positions update, then show panels
            yield return new WaitForEndOfFrame();

            // Shown only after a frame so the grids have placed the rows at their final positions.
            this.topShipperGrid.transform.parent.GetComponent<UIPanel>().alpha = 1.0f;
            this.mostHelpfulGrid.transform.parent.GetComponent<UIPanel>().alpha = 1.0f;
        }

        #endregion

        /// <summary>
        /// Catch when an entry wants visit the island
        /// </summary>
        /// <param name="entry">Entry that wants to visit</param>
        private void leaderboardEntry_OnVisitIsland(LeaderboardEntry entry)
        {
			// The visit runs the same find-offer, apply, validate and execute steps as any other
			// server command. If validation fails nothing happens and the menu stays open.
			Game.Shared.Command.GameVisitFriend visitFriend = GameServerState.Instance.visitFriend(entry.UserId, GameServerState.coreIsland().getDatabaseID());
			Game.Shared.Offer bestOffer = GameServerState.Instance.findBestOffer(visitFriend, false);
			GameServerState.Instance.applyOffer(visitFriend, bestOffer);

			if (GameServerState.Instance.isValidCommand(visitFriend, true))
			{
				// Save the screen position so when the player returns to the island, 
				// they are where they left off.
				CameraScroller.SaveCameraSettings();

				// The menu closes before the loading menu is pushed and before the command runs.
				CloseButton();
				GameObject loadingIsland = UIManager.Instance.PushMenu("menu_loading_island");
				LoadingIslandMenu menuScript = loadingIsland.GetComponent<LoadingIslandMenu>();
				menuScript.Init(entry.nameLabel.text);

				GameServerState.Instance.commandExecute(visitFriend);

				UIManager.Instance.hud.contextbar_.Disable();
			}
        }

        /// <summary>
        /// Ensure objects are not orphaned
        /// </summary>
        private void OnDestroy()
        {
            // Unhooks the visit handler from every remaining row so a row can't call back into
            // this destroyed menu.
            for (int i = 0; i < this.topShipperGrid.transform.childCount; i++)
            {
                this.topShipperGrid.GetChild(i).GetComponent<LeaderboardEntry>().OnVisitIsland -= leaderboardEntry_OnVisitIsland;
            }

            for (int i = 0; i < this.mostHelpfulGrid.transform.childCount; i++)
            {
                this.mostHelpfulGrid.GetChild(i).GetComponent<LeaderboardEntry>().OnVisitIsland -= leaderboardEntry_OnVisitIsland;
            }
        }

        /// <summary>
        /// Callback when shipping list reposition is complete.
        /// </summary>
        private void ShippingGridRepositionComplete()
        {
            this.GridRepositionComplete(this.topShipperGrid);
            this.topShipperGrid.onReposition -= ShippingGridRepositionComplete;
        }

        /// <summary>
        /// Callback when assist list reposition is complete.
        /// </summary>
        private void AssistGridRepositionComplete()
        {
            this.GridRepositionComplete(this.mostHelpfulGrid);
            this.mostHelpfulGrid.onReposition -= AssistGridRepositionComplete;
        }

        /// <summary>
        /// Callback when list reposition is complete.
        /// </summary>
        private void GridRepositionComplete(UIGrid grid)
        {
            // Wire up to rank event so we fly them in from the side
            List<Transform> childList = grid.GetChildList();

            int i = 0;

            LeaderboardEntry entry = null;

            foreach (Transform child in childList)
            {
                entry = child.gameObject.GetComponent<LeaderboardEntry>();

                if (entry != null)
                {
                    TweenPosition tween = entry.root.GetComponent<TweenPosition>();
                    // Rows start one after another, 0.1 s apart. The fifth row (i = 4) starts
                    // after 0.4 s.
                    tween.delay =  i * ENTRY_RELEASE_DELAY;
                    // Rows rise from one screen height below. The end point is captured before the
                    // reset so each row lands where the grid placed it.
                    tween.from = new Vector3(0.0f, -Screen.height, 0.0f);
                    tween.SetEndToCurrentValue();
                    tween.ResetToBeginning();
                    entry.root.SetActive(true);
                    tween.PlayForward();

                    i++;
                }
            }

            // Scroll list to the top
            UIScrollView shipperScrollView = this.topShipperGrid.GetComponentInParent<UIScrollView>();
            UIScrollView helpfulScrollView = this.mostHelpfulGrid.GetComponentInParent<UIScrollView>();

            if (shipperScrollView != null)
            {
                shipperScrollView.ResetPosition();
            }

            if (helpfulScrollView != null)
            {
                helpfulScrollView.ResetPosition();
            }

            // The menu becomes interactive again here. Both grids run this, so whichever finishes
            // first clears the flag.
            this.isPopulating = false;
        }

		private IEnumerator RetreiveLeaderboards()
		{
			// Fetches only when there is no data, the last refresh time is invalid, or more than
			// REFRESH_TIME seconds have passed. Otherwise the cached boards are reused.
			if (this.ShouldRetrieveLeaderboards())
			{
				// All four boards are cleared first so the wait below can tell when fresh data has
				// arrived.
				GameServerState.Instance.internalSetLastViewedLeaderboards(null, null, null, null);
				Game.Shared.Command.ServerCommand viewLeaderboards = GameServerState.Instance.viewLeaderboards();
				Game.Shared.Offer viewOffer = GameServerState.Instance.findBestOffer(viewLeaderboards, false);
				GameServerState.Instance.applyOffer(viewLeaderboards, viewOffer);

				Game.Shared.Command.ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(viewLeaderboards);
				if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.OK)
				{
					GameServerState.Instance.commandExecute(viewLeaderboards);
				}
				else
				{
					yield break;
				}

				// Only the shipping board is checked; it is taken as the sign that all boards have
				// arrived. If validation fails, no wait is made.
				while (GameServerState.Instance.getLastViewedShippingLeaderboard() == null)
				{
					yield return null;
				}
			}
		}

        /// <summary>
        /// Determines whether should retrieve leaderboards. Compares elapsed time
        /// from last refresh to REFRESH_TIME and determines based on current data
        /// and this time elapsed if we should send the command to get current data.
        /// </summary>
        /// <returns><c>true</c> if should retrieve leaderboards; otherwise, <c>false</c>.</returns>
        private bool ShouldRetrieveLeaderboards()
        {
            return (GameServerState.Instance.getLastViewedShippingLeaderboard() == default(LeaderboardData) ||
				GameServerState.Instance.getLastLeaderboardRefresh() == Game.Shared.ServerTime.InvalidTime() ||
				GameServerState.Instance.getLastLeaderboardRefresh().elapsedSeconds(GameServerState.Instance.getTime()) > LeaderboardMenuScript.REFRESH_TIME);
        }
			
		private List<PlayerInfo> getPlayerItems(LeaderboardData leaderboard)
		{
			List<PlayerInfo> playerItems = new List<PlayerInfo>();
			// Keeps the server's entry order. A null board would throw here.
			for (int i = 0; i < leaderboard.entries.Count; i++)
			{
				playerItems.Add(leaderboard.entries[i].player);
			}
			return playerItems;
		}

        /// <summary>
        /// Gets the players of the leaderboard in server order, unsorted.
        /// </summary>
        /// <returns>The players of the leaderboard.</returns>
        private List<PlayerInfo> NotSortLeaderboard(LeaderboardType leaderboardType)
        {
            List<PlayerInfo> playerItems = new List<PlayerInfo>();

            if (this.listType == ListType.LIST_TYPE_ALL_TIME)
            {
				return this.getPlayerItems(leaderboardType == LeaderboardType.LEADERBOARD_TYPE_SHIPPING
					? GameServerState.Instance.getLastViewedShippingLeaderboard()
					: GameServerState.Instance.getLastViewedAssistLeaderboard());
            }
            else if (this.listType == ListType.LIST_TYPE_MONTHLY)
            {
				return this.getPlayerItems(leaderboardType == LeaderboardType.LEADERBOARD_TYPE_SHIPPING
					? GameServerState.Instance.getLastViewedMonthlyShippingLeaderboard()
					: GameServerState.Instance.getLastViewedMonthlyAssistLeaderboard());
            }

            // Returned only for LIST_TYPE_INVALID, which the caller would fail on in its foreach.
            return null;
        }

        /// <summary>
        /// Catch the close button
        /// </summary>
        public void CloseButton()
        {
            // If this is the globals menu and the script thinks its targeting something,
            // but actually nothing is selected in the grid, we need to close the menu.
            if (this.target != null && this.target.Grid.SelectedEntity == this.target)
            {
                this.target.Grid.DeselectEntity();
            }
            else
            {
                this.CloseMenu();
            }
        }

        /// <summary>
        /// Fire when we are asked to pop
        /// </summary>
        public override void Pop()
        {
            base.Pop();
            UIManager.Instance.hud.contextbar_.ShowDefault();
            UIManager.Instance.hud.contextbar_.Enable();

            // Adds the transition callback before playing the fade in reverse, so it fires when
            // the fade-out finishes.
            EventDelegate.Add(this.alphaTween.onFinished, TransitionComplete);
            this.alphaTween.PlayReverse();
        }

        #region Button

        /// <summary>
        /// Catch the monthly button
        /// </summary>
        public void ViewMonthly()
        {
            // Ignored while populating, so a second Populate can't clear the grids while a first
            // is still filling them.
            if (!this.isPopulating)
            {
                this.listType = ListType.LIST_TYPE_MONTHLY;
                this.RefreshList();
            }
        }

        /// <summary>
        /// Catch the all time button
        /// </summary>
        public void ViewAllTime()
        {
            if (!this.isPopulating)
            {
                this.listType = ListType.LIST_TYPE_ALL_TIME;
                this.RefreshList();
            }
        }

        #endregion

        #region Private Methods / Callbacks

        public void RefreshList()
        {
            if (!this.isPopulating)
            {
                StartCoroutine(this.Populate());
            }
        }

        /// <summary>
        /// Catch when an entry is opened to see their island
        /// Instantiate the detail panel
        /// </summary>
        /// <param name="entry">Entry we want to see detail for</param>
        public void OpenEntry(LeaderboardEntry entry)
        {
            GameObject detailPanel = NGUITools.AddChild(this.selectionPanel, this.leaderboardSelectionPrefab);
            LeaderboardEntrySelected panel = detailPanel.GetComponent<LeaderboardEntrySelected>();
            panel.Show(entry);
        }
        #endregion
    }
}
