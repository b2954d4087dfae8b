using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Offline jobs that ended early: the whirlpool's brews, crystals and tutorials.
    /// </summary>
    [Collection("Engine")]
    public class OfflineJobsTests
    {
        const int Core = 1, Plank = 20, Stone = 21, Rope = 22, Whirlpool = 309, CrystalTree = 312;

        static GameServerState Server
        {
            get { return GameServerState.Instance; }
        }

        static PlayerState Player
        {
            get { return GameServerState.Instance.getActivePlayer(); }
        }

        static long Count(int id)
        {
            return Player.getInventory().count(id);
        }

        static T Prepared<T>(T command) where T : ServerCommand
        {
            Server.applyOffer(command, Server.findBestOffer(command, false));
            return command;
        }

        // ---- 21 whirlpool ----

        /// <summary>
        /// A pair the whirlpool has a recipe for brews that recipe's reward; any other pair gives
        /// its two items back once the brew is done (GameCraftQueueAddPair, then the whirlpool's
        /// collect, as UIStructure.Select runs it).
        /// </summary>
        [Theory]
        [InlineData(Plank, Stone, Rope)]
        [InlineData(Stone, Rope, 0)]
        public void WhirlpoolBrewsThePairsRecipeOrGivesThePairBack(int first, int second, int brewed)
        {
            GameStart.Boot();
            WorldEntity whirlpool = Server.specialExecute_v2(Prepared(Server.entityBuy_v2(Whirlpool, Core, 0, 16, 16, false)));
            Player.addItem(PlayerStateBase.InventoryType.Default, first, 1);
            Player.addItem(PlayerStateBase.InventoryType.Default, second, 1);

            GameCraftQueueAddPair brew = Prepared(Server.craftQueueAddPair(whirlpool, Server.getStaticData().getItemByID(first), Server.getStaticData().getItemByID(second)));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(brew));
            Server.commandExecute(brew);
            Assert.Equal(0, Count(first) + Count(second));
            Assert.Equal(ServerCommand.ValidationCode.NO_ITEMS_FOUND, Server.commandValidate(Prepared(Server.craftQueueCollect(whirlpool))));

            Player.cheatTime += ((Structure)whirlpool).craftingQueue.peek().totalTime + 1;
            GameStart.Frames(2);
            GameCraftQueueCollect collect = Prepared(Server.craftQueueCollect(whirlpool));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(collect));
            Server.commandExecute(collect);

            if (brewed != 0)
            {
                Assert.Equal(1, Count(brewed));
                Assert.Equal(0, Count(first) + Count(second));
            }
            else
            {
                Assert.Equal(1, Count(first));
                Assert.Equal(1, Count(second));
            }
        }

        // ---- 20 crystals ----

        /// <summary>
        /// The crystal tree's forced spawn (UICrystalSpawner: the spawn command, then the crystal
        /// at the fixed placement of the island's placements) puts the island's crystal on the
        /// core island; a tap on it (UIHiddenObject, HiddenObjectState.CollectCrystal) collects it.
        /// </summary>
        [Fact]
        public void ForcedCrystalSpawnsAtTheFixedPlacementAndIsCollected()
        {
            GameStart.Boot();
            Structure tree = (Structure)Server.getIslandItems(Core).First(e => e.getEntityDatabaseID() == CrystalTree);
            IslandStatic island = Server.getStaticData().island(Core);
            HiddenObjectState crystals = Server.getPlayerHiddenObjectState();
            int crystalId = Player.getIslandByID(Core).getGridByID(0).getStaticData().crystalRecipe.getRewards()[0].getDatabaseID();

            GameHiddenObjForceSpawn spawn = Server.hiddenObjSpawn(Core, tree);
            Assert.True(Server.isValidCommand(spawn, false));
            Server.commandExecute(spawn);
            var placements = crystals.getValidCrystalPlacements(island, tree.getGridId(), null);
            Assert.True(placements.Count > 10, placements.Count + " placements");
            crystals.SpawnCrystal(island, Server.getPlayerLevel(), Server.getTime(), tree.getGridId(), placements[10], null);
            HiddenObject crystal = crystals.ActiveHiddenObjects.Last();
            Assert.Equal(crystalId, crystal.staticData.getDatabaseID());
            long before = Count(crystalId);

            Assert.True(crystals.CollectCrystal(crystal, Server.getTime(), tree));

            Assert.Equal(before + 1, Count(crystalId));
            Assert.DoesNotContain(crystal, crystals.ActiveHiddenObjects);
        }

        // ---- 26 tutorials ----

        /// <summary>
        /// A set whose quest the player has not been given plays nothing and gives the player's
        /// input back at once, instead of waiting for the quest with input off.
        /// </summary>
        [Fact]
        public void TutorialSetWithAQuestNotGivenYetEndsAndGivesInputBack()
        {
            GameStart.Boot();
            QuestStatic notGiven = Server.getStaticData().questList().Find(q => q.getDatabaseID() == 901);
            Assert.Null(Server.getQuest(notGiven.ID));
            TutorialStatic step = ScriptableObject.CreateInstance<TutorialStatic>();
            step.TutorialQuest = notGiven;
            step.TutorialScriptedPrefab = Placeholder.CreateGameObject("tutorial_step");
            TutorialSet set = ScriptableObject.CreateInstance<TutorialSet>();
            set.tutorialSteps.Add(step);

            UIManager.Instance.hud.LaunchTutorial(set);
            GameStart.Frames(5);

            Assert.True(InputManager.Enabled);
            Assert.Null(Server.getQuestManager().CurrentTutorial);
            Assert.Null(Object.FindObjectOfType<TutorialBase>());
        }
    }
}
