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

        public static T Menu<T>(string name) where T : Component
        {
            return UIManager.Instance.PushMenu(name).GetComponent<T>();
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
        /// The player owns this many Planks (as after crafting them).
        /// </summary>
        public static void GivePlanks(int count)
        {
            Player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(Plank, count));
        }

        /// <summary>
        /// Lists count Planks in slot through the sell screen at the given price.
        /// </summary>
        public static SellItemProcessManager Sell(int slot, int count, int price)
        {
            SellItemProcessManager sell = Placeholder.CreateGameObject("sell_process").AddComponent<SellItemProcessManager>();
            sell.Init(slot);
            sell.itemDisplay.SetEntityStatic(GameServerState.Instance.getStaticData().getItemByID(Plank));
            sell.itemDisplay.SetQuantity(count);
            sell.itemDisplay.SetCost(new InventoryEntity(GameServerStateBase.CoinsID(), price));
            sell.FinishProcess();
            GameStart.Frames(2);
            return sell;
        }
    }

    /// <summary>
    /// Job 10: the market stall's own market, selling, modifying, trashing, unlocking slots and the
    /// newspaper. Buying from others, collecting sales and delisting are answered by the game
    /// server only.
    /// </summary>
    [Collection("Engine")]
    public class SocialMarketTests
    {
        [Fact]
        public void SellScreen_ListsPlanksInOwnMarket()
        {
            GameStart.Boot();
            Social.GivePlanks(3);
            int price = GameMarketSell.minPrice(Social.Plank, 2);

            Social.Sell(0, 2, price);

            MarketListing listing = Social.Player.getMarket().listings[0];
            Assert.Equal(Social.Plank, listing.itemId);
            Assert.Equal(2, listing.count);
            Assert.Equal(price, listing.price);
            Assert.Equal(1, Social.Count(Social.Plank));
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
            Social.Sell(1, 1, GameMarketSell.minPrice(Social.Plank, 1));
            int price = priceFactor == 0 ? GameMarketSell.minPrice(Social.Plank, count) - 1 : GameMarketSell.minPrice(Social.Plank, count);

            GameMarketSell command = GameServerState.Instance.marketSell(slot, new InventoryEntity(Social.Plank, count), new InventoryEntity(GameServerStateBase.CoinsID(), price), -1);

            Assert.Equal(expected, GameServerState.Instance.commandValidate(command));
        }

        [Fact]
        public void MarketScreen_ShowsOwnMarketOffline()
        {
            GameStart.Boot();

            MarketMenuUser menu = Social.Menu<MarketMenuUser>("menu_market_user");
            menu.Init();
            menu.FetchMarket(GameServerState.Instance.getActiveUserId());
            GameStart.Frames(2);

            Assert.Equal("tempName", GameServerState.Instance.getLastViewedMarket().owner.playerName);
            MarketEntriesListUser list = Social.Child<MarketEntriesListUser>(menu);
            Assert.Equal(3, list.grid.GetComponentsInChildren<MarketEntryUser>(true).Length);
            Assert.Equal(3, list.grid.GetComponentsInChildren<MarketEntryLocked>(true).Length);
            Assert.False(menu.loadingSpinner.activeSelf);
        }

        [Fact]
        public void LockedSlot_UnlocksForDiamonds()
        {
            GameStart.Boot();
            MarketMenuUser menu = Social.Menu<MarketMenuUser>("menu_market_user");
            menu.Init();
            menu.FetchMarket(GameServerState.Instance.getActiveUserId());
            GameStart.Frames(2);
            MarketEntryLocked next = Social.Child<MarketEntriesListUser>(menu).grid.GetComponentsInChildren<MarketEntryLocked>(true)
                .First(e => e.buyButton.gameObject.activeSelf);

            next.Purchase();
            Social.Top<ConfirmationScript>().Confirm();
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

        [Fact]
        public void ModifyScreen_LowersPriceOnceThenWaitsForTimer_AndTrashEmptiesSlot()
        {
            GameStart.Boot();
            Social.GivePlanks(2);
            int max = GameMarketSell.maxPrice(Social.Plank, 2);
            Social.Sell(0, 2, max);
            PlayerMarket market = Social.Player.getMarket();
            ModifyListingManager modify = Placeholder.CreateGameObject("modify_listing").AddComponent<ModifyListingManager>();
            modify.Init(market.owner, market.listings[0], market.lastModified);

            modify.itemDisplay.SetCost(new InventoryEntity(GameServerStateBase.CoinsID(), max - 1));
            modify.SubmitListingModification();
            Assert.Equal(max - 1, market.listings[0].price);

            modify.itemDisplay.SetCost(new InventoryEntity(GameServerStateBase.CoinsID(), max - 2));
            modify.SubmitListingModification();
            Assert.Equal(max - 1, market.listings[0].price);
            Assert.Contains("MODIFY_TIMER_DELAY", Social.Notification());

            modify.ConfirmTrashSlot();
            Social.Top<ConfirmationScript>().Confirm();
            GameStart.Frames(2);
            Assert.False(market.listings.ContainsKey(0));
            Assert.Equal(0, Social.Count(Social.Plank));
        }

        [Fact]
        public void Delist_IsOnlySentOffline()
        {
            GameStart.Boot();
            Social.GivePlanks(2);
            Social.Sell(0, 2, GameMarketSell.minPrice(Social.Plank, 2));
            PlayerMarket market = Social.Player.getMarket();
            ModifyListingManager modify = Placeholder.CreateGameObject("modify_listing").AddComponent<ModifyListingManager>();
            modify.Init(market.owner, market.listings[0], market.lastModified);
            List<int> sent = Social.RecordCommands();

            modify.DelistItem();

            // The listing and the Planks come back only with the server's delist answer.
            Assert.Contains(GameMarketDelist.commandCode, sent);
            Assert.True(market.listings.ContainsKey(0));
            Assert.Equal(0, Social.Count(Social.Plank));
        }

        [Fact]
        public void Newspaper_OfflinePaperHoldsOnlyOwnAds()
        {
            GameStart.Boot();

            NewspaperMenuScript paper = Social.Menu<NewspaperMenuScript>("menu_market_newspaper");
            paper.Init();
            GameStart.Frames(5);

            Assert.Equal(25, GameServerState.Instance.getLastViewedPaper().ads.Count);
            Assert.True(Social.Player.latestPaper.isValid());
            Assert.True(paper.newspaperUnavailableMessage.gameObject.activeSelf);
            Assert.Equal(0, paper.pageGrid.transform.childCount);
        }
    }

    /// <summary>
    /// Job 12: mail is delivered, refreshed and deleted by the game server only; offline the
    /// mailbox closes at once. Mail already in the saved state can be collected.
    /// </summary>
    [Collection("Engine")]
    public class SocialMailboxTests
    {
        static MailSystem.Mail SavedMail(int item, int amount)
        {
            string json = "{\"key\":\"m1\",\"sender_id\":\"admin\",\"sender_name\":\"Admin\",\"message\":\"Gift\",\"title\":\"Hello\","
                + "\"auto_collect\":false,\"collected\":false,\"start_time\":0,\"end_time\":0,\"viewed\":false,\"platform\":0,"
                + "\"entities\":[{\"id\":\"a1\",\"dbId\":" + item + ",\"amount\":" + amount + ",\"num_collected\":0,\"level\":1,\"island\":0,\"rewardId\":\"r1\"}]}";
            MailSystem.Mail mail = new MailSystem.Mail(1, javax.json.JsonReader.createReader(json).readObject());
            Social.Player.mailbox.addMail(mail);
            return mail;
        }

        [Fact]
        public void MailContents_CollectsAttachmentIntoInventory()
        {
            GameStart.Boot();
            MailSystem.Mail mail = SavedMail(Social.Plank, 3);
            MailContentsScript contents = Placeholder.CreateGameObject("mail_contents").AddComponent<MailContentsScript>();
            contents.DisplayMessage(mail);
            GameStart.Frames(2);
            Assert.False(contents.trashButton.isEnabled);

            Social.Child<MailBoxAttachmentEntry>(contents.attachmentGrid).SendMessage("OnClick");

            Assert.Equal(3, Social.Count(Social.Plank));
            Assert.True(mail.allAttachmentsCollected());
            Assert.True(contents.trashButton.isEnabled);
        }

        [Fact]
        public void DeleteMail_RefusedWhileAttachmentsRemain()
        {
            GameStart.Boot();
            SavedMail(Social.Plank, 3);

            Assert.Equal(ServerCommand.ValidationCode.MAIL_NOT_EMPTY, GameServerState.Instance.commandValidate(GameServerState.Instance.deleteMailItem("m1")));
        }
    }

    /// <summary>
    /// Job 13: the friend list, adding, favourites, removing and visits are answered by the game
    /// server only. Votes are kept in the player's own voter box.
    /// </summary>
    [Collection("Engine")]
    public class SocialFriendsTests
    {
        [Fact]
        public void AddFriend_SendsCodeAndWaitsForServer()
        {
            GameStart.Boot();
            AddFriendPopup popup = Social.Menu<AddFriendPopup>("menu_popup_addfriend");
            popup.Init();
            popup.friendCodeInput.label.text = "abc123";
            List<int> sent = Social.RecordCommands();

            popup.SubmitFriendCode();
            GameStart.Frames(2);

            Assert.Contains(GameAddFriend.commandCode, sent);
            Assert.True(popup.loadingSpinner.activeSelf);
            Assert.False(popup.addButton.isEnabled);
            Assert.Empty(Social.Player.getFriendList());
        }

        [Fact]
        public void FriendsMenu_OfflineListsThePlayerWithoutError()
        {
            GameStart.Boot();
            FriendsMenuScript menu = Social.Menu<FriendsMenuScript>("menu_friends");
            menu.Init();
            GameStart.Frames(2);

            FriendsList list = Social.Child<FriendsList>(menu);
            Assert.NotEqual("ERROR_LOADING_FRIENDS", list.emptyLabel.text);
            Assert.False(list.emptyLabel.gameObject.activeSelf);
            Assert.False(list.loadingSpinner.activeSelf);
            Assert.Equal(1, list.grid.transform.childCount);
        }

        [Fact]
        public void AddFriend_EmptyCodeShowsError()
        {
            GameStart.Boot();
            AddFriendPopup popup = Social.Menu<AddFriendPopup>("menu_popup_addfriend");
            popup.Init();
            popup.friendCodeInput.label.text = "";

            popup.SubmitFriendCode();

            Assert.Contains("INVALID_FRIEND_CODE", Social.Notification());
        }

        [Fact]
        public void FavouriteAndRemove_NeedAFriendFromTheServer()
        {
            GameStart.Boot();

            Assert.Equal(ServerCommand.ValidationCode.FRIEND_NOT_FOUND, GameServerState.Instance.commandValidate(GameServerState.Instance.setFavoriteFriend("someone", true)));
            Assert.Equal(ServerCommand.ValidationCode.FRIEND_NOT_FOUND, GameServerState.Instance.commandValidate(GameServerState.Instance.removeFriend("someone")));
        }

        [Fact]
        public void RateIsland_VotesOncePerIsland()
        {
            GameStart.Boot();
            RateIslandAttachment rate = Placeholder.CreateGameObject("rate_island").AddComponent<RateIslandAttachment>();
            rate.Init(UIManager.Instance.hud.contextbar_, Placeholder.CreateGameObject("rate_button").AddComponent<ContextBarButtonScript>());
            List<int> sent = Social.RecordCommands();

            rate.Like();
            rate.Dislike();

            Assert.Single(sent, GameIslandVote.commandCode);
            int island = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
            Assert.False(Social.Player.getVoterBox().canVote(GameServerState.Instance.getPlayerUserID(), island));
        }
    }

    /// <summary>
    /// Job 14: leaderboards and top islands come from the game server only.
    /// </summary>
    [Collection("Engine")]
    public class SocialLeaderboardTests
    {
        [Fact]
        public void TopIslands_RequestGoesOutAndListStaysEmptyOffline()
        {
            GameStart.Boot();
            TopIslandsMenuScript menu = Social.Menu<TopIslandsMenuScript>("menu_topislands");
            List<int> sent = Social.RecordCommands();

            menu.RequestLeaderboards();
            GameStart.Frames(5);

            Assert.Contains(GameIslandLeaderboardView.commandCode, sent);
            Assert.Equal(0, menu.grid.transform.childCount);
        }

        [Fact]
        public void Leaderboards_NeedTheAirshipLevel()
        {
            GameStart.Boot();

            Assert.Equal(ServerCommand.ValidationCode.INSUFFICIENT_LEVEL, GameServerState.Instance.commandValidate(GameServerState.Instance.viewLeaderboards()));
        }
    }
}
