using System.Collections;
using System.Collections.Generic;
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
        /// load-preset popup loads: the options' cheat root, its preset button (the popup opens
        /// once the options close), the name typed and the popup's load.
        /// </summary>
        internal static void LoadPreset(OnlineTests.StandIn server, System.Action<PlayerState> change)
        {
            PlayerState preset = Stored(server);
            change(preset);
            Directory.CreateDirectory(Path.Combine(server.accounts, "presets"));
            File.WriteAllText(Path.Combine(server.accounts, "presets", "test.json"), preset.toJson().toString());
            Production.Press("ContextButton_Options");
            OptionsMenuScript options = Social.Top<OptionsMenuScript>();
            Social.Click(options, "ShowCheats");
            Social.Click(options, "LoadPreset");
            LoadPresetPopup load = null;
            Assert.True(Engine.RunUntil(() => (load = UIManager.Instance.FindActiveMenuOfType<LoadPresetPopup>()) != null, 60), "no preset popup");
            load.presetNameInput.value = "test";
            Social.Click(load, "Load");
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
        /// The second player adds the first by friend code, sees them in the list, visits
        /// their island and rates it, goes home, marks them favourite and removes them. Twenty
        /// more players' islands it liked before (an admin's preset of its votes) take the top
        /// islands to a second page; the friend's top island is visited from its entry.
        /// </summary>
        [Fact]
        public void Friends_AddByCode_VisitAndRate_ThenFavouriteAndRemove()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                NewPlayer(server);
                string friendId = Player.getUserId();
                string code = Player.getFriendCode();
                // Twenty more players the server holds: copies of the friend's account under other ids.
                string friendAccount = File.ReadAllText(Directory.GetFiles(server.accounts, "*.json").Single());
                List<string> others = Enumerable.Range(0, 20).Select(i => "other" + i).ToList();
                foreach (string other in others)
                {
                    JsonObject account = JsonReader.createReader(friendAccount).readObject();
                    Hashtable info = account.getJsonObject("state").getJsonObject(PlayerStateBase.PLAYER_INFO_KEY).obj;
                    info[PlayerInfoBase.USER_ID_KEY] = info["friend_code"] = other;
                    File.WriteAllText(Path.Combine(server.accounts, other + ".json"), account.toString());
                }
                NewPlayer(server);
                LoadPreset(server, preset => others.ForEach(other => preset.getVoterBox().addVote(other, GameServerStateBase.coreIsland().getDatabaseID())));
                Assert.True(OnlineTests.RunUntil(() => !Player.getVoterBox().canVote(others[0], GameServerStateBase.coreIsland().getDatabaseID()), 5), "the preset did not load");

                TypeFriendCode(code.ToLowerInvariant()).addButton.SendMessage("OnClick");
                Assert.True(OnlineTests.RunUntil(() => Social.Top<FriendsMenuScript>() != null, 5), "the friend code was not taken");
                FriendsMenuScript menu = Social.Top<FriendsMenuScript>();
                FriendsList list = Social.Child<FriendsList>(menu);
                FriendEntry entry = list.grid.GetComponentsInChildren<FriendEntry>().Single();
                Assert.Equal(friendId, entry.FriendData.getUserId());

                entry.SendMessage("OnClick");
                Production.Press("ContextButton_VisitIsland");
                Visiting(friendId);

                // The visiting context bar's rating button and its like; then home by its home button.
                Production.Press("button_rate_island");
                Social.Click(UIManager.Instance.hud.contextbar_.GetComponentsInChildren<RateIslandAttachment>(true).Single(), "Like");
                GoHome();

                // The top islands tally the vote for the friend's home island, twenty a page.
                Production.Press("ContextButton_Friends");
                Production.Press("ContextButton_TopIslands");
                TopIslandsMenuScript top = Social.Top<TopIslandsMenuScript>();
                System.Func<int, object[][]> page = count =>
                {
                    Assert.True(OnlineTests.RunUntil(() => top.grid.transform.childCount == count && !top.loadingSpinner.activeSelf, 5), "the top islands' page did not show");
                    return top.grid.GetComponentsInChildren<TopIslandEntry>().Select(e => new object[] { e.Entry.userId, e.Entry.score, e.IslandId }).ToArray();
                };
                object[][] islands = page(20);
                Social.Click(top, "Forward");
                islands = islands.Concat(page(1)).ToArray();
                Social.Click(top, "Back");
                Assert.Equal(islands.Take(20), page(20));
                Assert.Equal(new[] { friendId }.Concat(others).OrderBy(u => u), islands.Select(i => (string)i[0]).OrderBy(u => u));
                Assert.Equal(new object[] { friendId, 1, GameServerStateBase.coreIsland().getDatabaseID() }, islands.Single(i => (string)i[0] == friendId));
                Social.Click(top.grid.GetComponentsInChildren<TopIslandEntry>().Single(e => e.Entry.userId == friendId), "Visit");
                Visiting(friendId);
                GoHome();

                // Favourite, then removed: each list reopened after the close button is the server's.
                list = OpenFriends();
                entry = list.grid.GetComponentsInChildren<FriendEntry>().Single();
                entry.SendMessage("OnClick");
                Production.Press("ContextButton_Favourite");
                Social.Click(list, "Close");
                list = OpenFriends();
                entry = list.grid.GetComponentsInChildren<FriendEntry>().Single();
                Assert.True(entry.Favourite);
                entry.SendMessage("OnClick");
                Production.Press("ContextButton_RemoveFriend");
                Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
                Social.Click(list, "Close");
                Assert.Empty(OpenFriends().grid.GetComponentsInChildren<FriendEntry>());
            }
        }

        /// <summary>
        /// The user's island once the visit has arrived.
        /// </summary>
        internal static void Visiting(string user)
        {
            Assert.True(OnlineTests.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() != null
                && !UIManager.Instance.hud.contextbar_.IsDisabled(), 10), "the visit did not arrive");
            Assert.Equal(user, GameServerState.Instance.getUIPlayer().getUserId());
            Assert.Null(UIManager.Instance.FindActiveMenuOfType<LoadingIslandMenu>());
        }

        /// <summary>
        /// The visiting context bar's home button, once the home island is shown again.
        /// </summary>
        static void GoHome()
        {
            Production.Press("button_go_home");
            Assert.True(OnlineTests.RunUntil(() => !GameServerState.Instance.isVisiting()
                && UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() == null, 10), "the way home did not load");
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
        /// Mail the player's stored mailbox holds (here an admin's gift, as a preset the
        /// load-preset popup loads) is listed by the mailbox; its trash button is enabled once its
        /// Planks are collected, deleting it takes it out of the stored mailbox (the refresh button
        /// shows the server's answer), and the mailbox opened again is empty.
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
                Social.Click(mailbox, "Refresh");
                mailbox.mailList.grid.GetComponentsInChildren<MailEntryScript>(true).Single().attachmentButton.SendMessage("OnClick");
                GameStart.Frames(2);
                MailContentsScript contents = mailbox.mailContents;
                Social.Click(contents, "MessageTab");
                Assert.True(contents.messageWidget.activeSelf);
                Social.Click(contents, "AttachmentsTab");
                Assert.False(contents.trashButton.isEnabled);
                Social.Child<MailBoxAttachmentEntry>(contents.attachmentGrid).SendMessage("OnClick");
                Assert.Equal(3, Social.Count(Social.Plank));
                Social.Click(contents, "Trash");
                Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
                Assert.True(OnlineTests.RunUntil(() => mailbox.mailList.mailboxEmpty.gameObject.activeSelf, 5), "the server's mailbox did not come");
                Assert.Equal(0, mailbox.mailList.grid.transform.childCount);
                mailbox.GetComponentInChildren<UIFader>().SendMessage("OnClick");

                Social.Tap(grid, Social.Mailbox);
                mailbox = Social.Top<MailboxMenuScript>();
                Assert.True(OnlineTests.RunUntil(() => !mailbox.mailList.loadingSpinner.activeSelf, 5), "the mailbox did not arrive");
                Assert.True(mailbox.mailList.mailboxEmpty.gameObject.activeSelf);
                Assert.False(Stored(server).mailbox.containsMailWithID("m1"));
            }
        }

        /// <summary>
        /// The airship dock's leaderboards button shows the boards the server ranks from
        /// the stored players (here two, neither with tickets yet), with the player's own rank,
        /// all-time and monthly; the other's entry visits their island. The player reaches the
        /// dock's level by an admin's preset, then buys the dock.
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

                foreach (string view in new[] { "AllTime", "Monthly" })
                {
                    Social.Click(boards, view);
                    Assert.False(boards.GetComponentsInChildren<UIButton>().Single(b => b.name == view).isEnabled);
                    Assert.True(OnlineTests.RunUntil(() => !boards.rightSpinner.activeSelf, 5), "the " + view + " boards did not show");
                    Assert.Equal(shippers, boards.topShipperGrid.GetComponentsInChildren<LeaderboardEntry>(true).Select(e => e.UserId));
                }
                boards.topShipperGrid.GetComponentsInChildren<LeaderboardEntry>(true).Single(e => e.UserId == other).SendMessage("OnClick");
                Social.Click(boards, "Visit");
                Visiting(other);
            }
        }
    }
}
