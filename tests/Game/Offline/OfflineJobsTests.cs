using System.Linq;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Offline jobs that ended early: the whirlpool's brews and tutorials.
    /// </summary>
    [Collection("Engine")]
    public class OfflineJobsTests
    {
        const int Core = 1, Plank = 20, Stone = 21, Rope = 22, Whirlpool = 309;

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
        /// A whirlpool on the island (bought, then the island shown again) and the two items in
        /// the inventory; a tap on it opens its menu.
        /// </summary>
        static WhirlpoolMenuScript OpenWhirlpool(int first, int second, out UIGameEntity ui)
        {
            GameStart.Boot();
            WorldEntity whirlpool = Server.specialExecute_v2(Prepared(Server.entityBuy_v2(Whirlpool, Core, 0, 16, 16, false)));
            Player.addItem(PlayerStateBase.InventoryType.Default, first, 1);
            Player.addItem(PlayerStateBase.InventoryType.Default, second, 1);
            GameStateManager.Instance.LoadIsland(Core);
            Grid grid = null;
            Assert.True(Engine.RunUntil(() => (grid = Object.FindObjectOfType<Grid>()) != null && grid.GridEntitiesLoaded && grid.IslandEntityMap.ContainsKey(whirlpool.getInstanceId()), 600), "the whirlpool did not load");
            ui = grid.IslandEntityMap[whirlpool.getInstanceId()];
            return Production.Tap<WhirlpoolMenuScript>(ui);
        }

        /// <summary>
        /// Brewed (sped up from the context bar), a tap on the whirlpool collects the brew.
        /// </summary>
        static void CollectBrew(UIGameEntity ui)
        {
            Production.Tap<MenuScript>(ui);
            Production.SpeedUpSelected();
            Production.TapGround();
            Production.Tap<MenuScript>(ui);
            Assert.Empty(((Structure)ui.InstanceItem).craftingQueue.internalQueuedItems());
        }

        /// <summary>
        /// The whirlpool's menu lists the inventory's items; two dragged onto it fill its
        /// drop points, its brew button (WhirlpoolMenuScript.Brew) queues the pair's recipe and closes
        /// the menu, and collecting the brew gives the recipe's result.
        /// </summary>
        [Fact]
        public void WhirlpoolBrewsTwoDroppedItemsIntoTheRecipesResult()
        {
            UIGameEntity ui;
            WhirlpoolMenuScript menu = OpenWhirlpool(Plank, Stone, out ui);
            foreach (int item in new[] { Plank, Stone })
            {
                VaultEntryScript entry = null;
                Assert.True(Engine.RunUntil(() => (entry = menu.inventoryGrid.GetComponentsInChildren<VaultEntryScript>().FirstOrDefault(e => e.EntityStatic.getDatabaseID() == item)) != null, 600), item + " is not listed");
                Production.DragOnto(entry.DraggableUIElement, menu.dropZone.gameObject);
            }

            menu.brewButton.SendMessage("OnClick");
            GameStart.Frames(2);
            Assert.Null(UIManager.Instance.TopMenu());
            Assert.Equal(550, ((Structure)ui.InstanceItem).craftingQueue.peek().recipeId);
            Assert.Equal(0, Count(Plank) + Count(Stone));

            CollectBrew(ui);
            Assert.Equal(1, Count(Rope));
        }

        /// <summary>
        /// The context bar's recipes button opens the recipe list over the menu, listing the
        /// whirlpool's catalogue recipes; a recipe's brew button (WhirlpoolRecipe.Brew) queues it.
        /// </summary>
        [Fact]
        public void WhirlpoolRecipeListBrewsARecipe()
        {
            UIGameEntity ui;
            OpenWhirlpool(Plank, Stone, out ui);
            Production.Press("ContextButton_Recipes");
            WhirlpoolRecipeList list = UIManager.Instance.TopMenu().GetComponent<WhirlpoolRecipeList>();
            WhirlpoolRecipe[] recipes = list.recipeGrid.GetComponentsInChildren<WhirlpoolRecipe>(true);
            Assert.Equal(2, recipes.Length);
            // Only the recipe whose items the player has (Plank and Stone: 550) can be brewed.
            Assert.Equal(new[] { true, false }, recipes.Select(r => r.brewButton.gameObject.activeSelf));

            recipes[0].brewButton.SendMessage("OnClick");
            GameStart.Frames(2);
            Assert.Equal(550, ((Structure)ui.InstanceItem).craftingQueue.peek().recipeId);
            CollectBrew(ui);
            Assert.Equal(1, Count(Rope));
        }

        /// <summary>
        /// A pair the whirlpool has no recipe for gives its two items back once the brew is done
        /// (GameCraftQueueAddPair, then the whirlpool's collect).
        /// </summary>
        [Fact]
        public void WhirlpoolGivesAPairWithoutRecipeBack()
        {
            GameStart.Boot();
            WorldEntity whirlpool = Server.specialExecute_v2(Prepared(Server.entityBuy_v2(Whirlpool, Core, 0, 16, 16, false)));
            Player.addItem(PlayerStateBase.InventoryType.Default, Stone, 1);
            Player.addItem(PlayerStateBase.InventoryType.Default, Rope, 1);

            Server.commandExecute(Prepared(Server.craftQueueAddPair(whirlpool, Server.getStaticData().getItemByID(Stone), Server.getStaticData().getItemByID(Rope))));
            Assert.Equal(0, Count(Stone) + Count(Rope));
            Assert.Equal(ServerCommand.ValidationCode.NO_ITEMS_FOUND, Server.commandValidate(Prepared(Server.craftQueueCollect(whirlpool))));
            Player.cheatTime += ((Structure)whirlpool).craftingQueue.peek().totalTime + 1;
            GameStart.Frames(2);
            GameCraftQueueCollect collect = Prepared(Server.craftQueueCollect(whirlpool));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(collect));
            Server.commandExecute(collect);

            Assert.Equal(1, Count(Stone));
            Assert.Equal(1, Count(Rope));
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

        /// <summary>
        /// A set whose next step's quest the player has not been given ends once the step before it
        /// is done, as a finished set does.
        /// </summary>
        [Fact]
        public void TutorialSetEndsWhenItsNextStepsQuestIsNotGivenYet()
        {
            GameStart.Boot(atStart: true);
            HUDScript hud = UIManager.Instance.hud;
            TutorialStatic notGiven = ScriptableObject.CreateInstance<TutorialStatic>();
            notGiven.TutorialQuest = Server.getStaticData().questList().Find(q => q.getDatabaseID() == 901);
            notGiven.TutorialScriptedPrefab = Placeholder.CreateGameObject("tutorial_step");
            TutorialSet set = ScriptableObject.CreateInstance<TutorialSet>();
            set.menuPrefab = hud.introTutorialSet.menuPrefab;
            set.tutorialSteps.Add(hud.introTutorialSet.tutorialSteps[0]);
            set.tutorialSteps.Add(notGiven);
            hud.LaunchTutorial(set);
            TutorialNoggin step = null;
            Assert.True(Engine.RunUntil(() => hud.Tutorial != null && (step = hud.Tutorial.GetComponentInChildren<TutorialNoggin>()) != null
                && step.Menu.bannerWindow.activeSelf && step.Menu.bannerLabel.text.Length > 0, 600), "the set's first step does not show");
            step.Menu.bannerNextButton.SendMessage("OnClick");

            Assert.True(Engine.RunUntil(() => hud.Tutorial == null, 300), "the set does not end");
            Assert.True(InputManager.Enabled);
        }
    }
}
