using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Job 17: teleporting a monster to another island through the Teleporter, with the calls
    /// TeleporterMenuScript and TeleportMonsterEntry make (addIsland for a new destination,
    /// teleportPrep) and the HUD's teleportCollect once the trip is done.
    /// </summary>
    [Collection("Engine")]
    public class AdventureTeleportTests
    {
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static long Coins { get { return Player.getInventory().count(GameServerStateBase.CoinsID()); } }

        static ServerCommand.ValidationCode Validate(ServerCommand command)
        {
            Server.applyOffer(command, Server.findBestOffer(command, false));
            return Server.commandValidate(command);
        }

        static void Execute(ServerCommand command)
        {
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Validate(command));
            Server.commandExecute(command);
        }

        /// <summary>
        /// Level 2 (the Teleporter's level), a Teleporter on the home island and Reed Island added.
        /// </summary>
        static Structure Setup()
        {
            GameStart.Boot();
            Player.addItem(PlayerStateBase.InventoryType.Default, GameServerStateBase.XPID(), 100);
            Server.checkPlayerLevel();
            GameEntityBuy buy = Server.entityBuy_v2(307, 1, 0, 16, 16, false);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Validate(buy));
            Structure teleporter = (Structure)Server.specialExecute_v2(buy);
            Assert.False(Player.hasIsland(2));
            long coins = Coins;
            Execute(Server.addIsland(2));
            Assert.True(Player.hasIsland(2));
            Assert.Equal(coins - 1000, Coins);
            return teleporter;
        }

        static Monster Owned(int databaseId)
        {
            return (Monster)Player.getInstanceItems().First(e => e.getEntityDatabaseID() == databaseId);
        }

        [Fact]
        public void AMonsterTravelsToReedIslandAndIsPlacedThere()
        {
            Structure teleporter = Setup();
            Monster mossback = Owned(100);
            long coins = Coins;

            Execute(Server.teleportPrep(teleporter, mossback, 2));
            Assert.Equal(coins - 200, Coins);
            Assert.Equal(3, mossback.getIslandDatabaseID());

            Player.cheatTime += 61;
            GameStart.Frames(1);
            Execute(Server.teleportCollect(teleporter, 2, 0, 3, 3, false));

            Assert.Equal(2, mossback.getIslandDatabaseID());
            Assert.Same(mossback, Player.findGridItem(2, 0, 3, 3));
            Assert.Empty(teleporter.craftingQueue.internalQueuedItems());
        }

        /// <summary>
        /// The home island takes no teleports, and a trip the player cannot pay for is reported as
        /// missing currency (the menu then offers to buy it with diamonds).
        /// </summary>
        [Theory]
        [InlineData(1, 5000, ServerCommand.ValidationCode.TRYING_TO_GO_TO_CORE_ISLAND)]
        [InlineData(2, 3900, ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)]
        public void TeleportingIsRefused(int island, long coinsToSpend, ServerCommand.ValidationCode expected)
        {
            Structure teleporter = Setup();
            Player.removeItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(GameServerStateBase.CoinsID(), System.Math.Min(coinsToSpend, Coins)));
            Assert.Equal(expected, Validate(Server.teleportPrep(teleporter, Owned(101), island)));
        }
    }
}
