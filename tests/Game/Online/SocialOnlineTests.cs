using System.IO;
using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The social screens online against the game server stand-in: the mailbox, friends and
    /// visits, the top islands and the airship leaderboards. Where another player is involved, a
    /// first player is made in one run folder, then the one who acts in a new one.
    /// </summary>
    [Collection("Engine")]
    public class SocialOnlineTests
    {
        static PlayerState Player
        {
            get { return GameServerState.Instance.getActivePlayer(); }
        }

        /// <summary>
        /// A new player online, with the home island's objects loaded.
        /// </summary>
        internal static Grid NewPlayer(OnlineTests.StandIn server)
        {
            OnlineTests.BootOnline(server);
            Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
            return Object.FindObjectOfType<Grid>();
        }

        /// <summary>
        /// The player's state as the server holds it.
        /// </summary>
        internal static PlayerState Stored(OnlineTests.StandIn server)
        {
            JsonObject account = Directory.GetFiles(server.accounts, "*.json").Select(f => JsonReader.createReader(File.ReadAllText(f)).readObject())
                .Single(a => a.getString("user") == Player.getUserId());
            return new PlayerState(GameServerState.Instance.getClientVersion(), account.getJsonObject("state"));
        }

        /// <summary>
        /// Loads the player's stored state with a change, as an admin's preset that the
        /// load-preset popup loads.
        /// </summary>
        internal static void LoadPreset(OnlineTests.StandIn server, System.Action<PlayerState> change)
        {
            PlayerState preset = Stored(server);
            change(preset);
            Directory.CreateDirectory(Path.Combine(server.accounts, "presets"));
            File.WriteAllText(Path.Combine(server.accounts, "presets", "test.json"), preset.toJson().toString());
            LoadPresetPopup load = UIManager.Instance.PushMenu("menu_load_preset").GetComponent<LoadPresetPopup>();
            load.presetNameInput.label.text = "test";
            load.LoadPreset();
        }

        /// <summary>
        /// The friends menu (the HUD's friends button) and its add button, with a code typed.
        /// </summary>
        internal static AddFriendPopup TypeFriendCode(string code)
        {
            Production.Press("ContextButton_Friends");
            Production.Press("ContextButton_AddFriend");
            AddFriendPopup popup = Social.Top<AddFriendPopup>();
            popup.friendCodeInput.label.text = code;
            return popup;
        }

        /// <summary>
        /// The friends menu by the HUD's friends button, once the server's list is in.
        /// </summary>
        static FriendsList OpenFriends()
        {
            Production.Press("ContextButton_Friends");
            FriendsList list = Social.Child<FriendsList>(Social.Top<FriendsMenuScript>());
            Assert.True(OnlineTests.RunUntil(() => !list.loadingSpinner.activeSelf, 5), "the friend list did not arrive");
            return list;
        }

        /// <summary>
        /// Job 13: the second player adds the first by friend code, sees them in the list, visits
        /// their island and rates it, goes home, marks them favourite and removes them.
        /// </summary>
        [Fact]
        public void Friends_AddByCode_VisitAndRate_ThenFavouriteAndRemove()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                NewPlayer(server);
                string friendId = Player.getUserId();
                string code = Player.getFriendCode();
                NewPlayer(server);

                TypeFriendCode(code.ToLowerInvariant()).addButton.SendMessage("OnClick");
                Assert.True(OnlineTests.RunUntil(() => Social.Top<FriendsMenuScript>() != null, 5), "the friend code was not taken");
                FriendsMenuScript menu = Social.Top<FriendsMenuScript>();
                FriendsList list = Social.Child<FriendsList>(menu);
                FriendEntry entry = list.grid.GetComponentsInChildren<FriendEntry>().Single();
                Assert.Equal(friendId, entry.FriendData.getUserId());

                entry.SendMessage("OnClick");
                Production.Press("ContextButton_VisitIsland");
                Assert.True(OnlineTests.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() != null
                    && !UIManager.Instance.hud.contextbar_.IsDisabled(), 10), "the visit did not arrive");
                Assert.Equal(friendId, GameServerState.Instance.getUIPlayer().getUserId());
                Assert.Null(UIManager.Instance.FindActiveMenuOfType<LoadingIslandMenu>());

                // The visiting context bar's rating button; then home by its home button.
                UIManager.Instance.hud.contextbar_.GetComponentsInChildren<RateIslandAttachment>(true).Single().Like();
                Production.Press("button_go_home");
                Assert.True(OnlineTests.RunUntil(() => !GameServerState.Instance.isVisiting()
                    && UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() == null, 10), "the way home did not load");

                // The top islands (job 14) tally the vote for the friend's home island.
                Production.Press("ContextButton_Friends");
                Production.Press("ContextButton_TopIslands");
                TopIslandsMenuScript top = Social.Top<TopIslandsMenuScript>();
                Assert.True(OnlineTests.RunUntil(() => top.grid.transform.childCount > 0, 5), "the top islands did not arrive");
                TopIslandEntry island = top.grid.GetComponentsInChildren<TopIslandEntry>().Single();
                Assert.Equal(new object[] { friendId, 1, GameServerStateBase.coreIsland().getDatabaseID() }, new object[] { island.Entry.userId, island.Entry.score, island.IslandId });

                // Favourite, then removed: each reopened list is the server's.
                entry = OpenFriends().grid.GetComponentsInChildren<FriendEntry>().Single();
                entry.SendMessage("OnClick");
                Production.Press("ContextButton_Favourite");
                UIManager.Instance.PopMenu();
                entry = OpenFriends().grid.GetComponentsInChildren<FriendEntry>().Single();
                Assert.True(entry.Favourite);
                entry.SendMessage("OnClick");
                Production.Press("ContextButton_RemoveFriend");
                Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
                UIManager.Instance.PopMenu();
                Assert.Empty(OpenFriends().grid.GetComponentsInChildren<FriendEntry>());
            }
        }

        /// <summary>
        /// A code no player has is refused: the popup shows the error and lets the player try
        /// again, and the list stays as it was.
        /// </summary>
        [Fact]
        public void AddFriend_UnknownCodeIsRefused()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                NewPlayer(server);
                AddFriendPopup popup = TypeFriendCode("NOSUCHCODE");

                popup.addButton.SendMessage("OnClick");

                Assert.True(OnlineTests.RunUntil(() => Social.Notification() != null, 5), "no answer came");
                Assert.Equal(SOLVEDEXLocalization.Instance.getString("ERROR_INVALID_FRIEND_CODE"), Social.Notification());
                Assert.True(popup.addButton.isEnabled);
                Assert.False(popup.loadingSpinner.activeSelf);
                Assert.Empty(GameServerState.Instance.getLastViewedFriendsList());
            }
        }

        /// <summary>
        /// Job 12: mail the player's stored mailbox holds (here an admin's gift, as a preset the
        /// load-preset popup loads) is listed by the mailbox; once its Planks are collected,
        /// deleting it takes it out of the stored mailbox, and the mailbox opened again is empty.
        /// </summary>
        [Fact]
        public void Mailbox_ListsTheStoredMail_AndDeleteTakesItAway()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                Grid grid = NewPlayer(server);
                LoadPreset(server, preset => preset.mailbox.addMail(new MailSystem.Mail(1, JsonReader.createReader("{\"key\":\"m1\",\"sender_id\":\"admin\","
                    + "\"sender_name\":\"Admin\",\"message\":\"Gift\",\"title\":\"Hello\",\"auto_collect\":false,\"collected\":false,\"start_time\":0,\"end_time\":0,"
                    + "\"viewed\":false,\"platform\":0,\"entities\":[{\"id\":\"a1\",\"dbId\":" + Social.Plank + ",\"amount\":3,\"num_collected\":0,\"level\":1,\"island\":0,"
                    + "\"rewardId\":\"r1\"}]}").readObject())));
                Assert.True(OnlineTests.RunUntil(() => Player.mailbox.containsMailWithID("m1"), 5), "the preset did not load");
                // The loaded state is shown again (GameStateManager.SyncPlayerState), the mailbox with it.
                int box = GameServerState.Instance.getIslandItems(1).First(e => e.getEntityDatabaseID() == Social.Mailbox).getInstanceId();
                Assert.True(Engine.RunUntil(() => grid.IslandEntityMap.TryGetValue(box, out UIGameEntity shown) && shown.InstanceItem == Player.findItemInstance(box), 600), "the mailbox did not load");

                Social.Tap(grid, Social.Mailbox);
                MailboxMenuScript mailbox = Social.Top<MailboxMenuScript>();
                Assert.True(OnlineTests.RunUntil(() => mailbox.mailList.grid.transform.childCount > 0, 5), "the mailbox did not arrive");
                mailbox.mailList.grid.GetComponentsInChildren<MailEntryScript>(true).Single().attachmentButton.SendMessage("OnClick");
                GameStart.Frames(2);
                Social.Child<MailBoxAttachmentEntry>(mailbox.mailContents.attachmentGrid).SendMessage("OnClick");
                Assert.Equal(3, Social.Count(Social.Plank));
                mailbox.mailContents.ShowDeleteConfirmation();
                Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
                GameStart.Frames(2);
                Assert.Equal(0, mailbox.mailList.grid.transform.childCount);
                UIManager.Instance.PopMenu();

                Social.Tap(grid, Social.Mailbox);
                mailbox = Social.Top<MailboxMenuScript>();
                Assert.True(OnlineTests.RunUntil(() => !mailbox.mailList.loadingSpinner.activeSelf, 5), "the mailbox did not arrive");
                Assert.True(mailbox.mailList.mailboxEmpty.gameObject.activeSelf);
                Assert.False(Stored(server).mailbox.containsMailWithID("m1"));
            }
        }

        /// <summary>
        /// Job 14: the airship dock's leaderboards button shows the boards the server ranks from
        /// the stored players (here two, neither with tickets yet), with the player's own rank.
        /// The player reaches the dock's level by an admin's preset, then buys the dock.
        /// </summary>
        [Fact]
        public void Leaderboards_RankTheStoredPlayers()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                NewPlayer(server);
                string other = Player.getUserId();
                NewPlayer(server);
                LoadPreset(server, preset => preset.getInfo().setLevel(3));
                Assert.True(OnlineTests.RunUntil(() => Player.getLevel() == 3, 5), "the preset did not raise the level");
                GameEntityBuy dock = GameServerState.Instance.entityBuy_v2(Social.Dock, 1, 0, 16, 16, false);
                Assert.Equal(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(dock));
                int built = GameServerState.Instance.specialExecute_v2(dock).getInstanceId();
                GameStateManager.Instance.LoadIsland(1);
                Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<Grid>() != null && Object.FindObjectOfType<Grid>().GridEntitiesLoaded
                    && Object.FindObjectOfType<Grid>().IslandEntityMap.ContainsKey(built), 600), "the dock did not load");

                Social.Tap(Object.FindObjectOfType<Grid>(), Social.Dock);
                Production.Press("ContextButton_Leaderboards");
                LeaderboardMenuScript boards = Social.Top<LeaderboardMenuScript>();
                Assert.True(OnlineTests.RunUntil(() => !boards.rightSpinner.activeSelf, 5), "the leaderboards did not arrive");
                string[] shippers = boards.topShipperGrid.GetComponentsInChildren<LeaderboardEntry>(true).Select(e => e.UserId).ToArray();
                Assert.Equal(new[] { other, Player.getUserId() }.OrderBy(u => u), shippers);
                Assert.Equal(2, boards.mostHelpfulGrid.transform.childCount);
                Assert.Equal((System.Array.IndexOf(shippers, Player.getUserId()) + 1).ToString(), boards.shipperPlayerParent.GetComponentInChildren<LeaderboardEntry>().rankLabel.text);
            }
        }
    }
}
