using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Teleporting a monster to another island through the Teleporter. A tap on the
    /// teleporter opens its menu; the picked island is added and its monsters listed, and one
    /// dragged onto the teleporter and confirmed leaves (HandleTeleport). Once the trip is done,
    /// a tap on the teleporter plays the arrival transition, which loads the island; there the
    /// monster is placed by the context bar's confirm (the HUD's teleportCollect).
    /// </summary>
    [Collection("Engine")]
    public class AdventureTeleportTests
    {
        static GameServerState Server { get { return GameServerState.Instance; } }
        static PlayerState Player { get { return GameServerState.Instance.getActivePlayer(); } }

        static Grid Grid { get { return UnityEngine.Object.FindObjectOfType<Grid>(); } }

        static long Coins { get { return Player.getInventory().count(GameServerStateBase.CoinsID()); } }

        /// <summary>
        /// Level 2 (the Teleporter's level) and a Teleporter on the home island.
        /// </summary>
        static Structure BuyTeleporter()
        {
            GameStart.Boot();
            Player.addItem(PlayerStateBase.InventoryType.Default, GameServerStateBase.XPID(), 100);
            Server.checkPlayerLevel();
            GameEntityBuy buy = Server.entityBuy_v2(307, 1, 0, 16, 16, false);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Production.Offer(buy));
            return (Structure)Server.specialExecute_v2(buy);
        }

        static Monster Owned(int databaseId)
        {
            return (Monster)Player.getInstanceItems().First(e => e.getEntityDatabaseID() == databaseId);
        }

        [Fact]
        public void AMonsterTravelsToReedIslandAndIsPlacedThere()
        {
            Structure teleporter = BuyTeleporter();
            // The island is shown again with the teleporter on it.
            GameStateManager.Instance.LoadIsland(1);
            Assert.True(Engine.RunUntil(() => Grid != null && Grid.GridEntitiesLoaded && Grid.IslandEntityMap.ContainsKey((int)teleporter.getInstanceId()), 600), "the teleporter did not load");
            UIGameEntity ui = Grid.IslandEntityMap[(int)teleporter.getInstanceId()];
            TeleporterMenuScript menu = Production.Tap<TeleporterMenuScript>(ui);

            Assert.False(Player.hasIsland(2));
            long coins = Coins;
            menu.GetComponentsInChildren<TeleportIslandEntry>(true).First(e => e.IslandStatic.getDatabaseID() == 2).SendMessage("OnClick");
            Assert.True(Player.hasIsland(2));
            Assert.Equal(coins - 1000, Coins);

            Monster mossback = Owned(100);
            TeleportMonsterEntry entry = menu.GetComponentsInChildren<TeleportMonsterEntry>(true).Single(e => e.Monster == mossback);
            Production.DragOnto(entry.DraggableUIElement, ui.gameObject);
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(2);
            Assert.Equal(coins - 1200, Coins);
            Assert.Equal(3, mossback.getIslandDatabaseID());

            Player.cheatTime += 61;
            GameStart.Frames(1);
            // The level reached shows its level-up popup once the island is free; the player closes it.
            Assert.True(Engine.RunUntil(() => UIManager.Instance.TopMenu()?.GetComponent<LevelUpMenuScript>() != null, 600), "no level-up popup shows");
            Social.Click(UIManager.Instance.TopMenu().transform, "Done");
            Production.Tap<MenuScript>(ui);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<TeleporterTransition>() == null && Grid != null && Grid.MovingEntity != null, 600), "the transition did not bring the monster to the island");
            Assert.Equal(2, GameStateManager.Instance.GetCurrentIsland().getDatabaseID());
            Production.Press("ContextButton_Confirm");

            Assert.Equal(2, mossback.getIslandDatabaseID());
            Assert.Same(mossback, Player.findGridItem(2, 0, 5, 5));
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
            Structure teleporter = BuyTeleporter();
            Production.Execute(Server.addIsland(2));
            Player.removeItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(GameServerStateBase.CoinsID(), System.Math.Min(coinsToSpend, Coins)));
            Assert.Equal(expected, Production.Offer(Server.teleportPrep(teleporter, Owned(101), island)));
        }
    }
}
