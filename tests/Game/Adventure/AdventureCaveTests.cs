using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Job 16: caves. A monster is sent exploring (the GameServerState.exploreCave call that
    /// UICave.BeginMission makes) and the finds are collected (the craftQueueCollect call of
    /// UICave.ForceCollectRewards). The island shows a bought cave through its structure prefab,
    /// which the project does not hold, so the blank stand-in carries no UICave.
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

            GameExploreCave explore = Server.exploreCave(cave, mossback);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Validate(explore));
            Server.commandExecute(explore);
            CaveResults results = Server.resultsCaveCollect(cave);
            Assert.Equal(530, results.recipeStatic.getDatabaseID());
            Assert.Equal(mossback.getInstanceId(), results.worldEntity.getInstanceId());

            Player.cheatTime += 61;
            GameStart.Frames(1);
            long coins = Player.getInventory().count(GameServerStateBase.CoinsID());
            GameCraftQueueCollect collect = Server.craftQueueCollect(cave);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Validate(collect));
            var rewards = Server.commandReward(collect).ToList();
            Server.commandExecute(collect);

            Assert.Contains(rewards, r => r.getDatabaseID() == GameServerStateBase.CoinsID() && r.getCount() == 50);
            Assert.Equal(coins + 50, Player.getInventory().count(GameServerStateBase.CoinsID()));
            Assert.Empty(cave.craftingQueue.internalQueuedItems());
        }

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
            GameStart.Boot();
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
