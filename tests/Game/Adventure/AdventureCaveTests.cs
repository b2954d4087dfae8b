using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Caves. A tap on a bought cave opens its menu listing the island's monsters; one
    /// dragged onto the cave shows its mission, whose begin sends it exploring. Sped up from the
    /// context bar, a tap opens the reward menu, whose collect pays the finds.
    /// </summary>
    [Collection("Engine")]
    public class AdventureCaveTests
    {
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static Structure BuyCave()
        {
            GameEntityBuy buy = Server.entityBuy_v2(308, 1, 0, 16, 16, false);
            Server.applyOffer(buy, Server.findBestOffer(buy, false));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(buy));
            return (Structure)Server.specialExecute_v2(buy);
        }

        static Monster Owned(int databaseId)
        {
            return (Monster)Player.getInstanceItems().First(e => e.getEntityDatabaseID() == databaseId);
        }

        static ServerCommand.ValidationCode Validate(ServerCommand command)
        {
            Server.applyOffer(command, Server.findBestOffer(command, false));
            return Server.commandValidate(command);
        }

        static void ReachLevel2()
        {
            Player.addItem(PlayerStateBase.InventoryType.Default, GameServerStateBase.XPID(), 100);
            Server.checkPlayerLevel();
            Assert.Equal(2, Player.getLevel());
        }

        [Fact]
        public void AMonsterExploresTheCaveAndItsFindsAreCollected()
        {
            GameStart.Boot();
            Structure cave = BuyCave();
            ReachLevel2();
            Monster mossback = Owned(100);
            // The island is shown again with the cave on it.
            GameStateManager.Instance.LoadIsland(1);
            Assert.True(Engine.RunUntil(() => Grid != null && Grid.GridEntitiesLoaded && Grid.IslandEntityMap.ContainsKey((int)cave.getInstanceId()), 600), "the cave did not load");
            UICave ui = (UICave)Grid.IslandEntityMap[(int)cave.getInstanceId()];

            CaveMenuScript menu = Production.Tap<CaveMenuScript>(ui);
            CaveMonsterEntry entry = menu.monsterGrid.GetComponentsInChildren<CaveMonsterEntry>().Single(e => e.ReferenceMonster.InstanceItem == mossback);
            Production.DragOnto(entry.dropSprite, menu.dropZone.gameObject);
            // The mission fades in with its begin button.
            Assert.True(Engine.RunUntil(() => menu.missionDetails.beginButton.gameObject.activeInHierarchy && menu.missionDetails.GetComponent<UIWidget>().alpha == 1, 600), "the mission's begin does not show");
            menu.missionDetails.beginButton.SendMessage("OnClick");
            GameStart.Frames(2);
            CaveResults results = Server.resultsCaveCollect(cave);
            Assert.Equal(530, results.recipeStatic.getDatabaseID());
            Assert.Equal(mossback.getInstanceId(), results.worldEntity.getInstanceId());

            Production.SpeedUpSelected();
            Production.TapGround();
            // The level reached shows its level-up popup once the island is free; the player closes it.
            Assert.True(Engine.RunUntil(() => UIManager.Instance.TopMenu()?.GetComponent<LevelUpMenuScript>() != null, 600), "no level-up popup shows");
            Social.Click(UIManager.Instance.TopMenu().transform, "Done");
            long coins = Player.getInventory().count(GameServerStateBase.CoinsID());
            CaveRewardMenuScript rewards = Production.Tap<CaveRewardMenuScript>(ui);
            Assert.NotEmpty(rewards.rewardGrid.GetComponentsInChildren<CaveCollectRewardScript>());
            Social.Click(rewards, "Collect");
            GameStart.Frames(2);

            Assert.Equal(coins + 50, Player.getInventory().count(GameServerStateBase.CoinsID()));
            Assert.Empty(cave.craftingQueue.internalQueuedItems());
        }

        static Grid Grid { get { return UnityEngine.Object.FindObjectOfType<Grid>(); } }

        /// <summary>
        /// Expeditions need the recipe's level (2), and the cave holds one expedition at a time;
        /// only the cave structure explores.
        /// </summary>
        [Theory]
        [InlineData("level 1", ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)]
        [InlineData("cave busy", ServerCommand.ValidationCode.INSUFFICIENT_CRAFTING_SLOTS)]
        [InlineData("not a cave", ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE)]
        public void ExploringIsRefused(string situation, ServerCommand.ValidationCode expected)
        {
            // The tutorial's Mossback gives 30 XP, so only a player who has not played it stays at
            // level 1 with the cave's 80.
            GameStart.Boot(atStart: situation == "level 1");
            Structure cave = BuyCave();
            if (situation != "level 1")
            {
                ReachLevel2();
            }
            if (situation == "cave busy")
            {
                Server.commandExecute(Server.exploreCave(cave, Owned(100)));
            }
            Entity explorer = situation == "not a cave" ? (Entity)Player.getInstanceItems().First(e => e.getEntityDatabaseID() == 303) : cave;
            Assert.Equal(expected, Validate(Server.exploreCave(explorer, Owned(101))));
        }
    }
}
