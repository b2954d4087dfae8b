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
    /// What the production screens share: the island's objects, the player's counts, and the
    /// game clock, which is the wall clock (SystemTime); timed work is finished with the game's
    /// own speed-up and then collected once the clock has moved on.
    /// </summary>
    static class Production
    {
        public const int Coins = 1, Diamonds = 2, XP = 3, Plank = 20, Stone = 21, Rope = 22;
        public const int Castle = 300, Nest = 301, Nursery = 302, Workshop = 303, Mossback = 100, Puffwing = 101;

        public static GameServerState Game
        {
            get { return GameServerState.Instance; }
        }

        /// <summary>
        /// Starts the game and waits until the island's objects stand on the grid.
        /// </summary>
        public static Grid Boot()
        {
            GameStart.Boot();
            Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
            return Object.FindObjectOfType<Grid>();
        }

        /// <summary>
        /// The in-world object of the first catalogue entity of that id on the home island.
        /// </summary>
        public static UIGameEntity OnGrid(int databaseId)
        {
            Grid grid = Object.FindObjectOfType<Grid>();
            return grid.IslandEntityMap[(int)Game.getIslandItems(1).First(e => e.getEntityDatabaseID() == databaseId).getInstanceId()];
        }

        /// <summary>
        /// A finger's tap on the in-world object at its screen point; returns the top menu's T.
        /// The finger comes down once the camera's glide has ended, a frame after the island's
        /// entities have loaded (an island shown anew then launches its tutorial check, which drops
        /// a press begun meanwhile).
        /// </summary>
        public static T Tap<T>(UIGameEntity entity) where T : Component
        {
            Assert.True(Engine.RunUntil(() => entity.Grid.GridEntitiesLoaded && !Camera.main.GetComponent<CameraScroller>().IsMoving, 600), "the island does not come to rest");
            GameStart.Frames(1);
            Vector3 at = Camera.main.WorldToScreenPoint(entity.transform.position);
            Input.SetTouch(new Vector2(at.x, at.y));
            GameStart.Frames(1);
            Input.SetTouch(null);
            GameStart.Frames(2);
            GameObject top = UIManager.Instance.TopMenu();
            return top != null ? top.GetComponent<T>() : null;
        }

        /// <summary>
        /// A finger's tap on the island where nothing stands (no entity, no widget): the grid
        /// deselects its entity.
        /// </summary>
        public static void TapGround()
        {
            Vector2 at = Enumerable.Range(1, 9).SelectMany(i => Enumerable.Range(1, 9).Select(j => new Vector2(Screen.width * i / 10f, Screen.height * j / 10f)))
                .First(p => !UICamera.Raycast(p) && GameObjectSelection.SelectAt(p, GameObjectSelection.SelectionType.ALL) == null);
            Input.SetTouch(at);
            GameStart.Frames(1);
            Input.SetTouch(null);
            GameStart.Frames(2);
            Assert.Null(Object.FindObjectOfType<Grid>().SelectedEntity);
        }

        /// <summary>
        /// A tap on the context bar's button (NGUI sends it OnClick) once the bar shows it enabled.
        /// </summary>
        public static void Press(string button)
        {
            ContextBarScript bar = UIManager.Instance.hud.contextbar_;
            Assert.True(Engine.RunUntil(() => bar.GetButtonObject(button) != null && !bar.Tweening() && bar.ButtonDictionary[button].Enabled, 100000), button + " is not on the context bar");
            bar.GetButtonObject(button).SendMessage("OnClick");
            GameStart.Frames(2);
        }

        /// <summary>
        /// The context bar's speed-up on the selected entity, paid in the popup with diamonds;
        /// then the clock passes the end. Returns the diamonds.
        /// </summary>
        public static long SpeedUpSelected()
        {
            long diamonds = Count(Diamonds);
            Press("ContextButton_SpeedUp");
            Social.Click(UIManager.Instance.TopMenu().transform, "UseDiamonds");
            GameStart.Frames(2);
            ClockPassesASecond();
            return diamonds - Count(Diamonds);
        }

        /// <summary>
        /// A finger drags the moving entity onto a cell of its chunk: pressed on a part of it that
        /// nothing stands in front of, held at the screen's edge while the camera pans (as the grid
        /// pans it for a drag there) until the cell shows inside the edges, moved onto the cell (the
        /// grid's overlay checks it, enabling the context bar's confirm) and lifted.
        /// </summary>
        public static void DragMovingTo(Grid grid, int x, int y)
        {
            Assert.True(Engine.RunUntil(() => grid.MovingEntity != null && !Camera.main.GetComponent<CameraScroller>().IsMoving, 600), "the camera does not come to rest on the moving entity");
            GameObject moving = grid.MovingEntity;
            Transform chunk = moving.transform.parent;
            Bounds box = moving.GetComponent<BoxCollider>().bounds;
            Vector3 press = new[] { 0f, 0.4f, -0.4f }.SelectMany(dx => new[] { 0f, 0.4f, -0.4f }.Select(dz => Camera.main.WorldToScreenPoint(box.center + Vector3.Scale(box.size, new Vector3(dx, 0, dz)))))
                .FirstOrDefault(at => GameObjectSelection.SelectAt(at, GameObjectSelection.SelectionType.ALL) == moving);
            Assert.True(press != Vector3.zero, "the moving entity is covered");
            Input.SetTouch(new Vector2(press.x, press.y));
            GameStart.Frames(2);
            Rect inside = new Rect(Screen.width * 0.25f, Screen.height * 0.4f, Screen.width * 0.5f, Screen.height * 0.2f);
            Vector3 at = Vector3.zero;
            for (int i = 0; i < 600 && !inside.Contains(at = Camera.main.WorldToScreenPoint(chunk.TransformPoint(new Vector3((x + 0.5f) * grid.tileWidth, 0, (y + 0.5f) * grid.tileHeight)))); i++)
            {
                Input.SetTouch(new Vector2(Mathf.Clamp(at.x, 1, Screen.width - 1), Mathf.Clamp(at.y, 1, Screen.height - 1)));
                GameStart.Frames(1);
            }
            Input.SetTouch(new Vector2(at.x, at.y));
            GameStart.Frames(1);
            Input.SetTouch(null);
            GameStart.Frames(2);
            Assert.Equal(new Vector2(x, y), new Vector2(moving.transform.localPosition.x, moving.transform.localPosition.z));
        }

        /// <summary>
        /// A finger drags a list entry's icon onto a drop zone (a widget, or an in-world object at
        /// its screen point) and lets go: NGUI sends it OnPress, OnDrag with each move (the first
        /// one down, out of its list) and OnPress on release (the stand-in's NGUI sends widgets no
        /// touch events, so they are sent here).
        /// </summary>
        public static void DragOnto(DraggableUIElement icon, GameObject zone)
        {
            Assert.True(Engine.RunUntil(() => !Camera.main.GetComponent<CameraScroller>().IsMoving && !icon.PositionTween.enabled, 600), "the island or the icon does not come to rest");
            Vector2 from = UICamera.mainCamera.WorldToScreenPoint(icon.transform.position);
            Vector2 to = NGUITools.FindCameraForLayer(zone.layer).WorldToScreenPoint(zone.transform.position);
            Input.SetTouch(from);
            GameStart.Frames(1);
            icon.SendMessage("OnPress", true);
            foreach (Vector2 at in new[] { from + new Vector2(0, -1), (from + to) * 0.5f, to })
            {
                Vector2 last = Input.mousePosition;
                Input.SetTouch(at);
                GameStart.Frames(1);
                icon.SendMessage("OnDrag", at - last);
            }
            Input.SetTouch(null);
            GameStart.Frames(1);
            icon.SendMessage("OnPress", false);
            GameStart.Frames(2);
        }
        public static long Count(int item)
        {
            return Game.getPlayerInventory().count(item);
        }

        public static T Find<T>(int databaseId) where T : WorldEntity
        {
            return (T)Game.getIslandItems(1).First(e => e.getEntityDatabaseID() == databaseId);
        }

        public static RecipeStatic Recipe(int id)
        {
            return Game.getStaticData().recipe(id);
        }

        /// <summary>
        /// As the screens do: the best offer is applied, then the command validated.
        /// </summary>
        public static ServerCommand.ValidationCode Offer(ServerCommand command)
        {
            Game.applyOffer(command, Game.findBestOffer(command, false));
            return Game.commandValidate(command);
        }

        /// <summary>
        /// Validates with the best offer and executes; returns the diamonds it cost.
        /// </summary>
        public static long Execute(ServerCommand command)
        {
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Offer(command));
            long diamonds = Count(Diamonds);
            Game.commandExecute(command);
            GameStart.Frames(1);
            return diamonds - Count(Diamonds);
        }

        /// <summary>
        /// Speeds up each structure's current work with diamonds (UIGameEntity.SpeedUpStructure),
        /// then runs frames until the game clock has passed its end, so it can be collected.
        /// </summary>
        public static long SpeedUp(params WorldEntity[] entities)
        {
            long spent = 0;
            foreach (WorldEntity entity in entities)
            {
                spent += Execute(Game.structureSpeedup(entity, 0));
            }
            ClockPassesASecond();
            return spent;
        }

        /// <summary>
        /// A sped-up item ends exactly now and is collectable once the clock is a second further.
        /// </summary>
        public static void ClockPassesASecond()
        {
            long start = Game.getTime().getLong();
            Assert.True(Engine.RunUntil(() => Game.getTime().getLong() - start > 1000, 100000));
        }
    }

    [Collection("Engine")]
    public class ProductionOrderTests
    {
        /// <summary>
        /// The order menu shows the monster's order; one of its goods dragged onto the monster
        /// completes it (MonsterOrderMenuScript.CompleteOrder), and as the goods are missing the
        /// buy-materials popup buys them with diamonds (AutoCompleteOrder). Returns the order's XP.
        /// </summary>
        static long CompleteBuyingMissing(MonsterOrderMenuScript menu, Monster monster)
        {
            Quest order = Production.Game.getOrder(monster);
            long xpReward = order.getStaticQuest().rewards.Where(GameServerState.isXP).Sum(r => r.getCount());
            long coinReward = order.getStaticQuest().rewards.Where(GameServerState.isCoins).Sum(r => r.getCount());
            long coins = Production.Count(Production.Coins);
            long diamonds = Production.Count(Production.Diamonds);
            int wanted = (int)order.getStaticQuest().goals.get(0).value;
            OrderRequirementEntry entry = null;
            Assert.True(Engine.RunUntil(() => (entry = menu.grid.GetComponentsInChildren<OrderRequirementEntry>().FirstOrDefault(e => e.EntityStatic.getDatabaseID() == wanted)) != null, 600), "the order's goods are not shown");

            Production.DragOnto(entry.DraggableUIElement, menu.dropZone.gameObject);
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(2);

            Assert.True(Production.Count(Production.Diamonds) < diamonds);
            Assert.Equal(coins + coinReward, Production.Count(Production.Coins));
            Assert.NotEqual(order.getStaticQuest().getDatabaseID(), Production.Game.getOrder(monster).getStaticQuest().getDatabaseID());
            return xpReward;
        }

        /// <summary>
        /// A tap on a monster opens its order menu and shows its level bar; orders completed
        /// there (each next one shown as it comes) level the monster, its bar counting up.
        /// </summary>
        [Fact]
        public void CompletedOrdersLevelTheMonster()
        {
            Production.Boot();
            UIMonster ui = (UIMonster)Production.OnGrid(Production.Mossback);
            Monster monster = (Monster)ui.InstanceItem;
            MonsterOrderMenuScript menu = Production.Tap<MonsterOrderMenuScript>(ui);
            MonsterLevelBar bar = Object.FindObjectsOfType<MonsterLevelBar>().Single(b => b.gameObject.activeInHierarchy);
            Assert.Equal("1", bar.levelLabel.text);
            int needed = monster.nextLevel();
            long xp = 0;
            for (int i = 0; i < 5 && monster.getLevel() == 1; i++)
            {
                xp += CompleteBuyingMissing(menu, monster);
            }
            Assert.Equal(2, monster.getLevel());
            Assert.Equal(xp - needed, monster.getXP());
            Assert.True(Engine.RunUntil(() => bar.levelLabel.text == "2", 100000), "the level bar shows " + bar.levelLabel.text);
        }

        [Fact]
        public void BoughtGoodsAreHandedOverOnComplete()
        {
            GameStart.Boot();
            Monster monster = Production.Find<Monster>(Production.Puffwing);
            QuestGoalBase goal = Production.Game.getOrder(monster).getStaticQuest().goals.get(0);

            // The older buy-missing command puts the goods in the inventory for diamonds.
#pragma warning disable 618
            long price = Production.Execute(new GameOrderBuyMissing(Production.Game.getTime(), monster.getInstanceId()));
#pragma warning restore 618
            Assert.True(price > 0);
            Assert.Equal(goal.count.count, Production.Count((int)goal.value));

            Production.Execute(Production.Game.orderComplete(monster));
            Assert.Equal(0, Production.Count((int)goal.value));
            Assert.True(monster.getXP() > 0);
        }

        [Fact]
        public void CancelledOrderComesBackAfterTheTimerOrASpeedUp()
        {
            Production.Boot();
            UIMonster ui = (UIMonster)Production.OnGrid(Production.Mossback);
            Monster monster = (Monster)ui.InstanceItem;
            int old = Production.Game.getOrder(monster).getStaticQuest().getDatabaseID();

            // With the order menu open, the context bar's new order (UIMonster.RequestNewOrder)
            // cancels it; the new one waits monsterOrderTimer.
            Production.Tap<MonsterOrderMenuScript>(ui);
            Production.Press("ContextButton_ResetOrder");
            Quest next = Production.Game.getOrder(monster);
            Assert.NotEqual(old, next.getStaticQuest().getDatabaseID());
            Assert.False(next.timer.isActiveAt(Production.Game.getTime()));
            Assert.Equal(ServerCommand.ValidationCode.QUEST_INACTIVE, Production.Offer(Production.Game.orderComplete(monster)));

            // The context bar's speed-up, a moment under 30 minutes left: 1 diamond plus 1 per
            // full 15 minutes.
            Assert.Equal(2, Production.SpeedUpSelected());
            Assert.True(Production.Game.getOrder(monster).timer.isActiveAt(Production.Game.getTime()));
            Assert.Equal(ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET, Production.Offer(Production.Game.orderComplete(monster)));

            // The order menu's cancel (MonsterOrderMenuScript.CancelOrder) gives yet another order.
            int cancelled = Production.Game.getOrder(monster).getStaticQuest().getDatabaseID();
            Social.Click(UIManager.Instance.TopMenu().transform, "Cancel");
            Assert.NotEqual(cancelled, Production.Game.getOrder(monster).getStaticQuest().getDatabaseID());
        }

        [Fact]
        public void OrdersOnlyForThingsThatHaveThem()
        {
            GameStart.Boot();
            // A structure has no order to cancel; the menu shows the validation error.
            Assert.False(Production.Game.isValidCommand(Production.Game.orderCancel(Production.Find<Structure>(Production.Nest)), true));
            NotificationScript note = UIManager.Instance.TopMenu().GetComponent<NotificationScript>();
            Assert.Equal(SOLVEDEXLocalization.Instance.getString("ERROR_QUEST_INVALID"), note.notificationText_.text);
            // Requesting a new order is for airships only.
            Assert.Equal(ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE,
                Production.Offer(new GameOrderRequestOrder(Production.Game.getTime(), Production.Find<Monster>(Production.Mossback).getInstanceId())));
        }
    }

    [Collection("Engine")]
    public class ProductionBreedingTests
    {
        /// <summary>
        /// A tap on the nest opens the breeding menu listing the island's monsters; both
        /// are dragged onto the nest and bred. Sped up, a tap collects the egg into the nursery;
        /// sped up, a tap on the nursery opens the hatch menu, whose place button puts the baby
        /// on the grid where the context bar's confirm drops it.
        /// </summary>
        [Fact]
        public void BreedCollectEggAndHatch()
        {
            Grid grid = Production.Boot();
            UIGameEntity nest = Production.OnGrid(Production.Nest);
            UIGameEntity nursery = Production.OnGrid(Production.Nursery);

            BreedingMenuScript breeding = Production.Tap<BreedingMenuScript>(nest);
            BreedingEntry[] entries = breeding.grid.GetComponentsInChildren<BreedingEntry>();
            // The island's two Mossbacks (one from the tutorial) and its Puffwing; one of each is bred.
            Assert.Equal(new[] { Production.Mossback, Production.Mossback, Production.Puffwing }, entries.Select(e => e.ReferenceMonster.EntityId).OrderBy(id => id));
            foreach (BreedingEntry entry in entries.GroupBy(e => e.ReferenceMonster.EntityId).Select(g => g.First()))
            {
                Production.DragOnto(entry.dropSprite, breeding.dropZone.gameObject);
            }
            breeding.breedingButton.SendMessage("OnClick");
            GameStart.Frames(2);
            Structure nestItem = (Structure)nest.InstanceItem;
            Assert.Single(nestItem.craftingQueue.internalQueuedItems());
            Assert.Null(UIManager.Instance.TopMenu());

            Assert.Equal(1, Production.SpeedUpSelected());
            long xp = Production.Count(Production.XP);
            Production.TapGround();
            Production.Tap<MenuScript>(nest);
            Assert.Empty(nestItem.craftingQueue.internalQueuedItems());
            Structure nurseryItem = (Structure)nursery.InstanceItem;
            Assert.Single(nurseryItem.craftingQueue.internalQueuedItems());
            Assert.Equal(xp + 1, Production.Count(Production.XP));
            int baby = Recipe(nurseryItem.craftingQueue.peek().recipeId).getRewards()[0].getDatabaseID();

            Production.Tap<MenuScript>(nursery);
            Production.SpeedUpSelected();
            Production.TapGround();
            HatchMonsterMenuScript hatch = Production.Tap<HatchMonsterMenuScript>(nursery);
            Assert.Same(nursery, hatch.target);
            List<Monster> monsters = Production.Game.getIslandItems(1).OfType<Monster>().ToList();
            hatch.placeButton.SendMessage("OnClick");
            GameStart.Frames(3);
            Production.DragMovingTo(grid, 16, 16);
            Production.Press("ContextButton_Confirm");
            GameStart.Frames(3);

            Monster born = Production.Game.getIslandItems(1).OfType<Monster>().Except(monsters).Single();
            Assert.Equal(baby, born.getEntityDatabaseID());
            Assert.Equal(16, born.getX());
            Assert.Same(born, grid.IslandEntityMap[(int)born.getInstanceId()].InstanceItem);
            Assert.NotNull(Production.Game.getOrder(born));
            Assert.Empty(nurseryItem.craftingQueue.internalQueuedItems());
        }

        static RecipeStatic Recipe(int id)
        {
            return Production.Recipe(id);
        }

        [Fact]
        public void ReadyEggWaitsForRoomOrIsSold()
        {
            Production.Boot();
            Structure nest = Production.Find<Structure>(Production.Nest);
            Structure nursery = Production.Find<Structure>(Production.Nursery);
            Monster mossback = Production.Find<Monster>(Production.Mossback);
            Monster puffwing = Production.Find<Monster>(Production.Puffwing);
            Assert.Equal(ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE, Production.Offer(Production.Game.breederBreed(nursery, mossback, puffwing)));
            Production.Execute(Production.Game.breederBreed(nest, mossback, puffwing));
            Production.SpeedUp(nest);
            Production.Execute(Production.Game.breederCollect(nest, nursery));
            Production.Execute(Production.Game.breederBreed(nest, mossback, puffwing));
            Production.SpeedUp(nest, nursery);
            // The nursery's one slot holds the first egg; UIBreedingGround shows NOTIFICATION_NURSERY_FULL.
            Assert.Equal(ServerCommand.ValidationCode.INSUFFICIENT_CRAFTING_SLOTS, Production.Offer(Production.Game.breederCollect(nest, nursery)));
            // The castle stands at (2,2).
            Assert.Equal(ServerCommand.ValidationCode.INVALID_GRID_SPACE, Production.Offer(Production.Game.hatcherCollect(nursery, 0, 2, 2)));

            // The hatch menu's sell, confirmed, sells the hatched monster for coins instead.
            GameCraftQueueSell sell = Production.Game.craftQueueSell(nursery);
            Production.Offer(sell);
            long value = Production.Game.commandReward(sell)[0].getCount();
            long coins = Production.Count(Production.Coins);
            int monsters = Production.Game.getIslandItems(1).OfType<Monster>().Count();
            Production.Tap<HatchMonsterMenuScript>(Production.OnGrid(Production.Nursery)).sellButton.SendMessage("OnClick");
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(2);
            Assert.Equal(coins + value, Production.Count(Production.Coins));
            Assert.Empty(nursery.craftingQueue.internalQueuedItems());
            Assert.Equal(monsters, Production.Game.getIslandItems(1).OfType<Monster>().Count());
        }
    }

    [Collection("Engine")]
    public class ProductionCraftingTests
    {
        /// <summary>
        /// A tap on the workshop opens its menu listing the catalogue's recipes; the Plank
        /// recipe dragged onto the next open queue slot is queued for its coins, and the Rope
        /// behind it is cancelled from its slot's cancel popup. The menu's speed-up pays one
        /// diamond in its popup; a tap on the workshop then collects the Plank.
        /// </summary>
        [Fact]
        public void QueueCancelSpeedUpAndCollect()
        {
            Production.Boot();
            UIGameEntity workshop = Production.OnGrid(Production.Workshop);
            Structure item = (Structure)workshop.InstanceItem;
            long coins = Production.Count(Production.Coins);

            MenuConstructorScript menu = Production.Tap<MenuConstructorScript>(workshop);
            Assert.Equal("Items", menu.categoryWidget.title.text);
            BladeEntryRecipe[] recipes = menu.recipeList.grid.GetComponentsInChildren<BladeEntryRecipe>();
            Assert.Contains(recipes, r => r.RecipeStatic.getDatabaseID() == 500);
            QueueSlotScript[] slots = menu.queueScript.grid.GetComponentsInChildren<QueueSlotScript>(true);
            Assert.Equal(4, slots.Length);
            Production.DragOnto(recipes.Single(r => r.RecipeStatic.getDatabaseID() == 500).DraggableUIElement, slots[0].gameObject);
            Assert.Equal(coins - 10, Production.Count(Production.Coins));
            // The speed-up's popup stays open in the craft's first second too; its cancel closes it.
            Social.Click(menu, "SpeedUp");
            GameStart.Frames(2);
            Social.Click(UIManager.Instance.TopMenu().GetComponent<SpeedupConfirmationScript>(), "Cancel");
            GameStart.Frames(2);
            Production.DragOnto(recipes.Single(r => r.RecipeStatic.getDatabaseID() == 501).DraggableUIElement, slots[1].gameObject);
            Assert.Equal(new[] { 500, 501 }, item.craftingQueue.internalQueuedItems().Select(q => q.recipeId));

            slots[1].cancelButton.SendMessage("OnClick");
            CraftCancellationConfirmationScript cancel = UIManager.Instance.TopMenu().GetComponent<CraftCancellationConfirmationScript>();
            Assert.Same(slots[1], cancel.QueueSlot);
            GameStart.Frames(2);
            cancel.GetComponentInChildren<UIButton>().SendMessage("OnClick");
            GameStart.Frames(2);
            Assert.Equal(500, item.craftingQueue.internalQueuedItems().Single().recipeId);
            Assert.Equal(coins - 25, Production.Count(Production.Coins));

            long diamonds = Production.Count(Production.Diamonds);
            Social.Click(menu, "SpeedUp");
            Social.Click(UIManager.Instance.TopMenu().transform, "UseDiamonds");
            GameStart.Frames(2);
            Assert.Equal(diamonds - 1, Production.Count(Production.Diamonds));
            Production.ClockPassesASecond();
            long xp = Production.Count(Production.XP);
            Production.TapGround();
            Production.Tap<MenuScript>(workshop);
            Assert.Equal(1, Production.Count(Production.Plank));
            Assert.Equal(xp + 1, Production.Count(Production.XP));
            Assert.Empty(item.craftingQueue.internalQueuedItems());
        }

        [Fact]
        public void FullQueueAndCancelWithoutRefund()
        {
            GameStart.Boot();
            Structure workshop = Production.Find<Structure>(Production.Workshop);
            long coins = Production.Count(Production.Coins);
            Production.Execute(Production.Game.craftQueueAdd(workshop, Production.Recipe(500)));
            Production.Execute(Production.Game.craftQueueAdd(workshop, Production.Recipe(501)));
            Assert.Equal(ServerCommand.ValidationCode.INSUFFICIENT_CRAFTING_SLOTS, Production.Offer(Production.Game.craftQueueAdd(workshop, Production.Recipe(500))));

            // ConstructorQueueScript.qss_OnCancelCraftingRequested for the second slot.
            Production.Execute(Production.Game.craftQueueCancel(workshop, 1));
            Assert.Equal(500, workshop.craftingQueue.internalQueuedItems().Single().recipeId);
            Assert.Equal(coins - 25, Production.Count(Production.Coins));
            Assert.Equal(ServerCommand.ValidationCode.NO_ITEMS_FOUND, Production.Offer(Production.Game.craftQueueCancel(workshop, 1)));
        }

        [Fact]
        public void MissingMaterialsAreBoughtWithDiamonds()
        {
            GameStart.Boot();
            Structure workshop = Production.Find<Structure>(Production.Workshop);
            // Rope needs a Plank the player does not have.
            GameCraftQueueAdd rope = Production.Game.craftQueueAdd(workshop, Production.Recipe(502));
            Assert.Equal(ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET, Production.Offer(rope));
            long price = Production.Game.entityDiamondCost(Production.Game.getStaticData().getItemByID(Production.Plank), 1);
            Assert.True(price > 0);
            Assert.Equal(price, Production.Execute(Production.Game.diamondBuyMissing(rope)));
            Assert.Equal(502, workshop.craftingQueue.peek().recipeId);
            Assert.Equal(0, Production.Count(Production.Plank));

            // The older command only buys the materials.
#pragma warning disable 618
            Assert.Equal(price, Production.Execute(new GameCraftBuyMissing(Production.Game.getTime(), 502)));
#pragma warning restore 618
            Assert.Equal(1, Production.Count(Production.Plank));
        }

        [Fact]
        public void ExtraSlotCostsDiamondsUpToTheMaximum()
        {
            Production.Boot();
            Structure workshop = Production.Find<Structure>(Production.Workshop);
            MenuConstructorScript menu = Production.Tap<MenuConstructorScript>(Production.OnGrid(Production.Workshop));
            ConstructorQueueScript queue = menu.queueScript;
            // The locked slot's unlock button, confirmed in its popup, buys a slot for the diamonds
            // it shows; the next slot then offers its unlock.
            for (int slots = 3; slots <= 4; slots++)
            {
                GameStructureAddSlot add = Production.Game.structureAddSlot(workshop);
                Production.Offer(add);
                long diamonds = Production.Count(Production.Diamonds) - Production.Game.commandCost(add)[0].getCount();
                Assert.True(Engine.RunUntil(() => queue.LockedQueueSlot != null && queue.LockedQueueSlot.lockedButton.gameObject.activeInHierarchy, 600));
                queue.LockedQueueSlot.lockedButton.SendMessage("OnClick");
                Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
                GameStart.Frames(2);
                Assert.Equal(slots, workshop.craftingQueue.getSlotCount());
                Assert.Equal(diamonds, Production.Count(Production.Diamonds));
            }
            Assert.Equal(ServerCommand.ValidationCode.INSUFFICIENT_LEVEL, Production.Offer(Production.Game.structureAddSlot(workshop)));

            // Planks dragged onto the four slots fill the queue; one more dropped on the workshop
            // itself is refused as the queue is full.
            DraggableUIElement plank = menu.recipeList.grid.GetComponentsInChildren<BladeEntryRecipe>().Single(r => r.RecipeStatic.getDatabaseID() == 500).DraggableUIElement;
            foreach (QueueSlotScript slot in queue.grid.GetComponentsInChildren<QueueSlotScript>(true))
                Production.DragOnto(plank, slot.gameObject);
            Assert.Equal(4, workshop.craftingQueue.internalQueuedItems().Count);
            Production.DragOnto(plank, Production.OnGrid(Production.Workshop).gameObject);
            Assert.Equal(SOLVEDEXLocalization.Instance.getString("ERROR_QUEUE_SLOTS_FULL"), Social.Notification());
        }

        [Theory]
        [InlineData(503, ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)]
        [InlineData(515, ServerCommand.ValidationCode.RECIPE_NOT_FOUND)]
        public void RecipesTheWorkshopRefuses(int recipe, ServerCommand.ValidationCode code)
        {
            GameStart.Boot();
            Assert.Equal(code, Production.Offer(Production.Game.craftQueueAdd(Production.Find<Structure>(Production.Workshop), Production.Recipe(recipe))));
        }
    }

    [Collection("Engine")]
    public class ProductionUpgradeTests
    {
        /// <summary>
        /// A tap on the castle opens its menu with the island's beds; the context bar's
        /// upgrade opens the upgrade menu with the catalogue's next level, whose upgrade queues
        /// the castle's upgrade recipe for its coins, the missing Planks bought with diamonds. Sped up and tapped, the castle reaches
        /// level 2 with more beds, then 3, its maximum, where no upgrade is left.
        /// </summary>
        [Fact]
        public void CastleUpgradesAddBedsUpToItsMaximumLevel()
        {
            Production.Boot();
            UIStructure castle = (UIStructure)Production.OnGrid(Production.Castle);
            int beds = Production.Game.bedCount(1);
            long coins = Production.Count(Production.Coins);

            CastleMenuScript menu = Production.Tap<CastleMenuScript>(castle);
            Assert.Equal(Production.Game.usedBeds(1) + "/" + beds, menu.bedsStat.result.text);
            // The upgrade menu's close goes back to the castle's menu.
            Production.Press("ContextButton_Upgrade");
            Social.Click(UIManager.Instance.TopMenu().transform, "Close");
            GameStart.Frames(2);
            Assert.NotNull(Social.Top<CastleMenuScript>());
            for (int level = 2; level <= 3; level++)
            {
                Production.Press("ContextButton_Upgrade");
                UpgradeMenuScript upgrade = UIManager.Instance.TopMenu().GetComponent<UpgradeMenuScript>();
                Assert.Equal(level.ToString(), upgrade.toLevel.text);
                // The Planks it needs are missing: the buy-materials popup buys them with diamonds.
                long diamonds = Production.Count(Production.Diamonds);
                Social.Click(upgrade, "Upgrade");
                Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
                GameStart.Frames(2);
                Assert.True(Production.Count(Production.Diamonds) < diamonds);
                Production.Tap<MenuScript>(castle);
                Production.SpeedUpSelected();
                Production.TapGround();
                Production.Tap<MenuScript>(castle);
                Assert.Equal(level, castle.InstanceItem.getLevel());
                Production.TapGround();
                Production.Tap<CastleMenuScript>(castle);
            }
            Assert.Equal(coins - 1000 - 2000, Production.Count(Production.Coins));
            Assert.True(Production.Game.bedCount(1) > beds);
            // At the castle's maximum level there is nothing left to upgrade: its attachment turns
            // the upgrade button off.
            Assert.Null(castle.UpgradeCommand());
            Assert.True(Engine.RunUntil(() => UIManager.Instance.hud.contextbar_.ButtonDictionary.ContainsKey("ContextButton_Upgrade"), 300));
            Assert.False(UIManager.Instance.hud.contextbar_.ButtonDictionary["ContextButton_Upgrade"].Enabled);
        }
    }
}
