using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Online, a friend's airship help. The requester's airship order comes from an
    /// admin's preset (the server makes none: the shared code has no airship order maker).
    /// </summary>
    [Collection("Engine")]
    public class AirshipOnlineTests
    {
        const int Part = -100;

        static PlayerState Player
        {
            get { return GameServerState.Instance.getActivePlayer(); }
        }

        /// <summary>
        /// Level 3 by a preset, the dock bought and held by the server, then a preset with an
        /// airship order on it asking for two Planks, the ship departing as when an order is ready.
        /// </summary>
        static void DockWithAnOrder(OnlineTests.StandIn server, string run)
        {
            SocialOnlineTests.LoadPreset(server, preset => preset.getInfo().setLevel(3));
            Assert.True(OnlineTests.RunUntil(() => Player.getLevel() == 3, 5), "the preset did not raise the level");
            GameEntityBuy buy = GameServerState.Instance.entityBuy_v2(Social.Dock, 1, 0, 16, 16, false);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, GameServerState.Instance.commandValidate(buy));
            int dock = GameServerState.Instance.specialExecute_v2(buy).getInstanceId();
            // The buy alone waits a minute in the queue; the next start sends it.
            GameStart.Boot(run);
            Assert.True(OnlineTests.RunUntil(() => SocialOnlineTests.Stored(server).findItemInstance(dock) != null, 5), "the server does not hold the dock");
            SocialOnlineTests.LoadPreset(server, preset =>
            {
                preset.addOrder(Part, Order(Part, QuestEventName.BOAT_FEED, Social.Plank, 2));
                preset.addOrder(dock, Order(Part - 1, QuestEventName.ORDER_PART, Part, 1));
                GameServerState.Instance.getQuestManager().boatOrderIsReady(preset, (Structure)preset.findItemInstance(dock), GameServerState.Instance.getTime());
            });
            Assert.True(OnlineTests.RunUntil(() => Player.getOrderMap().ContainsKey(dock), 5), "the preset did not load");
            // The loaded state is shown again (GameStateManager.SyncPlayerState), the dock with it.
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<Grid>() != null && Object.FindObjectOfType<Grid>().GridEntitiesLoaded
                && Object.FindObjectOfType<Grid>().IslandEntityMap.TryGetValue(dock, out UIGameEntity shown) && shown.InstanceItem == Player.findItemInstance(dock), 600), "the dock did not load");
        }

        static PlayerState StoredPlayer(OnlineTests.StandIn server, string user)
        {
            return System.IO.Directory.GetFiles(server.accounts, "*.json").Select(f => javax.json.JsonReader.createReader(System.IO.File.ReadAllText(f)).readObject())
                .Where(a => a.getString("user") == user).Select(a => new PlayerState(GameServerState.Instance.getClientVersion(), a.getJsonObject("state"))).Single();
        }

        static Quest Order(int id, QuestEventName eventName, int value, int count)
        {
            QuestGoalBase goal = new QuestGoal2();
            goal.eventName = eventName;
            goal.eventOperator = QuestGoalBase.OperatorType.OpEqual;
            goal.value = value;
            goal.count.type = QuestGoalBase.CounterType.Collect;
            goal.count.count = count;
            QuestStatic quest = QuestStatic.Create();
            quest.setDatabaseID(id);
            quest.goals.goalType = QuestGoalBase.GoalType.BooleanAND;
            quest.goals.set(new List<QuestGoalBase> { goal });
            quest.rewards = new List<InventoryEntity> { new InventoryEntity(GameServerStateBase.XPID(), 10) };
            return Quest.Create(quest);
        }

        /// <summary>
        /// The dock tapped (on the player's island or a visited one): the airship menu's order
        /// entry once the market is in.
        /// </summary>
        static SkyboatOrderEntry OpenOrder()
        {
            Grid grid = Object.FindObjectOfType<Grid>();
            SkyboatMenuScript menu = Production.Tap<SkyboatMenuScript>(grid.IslandEntityMap.Values.Single(e => e.InstanceItem.getEntityDatabaseID() == Social.Dock));
            Assert.NotNull(menu);
            Assert.True(OnlineTests.RunUntil(() => menu.orderList.grid.transform.childCount > 0 && !menu.orderList.loadingSpinner.gameObject.activeSelf, 5), "the order did not show");
            return menu.orderList.grid.GetComponentsInChildren<SkyboatOrderEntry>(true).Single();
        }

        /// <summary>
        /// The requester asks for help through the order's help button; the friend visits and
        /// drops the Planks on the airship's chest: the server marks the request helped; the
        /// requester, back on its island, taps the dock and collects the help.
        /// </summary>
        [Fact]
        public void FriendHelpsTheAirshipOrder_AndTheRequesterCollects()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                string run = OnlineTests.BootOnline(server);
                Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
                MarketTests.playing = "requester";
                string requester = Player.getUserId();
                string code = Player.getFriendCode();
                DockWithAnOrder(server, run);
                SkyboatOrderEntry entry = OpenOrder();
                entry.requestHelpButton.SendMessage("OnClick");
                Social.Click(Social.Top<ConfirmationScript>(), "Confirm");
                Assert.True(Player.getMarket().boatRequests.ContainsKey(Part));
                Assert.True(OnlineTests.RunUntil(() => SocialOnlineTests.Stored(server).getMarket().boatRequests.ContainsKey(Part), 30), "the server does not hold the request");

                // The friend, at the dock's level with two Planks, adds the requester by code and visits.
                MarketTests.PlayAs(run, "friend");
                Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
                SocialOnlineTests.LoadPreset(server, preset =>
                {
                    preset.getInfo().setLevel(3);
                    preset.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(Social.Plank, 2));
                });
                Assert.True(OnlineTests.RunUntil(() => Social.Count(Social.Plank) == 2, 5), "the preset did not load");
                SocialOnlineTests.TypeFriendCode(code).addButton.SendMessage("OnClick");
                Assert.True(OnlineTests.RunUntil(() => Social.Top<FriendsMenuScript>() != null, 5), "the friend code was not taken");
                Social.Child<FriendsList>(Social.Top<FriendsMenuScript>()).grid.GetComponentsInChildren<FriendEntry>().Single().SendMessage("OnClick");
                Production.Press("ContextButton_VisitIsland");
                Assert.True(OnlineTests.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<VisitingIslandMenuScript>() != null
                    && !UIManager.Instance.hud.contextbar_.IsDisabled() && Object.FindObjectOfType<Grid>() != null && Object.FindObjectOfType<Grid>().GridEntitiesLoaded, 10), "the visit did not arrive");
                Assert.Equal(requester, GameServerState.Instance.getUIPlayer().getUserId());

                // The requester's dock, its bar the visitor's info-only context: the order's Planks
                // dropped on the airship's chest; no null context is queued meanwhile.
                List<string> logged = new List<string>();
                Application.LogCallback log = (text, trace, type) => logged.Add(text);
                Application.logMessageReceived += log;
                entry = OpenOrder();
                Assert.True(Engine.RunUntil(() => UIManager.Instance.hud.contextbar_.GetButtonObject("ContextButton_Info") != null, 600), "the dock's info-only context did not show");
                SkyboatMenuScript menu = Social.Top<SkyboatMenuScript>();
                Production.DragOnto(entry.DraggableUIElement, menu.chestWidget.Chest);
                Assert.Equal(0, Social.Count(Social.Plank));
                Assert.True(OnlineTests.RunUntil(() => UIManager.Instance.FindActiveMenuOfType<SkyboatHelpFriendPopup>() == null, 10), "the help was not answered");
                Application.logMessageReceived -= log;
                Assert.DoesNotContain(logged, text => text.Contains("null context"));
                Assert.True(StoredPlayer(server, requester).getMarket().boatAssists.ContainsKey(Part));

                // The requester, back, opens the dock: the order's part shows helped and is collected,
                // which completes the order: the reward menu's chest collects its reward.
                List<int> sent = new List<int>();
                MarketTests.PlayAs(run, "requester");
                MarketTests.Home();
                GameServerState.Instance.CommandExecuted += delegate(ServerCommand command) { sent.Add(command.commandType()); };
                Grid grid = Object.FindObjectOfType<Grid>();
                Production.Tap<MenuScript>(grid.IslandEntityMap.Values.Single(e => e.InstanceItem.getEntityDatabaseID() == Social.Dock));
                Assert.True(OnlineTests.RunUntil(() => sent.Contains(GameOrderCollectHelp.commandCode), 10), "the help was not collected");
                SkyboatRewardCollectMenu reward = Social.Top<SkyboatRewardCollectMenu>();
                long xp = Social.Count(GameServerStateBase.XPID());
                Social.Click(reward, "Chest");
                Assert.Contains(GameOrderComplete.commandCode, sent);
                Assert.Equal(xp + 10, Social.Count(GameServerStateBase.XPID()));
                Assert.Null(UIManager.Instance.FindActiveMenuOfType<SkyboatRewardCollectMenu>());
                MarketTests.DeletePutAside(run);
            }
        }
    }
}
