using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Market;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// What the social screens share: the commands they send, the menus and notifications they
    /// show.
    /// </summary>
    static class Social
    {
        public const int Plank = 20;
        public const int MarketStall = 304;
        public const int Mailbox = 310;
        public const int Dock = 313;

        public static PlayerState Player
        {
            get { return GameServerState.Instance.getActivePlayer(); }
        }

        public static long Count(int item)
        {
            return Player.getInventory().count(item);
        }

        /// <summary>
        /// Command types the game executes from now on.
        /// </summary>
        public static List<int> RecordCommands()
        {
            List<int> sent = new List<int>();
            GameServerState.Instance.CommandExecuted += delegate(ServerCommand command) { sent.Add(command.commandType()); };
            return sent;
        }

        public static T Top<T>() where T : Component
        {
            GameObject top = UIManager.Instance.TopMenu();
            return top == null ? null : top.GetComponent<T>();
        }

        public static string Notification()
        {
            NotificationScript note = Top<NotificationScript>();
            return note == null ? null : note.notificationText_.text;
        }

        public static T Child<T>(Component root) where T : Component
        {
            return root.GetComponentsInChildren<T>(true).FirstOrDefault();
        }

        /// <summary>
        /// A tap on the screen's button of this name (NGUI sends it OnClick).
        /// </summary>
        public static void Click(Component root, string button)
        {
            root.GetComponentsInChildren<UIButton>().Single(b => b.name == button).SendMessage("OnClick");
        }

        /// <summary>
        /// The player owns this many Planks (as after crafting them).
        /// </summary>
        public static void GivePlanks(int count)
        {
            Player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(Plank, count));
        }

        /// <summary>
        /// Boots and waits for the home island's objects; the loaded grid.
        /// </summary>
        public static Grid LoadedGrid()
        {
            GameStart.Boot();
            Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
            return Object.FindObjectOfType<Grid>();
        }

        /// <summary>
        /// Level 3 and an airship dock built on the home island, as after buying it in the
        /// store; the island shown again with it.
        /// </summary>
        public static Grid AirshipDock()
        {
            LoadedGrid();
            Player.addItem(PlayerStateBase.InventoryType.Default, GameServerStateBase.XPID(), 500);
            GameServerState.Instance.checkPlayerLevel();
            GameServerState.Instance.checkPlayerLevel();
            Assert.Equal(3, Player.getLevel());
            GameEntityBuy buy = GameServerState.Instance.entityBuy_v2(Dock, 1, 0, 16, 16, false);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(buy));
            WorldEntity dock = GameServerState.Instance.specialExecute_v2(buy);
            GameStateManager.Instance.LoadIsland(1);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<Grid>() != null && Object.FindObjectOfType<Grid>().GridEntitiesLoaded
                && Object.FindObjectOfType<Grid>().IslandEntityMap.ContainsKey(dock.getInstanceId()), 600), "the dock did not load");
            return Object.FindObjectOfType<Grid>();
        }

        /// <summary>
        /// Taps the home island's object of this catalogue entry.
        /// </summary>
        public static UIGameEntity Tap(Grid grid, int databaseId)
        {
            WorldEntity item = GameServerState.Instance.getIslandItems(1).First(e => e.getEntityDatabaseID() == databaseId);
            UIGameEntity entity = grid.IslandEntityMap[item.getInstanceId()];
            Production.Tap<MenuScript>(entity);
            return entity;
        }

        /// <summary>
        /// The market stall's sell button (MarketSelectionMenu.SellButtonPressed): the player's own
        /// market.
        /// </summary>
        public static MarketMenuUser OwnMarket()
        {
            Tap(LoadedGrid(), MarketStall);
            Click(Top<MarketSelectionMenu>(), "Sell");
            GameStart.Frames(2);
            return Top<MarketMenuUser>();
        }

        /// <summary>
        /// Lists count Planks in slot through the sell screen at the lowest price: taps the empty
        /// slot, drags the Plank from the item strip onto the sell spot, slides the count and
        /// price and presses finish; advertise ticks the newspaper toggle.
        /// </summary>
        public static void Sell(MarketMenuUser market, int slot, int count, float price = 0f, bool advertise = false)
        {
            market.GetComponentsInChildren<MarketEntryUser>(true).First(e => e.name == "market_entry_00" + slot).SendMessage("OnClick");
            GameStart.Frames(30);
            SellItemProcessManager sell = market.GetComponentsInChildren<SellItemProcessManager>(true).Single();
            DraggableUIElement plank = sell.itemSelector.GetComponentsInChildren<VaultEntryScript>(true)
                .First(e => e.EntityData != null && e.EntityData.getDatabaseID() == Plank).DraggableUIElement;
            Production.DragOnto(plank, sell.itemDisplay.itemDropWidget.gameObject);
            sell.itemQuantity.slider.value = (count - 1f) / (sell.itemQuantity.slider.numberOfSteps - 1f);
            sell.costQuantity.slider.value = price;
            if (advertise)
            {
                sell.advertiseInMarket.SendMessage("OnClick");
            }
            sell.finishProcessButton.SendMessage("OnClick");
            GameStart.Frames(2);
        }
    }

    /// <summary>
    /// The market stall's own market, selling, modifying, trashing, unlocking slots and the
    /// newspaper. Buying from others, collecting sales and delisting are answered by the game
    /// server only.
    /// </summary>
    [Collection("Engine")]
    public class SocialMarketTests
    {
        /// <summary>
        /// Tapping the market stall opens the market's menu; its sell button shows the player's
        /// own market (three open slots, three locked), and listing Planks in an empty slot
        /// takes them from the inventory into the market.
        /// </summary>
        [Fact]
        public void MarketStall_SellButtonListsPlanksInOwnMarket()
        {
            MarketMenuUser market = Social.OwnMarket();
            Assert.Equal(3, market.GetComponentsInChildren<MarketEntryUser>(true).Count(e => e.transform.parent.name == "Grid"));
            Assert.Equal(3, market.GetComponentsInChildren<MarketEntryLocked>(true).Count(e => e.transform.parent.name == "Grid"));
            Assert.False(market.loadingSpinner.activeSelf);
            Social.GivePlanks(3);

            Social.Sell(market, 0, 2);

            MarketListing listing = Social.Player.getMarket().listings[0];
            Assert.Equal(Social.Plank, listing.itemId);
            Assert.Equal(2, listing.count);
            Assert.Equal(GameMarketSell.minPrice(Social.Plank, 2), listing.price);
            Assert.Equal(1, Social.Count(Social.Plank));
            Assert.Same(market.gameObject, UIManager.Instance.TopMenu());
        }

        [Theory]
        [InlineData(0, 2, 0, ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)]       // price below the band
        [InlineData(0, 4, 1, ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)]       // more than owned
        [InlineData(3, 2, 1, ServerCommand.ValidationCode.INSUFFICIENT_CRAFTING_SLOTS)] // slot still locked
        [InlineData(1, 2, 1, ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)]        // slot already listed
        public void Sell_RefusesBadListings(int slot, int count, int priceFactor, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            Social.GivePlanks(3);
            GameServerState.Instance.commandExecute(GameServerState.Instance.marketSell(1, new InventoryEntity(Social.Plank, 1), new InventoryEntity(GameServerStateBase.CoinsID(), GameMarketSell.minPrice(Social.Plank, 1)), -1));
            int price = priceFactor == 0 ? GameMarketSell.minPrice(Social.Plank, count) - 1 : GameMarketSell.minPrice(Social.Plank, count);

            GameMarketSell command = GameServerState.Instance.marketSell(slot, new InventoryEntity(Social.Plank, count), new InventoryEntity(GameServerStateBase.CoinsID(), price), -1);

            Assert.Equal(expected, GameServerState.Instance.commandValidate(command));
        }

        [Fact]
        public void LockedSlot_UnlocksForDiamonds()
        {
            MarketMenuUser market = Social.OwnMarket();
            MarketEntryLocked next = market.GetComponentsInChildren<MarketEntryLocked>(true).First(e => e.buyButton.gameObject.activeSelf);

            next.buyButton.SendMessage("OnClick");
            Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
            GameStart.Frames(2);

            Assert.Equal(3, next.SlotIndex);
            Assert.Equal(4, Social.Player.getMarket().size);
            Assert.Equal(50 - 20, Social.Count(GameServerStateBase.DiamondsID()));
        }

        [Theory]
        [InlineData(false, ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)]
        [InlineData(true, ServerCommand.ValidationCode.INSUFFICIENT_CRAFTING_SLOTS)]
        public void UnlockSlot_NeedsDiamondsAndAFreeSlot(bool atMaxSlots, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            if (atMaxSlots)
            {
                Social.Player.getMarket().size = 6;
            }
            else
            {
                Social.Player.removeItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(GameServerStateBase.DiamondsID(), 35));
            }

            Assert.Equal(expected, GameServerState.Instance.commandValidate(GameServerState.Instance.marketUnlockSlot()));
        }

        /// <summary>
        /// Taps the listed slot of the own market: its modify screen.
        /// </summary>
        static ModifyListingManager Modify(MarketMenuUser market)
        {
            market.GetComponentsInChildren<MarketEntryUser>(true).First(e => e.name == "market_entry_000").SendMessage("OnClick");
            GameStart.Frames(30);
            return market.GetComponentsInChildren<ModifyListingManager>(true).Single();
        }

        /// <summary>
        /// Moves the modify screen's price slider to the price.
        /// </summary>
        static void SlidePrice(ModifyListingManager modify, int price)
        {
            BoundItemQuantitySlider slider = modify.quantitySlider;
            slider.slider.value = (price - slider.MinBound + 0.5f) / (slider.MaxBound - slider.MinBound);
        }

        [Fact]
        public void ModifyScreen_LowersPriceOnceThenWaitsForTimer_AndTrashEmptiesSlot()
        {
            MarketMenuUser market = Social.OwnMarket();
            Social.GivePlanks(2);
            int max = GameMarketSell.maxPrice(Social.Plank, 2);
            Social.Sell(market, 0, 2, 1f);
            Assert.Equal(max, Social.Player.getMarket().listings[0].price);

            ModifyListingManager modify = Modify(market);
            SlidePrice(modify, max - 1);
            Social.Click(modify, "Submit");
            GameStart.Frames(2);
            Assert.Equal(max - 1, Social.Player.getMarket().listings[0].price);

            modify = Modify(market);
            SlidePrice(modify, max - 2);
            Social.Click(modify, "Submit");
            Assert.Equal(max - 1, Social.Player.getMarket().listings[0].price);
            Assert.StartsWith(SOLVEDEXLocalization.Instance.getString("MODIFY_TIMER_DELAY").Split('{')[0], Social.Notification());

            modify.trashTab.SendMessage("OnClick");
            Assert.True(modify.trashContent.activeSelf);
            Social.Click(modify, "Trash");
            Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
            GameStart.Frames(2);
            Assert.False(Social.Player.getMarket().listings.ContainsKey(0));
            Assert.Equal(0, Social.Count(Social.Plank));
        }

        [Fact]
        public void Delist_IsOnlySentOffline()
        {
            MarketMenuUser market = Social.OwnMarket();
            Social.GivePlanks(2);
            Social.Sell(market, 0, 2);
            ModifyListingManager modify = Modify(market);
            List<int> sent = Social.RecordCommands();

            modify.delistTab.SendMessage("OnClick");
            Social.Click(modify, "Delist");

            // The listing and the Planks come back only with the server's delist answer.
            Assert.Contains(GameMarketDelist.commandCode, sent);
            Assert.True(Social.Player.getMarket().listings.ContainsKey(0));
            Assert.Equal(0, Social.Count(Social.Plank));
        }

        /// <summary>
        /// The market menu's buy button opens the newspaper; offline the paper holds only the
        /// player's own ads, so no page is shown. Its close button closes it.
        /// </summary>
        [Fact]
        public void Newspaper_OfflinePaperHoldsOnlyOwnAds()
        {
            Social.Tap(Social.LoadedGrid(), Social.MarketStall);

            Social.Click(Social.Top<MarketSelectionMenu>(), "Buy");
            GameStart.Frames(5);

            NewspaperMenuScript paper = Social.Top<NewspaperMenuScript>();
            Assert.Equal(25, GameServerState.Instance.getLastViewedPaper().ads.Count);
            Assert.True(Social.Player.latestPaper.isValid());
            Assert.True(paper.newspaperUnavailableMessage.gameObject.activeSelf);
            Assert.Equal(0, paper.pageGrid.transform.childCount);

            Social.Click(paper, "Close");
            GameStart.Frames(2);
            Assert.Null(UIManager.Instance.FindActiveMenuOfType<NewspaperMenuScript>());
        }
    }

    /// <summary>
    /// Mail is delivered, refreshed and deleted by the game server only; offline the
    /// mailbox closes at once (SocialOnlineTests lists, collects and deletes mail).
    /// </summary>
    [Collection("Engine")]
    public class SocialMailboxTests
    {
        static void SavedMail(int item, int amount)
        {
            string json = "{\"key\":\"m1\",\"sender_id\":\"admin\",\"sender_name\":\"Admin\",\"message\":\"Gift\",\"title\":\"Hello\","
                + "\"auto_collect\":false,\"collected\":false,\"start_time\":0,\"end_time\":0,\"viewed\":false,\"platform\":0,"
                + "\"entities\":[{\"id\":\"a1\",\"dbId\":" + item + ",\"amount\":" + amount + ",\"num_collected\":0,\"level\":1,\"island\":0,\"rewardId\":\"r1\"}]}";
            Social.Player.mailbox.addMail(new MailSystem.Mail(1, javax.json.JsonReader.createReader(json).readObject()));
        }

        /// <summary>
        /// Tapping the mailbox opens its menu, which asks the game server for the mail; offline
        /// it closes at once and gives the context bar back.
        /// </summary>
        [Fact]
        public void Mailbox_TapOpensMenuThatClosesOffline()
        {
            Grid grid = Social.LoadedGrid();
            List<string> opened = new List<string>();
            UIManager.Instance.MenuPushed += opened.Add;

            Social.Tap(grid, Social.Mailbox);
            GameStart.Frames(2);

            Assert.Equal(new[] { "menu_mailbox" }, opened);
            Assert.Null(Social.Top<MailboxMenuScript>());
            Assert.False(UIManager.Instance.hud.contextbar_.IsDisabled());
        }

        [Fact]
        public void DeleteMail_RefusedWhileAttachmentsRemain()
        {
            GameStart.Boot();
            SavedMail(Social.Plank, 3);

            Assert.Equal(ServerCommand.ValidationCode.MAIL_NOT_EMPTY, GameServerState.Instance.commandValidate(GameServerState.Instance.deleteMailItem("m1")));
        }

        /// <summary>
        /// A recipe attachment (Craft Plank) can be collected like an item.
        /// </summary>
        [Fact]
        public void CollectMail_TakesARecipeAttachment()
        {
            GameStart.Boot();
            SavedMail(500, 1);

            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(GameServerState.Instance.collectMailItem("m1", "a1", 0, 0, 0, 1, false)));
        }
    }

    /// <summary>
    /// The friend list, adding, favourites, removing and visits are answered by the game
    /// server only. Votes are kept in the player's own voter box.
    /// </summary>
    [Collection("Engine")]
    public class SocialFriendsTests
    {
        /// <summary>
        /// The HUD's friends button (ContextbarFunctions.ShowFriends) opens the friends menu; its
        /// context bar's add button (ShowAddFriend) opens the add-friend popup.
        /// </summary>
        static AddFriendPopup OpenAddFriend()
        {
            Social.LoadedGrid();
            Production.Press("ContextButton_Friends");
            Production.Press("ContextButton_AddFriend");
            return Social.Top<AddFriendPopup>();
        }

        [Fact]
        public void FriendsMenu_AddFriendSendsCodeAndWaitsForServer()
        {
            AddFriendPopup popup = OpenAddFriend();
            FriendsMenuScript friends = UIManager.Instance.GetComponentsInChildren<FriendsMenuScript>(true).Single();
            Assert.NotNull(friends.listAnimationRoot.GetComponentInChildren<FriendsList>(true));
            Assert.Contains(Social.Player.getFriendCode(), popup.myFriendCodeLabel.text);
            popup.friendCodeInput.label.text = "abc123";
            List<int> sent = Social.RecordCommands();
            int friendCount = Social.Player.getFriendList().Count;

            popup.addButton.SendMessage("OnClick");
            GameStart.Frames(2);

            Assert.Contains(GameAddFriend.commandCode, sent);
            Assert.True(popup.loadingSpinner.activeSelf);
            Assert.False(popup.addButton.isEnabled);
            Assert.Equal(friendCount, Social.Player.getFriendList().Count);
        }

        [Fact]
        public void FriendsMenu_OfflineListsThePlayerWithoutError()
        {
            Social.LoadedGrid();
            Production.Press("ContextButton_Friends");
            FriendsMenuScript menu = Social.Top<FriendsMenuScript>();

            FriendsList list = Social.Child<FriendsList>(menu);
            Assert.NotEqual(SOLVEDEXLocalization.Instance.getString("ERROR_LOADING_FRIENDS"), list.emptyLabel.text);
            Assert.False(list.emptyLabel.gameObject.activeSelf);
            Assert.False(list.loadingSpinner.activeSelf);
            Assert.Equal(1, list.grid.transform.childCount);
        }

        [Fact]
        public void AddFriend_EmptyCodeShowsError()
        {
            AddFriendPopup popup = OpenAddFriend();
            popup.friendCodeInput.label.text = "";

            popup.addButton.SendMessage("OnClick");

            Assert.Equal(SOLVEDEXLocalization.Instance.getString("ERROR_INVALID_FRIEND_CODE"), Social.Notification());
        }

        [Fact]
        public void FavouriteAndRemove_NeedAFriendFromTheServer()
        {
            GameStart.Boot();

            Assert.Equal(ServerCommand.ValidationCode.FRIEND_NOT_FOUND, GameServerState.Instance.commandValidate(GameServerState.Instance.setFavoriteFriend("someone", true)));
            Assert.Equal(ServerCommand.ValidationCode.FRIEND_NOT_FOUND, GameServerState.Instance.commandValidate(GameServerState.Instance.removeFriend("someone")));
        }

        [Fact]
        public void IslandVote_CountsOncePerIsland()
        {
            GameStart.Boot();
            string user = GameServerState.Instance.getPlayerUserID();
            int island = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
            GameIslandVote like = GameServerState.Instance.voteForIsland(user, island, true);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(like));
            GameServerState.Instance.commandExecute(like);

            Assert.NotEqual(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(GameServerState.Instance.voteForIsland(user, island, false)));
            Assert.False(Social.Player.getVoterBox().canVote(user, island));
        }
    }

    /// <summary>
    /// Leaderboards and top islands come from the game server only.
    /// </summary>
    [Collection("Engine")]
    public class SocialLeaderboardTests
    {
        /// <summary>
        /// The top islands button (ContextbarFunctions.ViewTopIslands, on the friends menu's
        /// context bar) opens the top islands menu, which asks the server; offline its list stays
        /// empty.
        /// </summary>
        [Fact]
        public void TopIslands_RequestGoesOutAndListStaysEmptyOffline()
        {
            Social.LoadedGrid();
            Production.Press("ContextButton_Friends");
            List<int> sent = Social.RecordCommands();

            Production.Press("ContextButton_TopIslands");
            GameStart.Frames(5);

            TopIslandsMenuScript menu = Social.Top<TopIslandsMenuScript>();
            Assert.Contains(GameIslandLeaderboardView.commandCode, sent);
            Assert.Equal(0, menu.grid.transform.childCount);
        }

        /// <summary>
        /// Tapping the airship dock opens its menu; the dock's leaderboards button
        /// (ContextbarFunctions.ShowLeaderboards) swaps it for the leaderboards, which ask the
        /// server and wait for its answer.
        /// </summary>
        [Fact]
        public void AirshipDock_LeaderboardsButtonRequestsBoards()
        {
            Grid grid = Social.AirshipDock();
            Social.Tap(grid, Social.Dock);
            Assert.NotNull(Social.Top<SkyboatMenuScript>());
            List<int> sent = Social.RecordCommands();

            Production.Press("ContextButton_Leaderboards");
            GameStart.Frames(5);

            LeaderboardMenuScript boards = Social.Top<LeaderboardMenuScript>();
            Assert.Contains(GameLeaderboardView.commandCode, sent);
            Assert.True(boards.leftSpinner.activeSelf);
            Assert.Equal(0, boards.topShipperGrid.transform.childCount);
        }

        [Fact]
        public void Leaderboards_NeedTheAirshipLevel()
        {
            GameStart.Boot();

            Assert.Equal(ServerCommand.ValidationCode.INSUFFICIENT_LEVEL, GameServerState.Instance.commandValidate(GameServerState.Instance.viewLeaderboards()));
        }
    }

    /// <summary>
    /// The airship dock. Its orders arrive with the dock's docking timer; friends' help
    /// is answered by the game server only.
    /// </summary>
    [Collection("Engine")]
    public class SocialAirshipTests
    {
        /// <summary>
        /// Tapping a newly built dock opens the airship menu with no order yet: the dock has no
        /// ship on its way, so neither the order list nor the awaiting or receiving panels show.
        /// </summary>
        [Fact]
        public void AirshipDock_TapOpensAirshipMenu()
        {
            Grid grid = Social.AirshipDock();

            UIGameEntity dock = Social.Tap(grid, Social.Dock);

            SkyboatMenuScript menu = Social.Top<SkyboatMenuScript>();
            Assert.Same(dock, menu.target);
            Assert.Same(menu.gameObject, dock.ActiveMenu);
            Assert.False(menu.awaitingOrder.content.activeSelf);
            Assert.False(menu.receivingOrder.content.gameObject.activeSelf);
            Assert.Equal(0, menu.orderList.grid.transform.childCount);
        }
    }
}
