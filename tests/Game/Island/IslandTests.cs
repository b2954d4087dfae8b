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
    /// Island jobs: buy from the store and place, buy missing with diamonds; move, flip, sell, store,
    /// restore and remove obstacles; collect monster coins and the piggybank; hotel and vault
    /// storage; crystals. The island prefab's grid chunks are engine assets, so the in-world objects
    /// are not built here; the tests run the calls those objects make on the game's server state.
    /// </summary>
    [Collection("Engine")]
    public class IslandTests
    {
        const int Core = 1;
        const int CoinsId = 1;
        const int DiamondsId = 2;
        const int XpId = 3;
        const int ClearAwayId = 5;
        const int PiggyCoinId = 8;
        const int HammerId = 9;
        const int FlowerBed = 400;
        const int StoneLamp = 401;
        const int Castle = 300;
        const int Workshop = 303;
        const int Hotel = 305;
        const int Vault = 306;
        const int MossyRock = 320;
        const int Mossback = 100;
        const int CrystalTree = 312;

        static GameServerState Server
        {
            get { return GameServerState.Instance; }
        }

        static PlayerState Player
        {
            get { return GameServerState.Instance.getActivePlayer(); }
        }

        static long Count(int itemId)
        {
            return Player.getInventory().count(itemId);
        }

        static WorldEntity OnIsland(int databaseId)
        {
            return Server.getIslandItems(Core).First(e => e.getEntityDatabaseID() == databaseId);
        }

        /// <summary>
        /// What Grid.PlaceGameEntityAt does for an entity not yet bought: build the buy, apply the
        /// best offer, validate.
        /// </summary>
        static GameEntityBuy StoreBuy(int databaseId, int x, int y, bool flip = false)
        {
            GameEntityBuy cmd = Server.entityBuy_v2(databaseId, Core, 0, x, y, flip);
            Server.applyOffer(cmd, Server.findBestOffer(cmd, false));
            return cmd;
        }

        static T Prepared<T>(T cmd) where T : ServerCommand
        {
            Server.applyOffer(cmd, Server.findBestOffer(cmd, false));
            return cmd;
        }

        static string TopNotification()
        {
            GameObject top = UIManager.Instance.TopMenu();
            Assert.NotNull(top);
            NotificationScript note = top.GetComponent<NotificationScript>();
            return note.notificationText_.text;
        }

        // ---- 3: buy from the store and place ----

        /// <summary>
        /// The context bar's store button (ContextbarFunctions.ShowStore) opens the store; the
        /// decoration tab and a tap on an entry show its info screen, whose buy
        /// (BladeInfoScreenScript.BuyItem) creates the entity moving on the cell at the screen's
        /// centre (the island camera looks down on the grid); the context bar's confirm
        /// (ContextbarFunctions.ConfirmMove) buys it there.
        /// </summary>
        [Fact]
        public void StoreBuy_PlacesEntityOnCentreCellAndTakesItsPrice()
        {
            Grid grid = LoadedGrid();
            long coins = Count(CoinsId);
            long xp = Count(XpId);
            GridChunk chunk;
            int x, y;
            float gx, gz;
            grid.ScreenPointToGrid(new Vector3(Screen.width / 2, Screen.height / 2, 0), out chunk, out x, out y, out gx, out gz, true);
            Assert.NotNull(chunk);

            WorldEntity placed = BuyThroughStore(grid, EntityType.DECORATION, FlowerBed);

            Assert.Equal(coins - 50, Count(CoinsId));
            Assert.Equal(xp + 5, Count(XpId));
            Assert.Same(placed, Player.findGridItem(Core, chunk.chunkId, x, y));
            Assert.Equal(FlowerBed, grid.IslandEntityMap[placed.getInstanceId()].EntityStatic.getDatabaseID());
            Assert.Null(grid.MovingEntity);
        }

        /// <summary>
        /// The store's path to a new island object: the store button, the category tab, a tap on
        /// the entry, the info screen's buy, a drag onto (x, y) where given, then the context bar's
        /// confirm. Returns the object bought, or null.
        /// </summary>
        static WorldEntity BuyThroughStore(Grid grid, EntityType category, int databaseId, int x = -1, int y = -1)
        {
            List<int> before = Server.getIslandItems(Core).Select(e => e.getInstanceId()).ToList();
            Production.Press("ContextButton_Shop");
            GameStart.Frames(3);
            BladeMenuScript store = UIManager.Instance.TopMenu().GetComponent<BladeMenuScript>();
            new[] { store.monsterTab, store.structureTab, store.decorationTab }.Single(t => t.entityType == category).gameObject.SendMessage("OnClick");
            GameStart.Frames(3);
            store.table.GetComponentsInChildren<BladeEntryGameEntity>()
                .Single(e => e.EntityStatic.getDatabaseID() == databaseId).objectSprite.SendMessage("OnClick");
            BladeInfoScreenScript info = store.bladeInfoScreen;
            Assert.True(info.gameObject.activeSelf);
            Assert.Equal(databaseId, info.selectedEntityStatic.getDatabaseID());

            info.buyButton.SendMessage("OnClick");
            GameStart.Frames(3);
            Assert.NotNull(grid.MovingEntity);
            Assert.Null(UIManager.Instance.TopMenu());
            if (x >= 0)
            {
                Production.DragMovingTo(grid, x, y);
            }

            Production.Press("ContextButton_Confirm");
            GameStart.Frames(3);
            return Server.getIslandItems(Core).SingleOrDefault(e => !before.Contains(e.getInstanceId()));
        }

        static Grid LoadedGrid()
        {
            GameStart.Boot();
            Assert.True(Engine.RunUntil(() => MainGameHost.IslandLoaded, 600), "the island's entities did not load");
            return Object.FindObjectOfType<Grid>();
        }

        [Theory]
        [InlineData(StoneLamp, 0, 0, ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)]
        [InlineData(Castle, 0, 0, ServerCommand.ValidationCode.PLACING_INVALID_ITEM_TYPE)]
        [InlineData(FlowerBed, 2, 2, ServerCommand.ValidationCode.INVALID_GRID_SPACE)]
        public void StoreBuy_RefusedByRules(int databaseId, int x, int y, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            long coins = Count(CoinsId);
            GameEntityBuy cmd = StoreBuy(databaseId, x, y);
            Assert.Equal(expected, Server.commandValidate(cmd));
            Assert.Equal(coins, Count(CoinsId));
        }

        /// <summary>
        /// Too few coins: the store's buy, confirmed (Grid.PurchaseNewEntity), opens the
        /// buy-currency popup listing the price and places nothing; a
        /// store buy has no diamond price, so buying its missing coins with diamonds is refused.
        /// </summary>
        [Fact]
        public void StoreBuy_TooFewCoins_OffersCurrencyNotDiamondBuyMissing()
        {
            Grid grid = LoadedGrid();
            Player.addItem(PlayerStateBase.InventoryType.Default, CoinsId, -(Count(CoinsId) - 20));
            Assert.Null(BuyThroughStore(grid, EntityType.DECORATION, FlowerBed));

            BuyMaterialsConfirmationScript script = UIManager.Instance.TopMenu().GetComponent<BuyMaterialsConfirmationScript>();
            Assert.Single(script.Items);
            Assert.Equal(CoinsId, script.Items[0].entity.getDatabaseID());
            Assert.Equal(50, script.Items[0].count);

            GameDiamondsBuyMissing buyMissing = Prepared(Server.diamondBuyMissing(StoreBuy(FlowerBed, 0, 0)));
            Assert.Equal(ServerCommand.ValidationCode.INVALID_COST_LIST, Server.commandValidate(buyMissing));
            Assert.Equal(20, Count(CoinsId));
        }

        // ---- 4: move, flip, sell, store, restore, remove obstacles ----

        /// <summary>
        /// A finger's tap on the vault selects it and opens its menu; the context
        /// bar's move (ContextbarFunctions.MoveObject) lifts it, the drag sets its spot, flip
        /// (FlipMovingObject) turns it and confirm (ConfirmMove) moves it (Grid.MoveGameEntity).
        /// </summary>
        [Fact]
        public void Move_FlipsAndMovesEntityOnGrid()
        {
            Grid grid = LoadedGrid();
            UIGameEntity vault = OnGrid(grid, Vault);
            WorldEntity item = vault.InstanceItem;
            int oldX = item.getX();
            int oldY = item.getY();
            Assert.NotNull(Production.Tap<VaultMenuScript>(vault));

            Production.Press("ContextButton_Move");
            Assert.NotNull(grid.MovingEntity);
            Production.DragMovingTo(grid, 0, 0);
            Production.Press("ContextButton_Flip");
            Production.Press("ContextButton_Confirm");

            Assert.Same(item, Player.findGridItem(Core, 0, 0, 0));
            Assert.True(item.getFlip());
            Assert.Null(Player.findGridItem(Core, 0, oldX, oldY));
            Assert.Null(grid.MovingEntity);
        }

        static UIGameEntity OnGrid(Grid grid, int databaseId)
        {
            return grid.IslandEntityMap.Values.First(e => e.EntityStatic.getDatabaseID() == databaseId);
        }

        [Theory]
        [InlineData(Mossback, Core, 2, 2, ServerCommand.ValidationCode.INVALID_GRID_SPACE)]
        [InlineData(Mossback, 3, 0, 0, ServerCommand.ValidationCode.INVALID_ISLAND)]
        [InlineData(Castle, Core, 0, 0, ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE)]
        public void Move_RefusedShowsNotification(int databaseId, int islandId, int x, int y, ServerCommand.ValidationCode expected)
        {
            GameStart.Boot();
            WorldEntity item = OnIsland(databaseId);
            GameEntityMove cmd = Prepared(Server.entityMove(item, islandId, 0, x, y, false));
            Assert.False(Server.isValidCommand(cmd, true));
            Assert.Equal(expected, Server.commandValidate(cmd));
            Assert.Equal(SOLVEDEXLocalization.Instance.getString("ERROR_" + expected), TopNotification());
        }

        /// <summary>
        /// A finger's tap on a structure selects it; the context bar's sell
        /// (ContextbarFunctions.DisplaySellConfirmation -> UIGameEntity.SellEntity) asks, and the
        /// confirmation sells it (Grid.SellGameEntity).
        /// </summary>
        [Fact]
        public void Sell_RemovesEntityAndPaysHalfItsPrice()
        {
            Grid grid = LoadedGrid();
            UIGameEntity workshop = grid.IslandEntityMap.Values.Single(e => e.EntityStatic.getDatabaseID() == Workshop);
            int instanceId = workshop.InstanceId;
            long coins = Count(CoinsId);
            long paid = Server.commandReward(Prepared(Server.sellItem(workshop.InstanceItem))).Single(r => r.getDatabaseID() == CoinsId).getCount();

            Production.Tap<MenuScript>(workshop);
            Production.Press("ContextButton_Sell");
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(3);

            Assert.True(paid > 0);
            Assert.Equal(coins + paid, Count(CoinsId));
            Assert.Null(Server.findItemInstance(instanceId));
            Assert.False(grid.IslandEntityMap.ContainsKey(instanceId));
            Assert.True(workshop == null);
        }

        [Fact]
        public void Sell_RefusedForDecorationAndLastMonster()
        {
            GameStart.Boot();
            WorldEntity flower = Server.specialExecute_v2(StoreBuy(FlowerBed, 0, 0));
            Assert.Equal(ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE, Server.commandValidate(Prepared(Server.sellItem(flower))));

            // Monsters sell while another is left; the last one left on the core island does not.
            foreach (WorldEntity monster in Server.getIslandItems(Core).Where(e => e is Monster).Skip(1).ToList())
            {
                Server.commandExecute(Prepared(Server.sellItem(monster)));
            }
            WorldEntity last = Server.getIslandItems(Core).Single(e => e is Monster);
            GameEntitySell sellLast = Prepared(Server.sellItem(last));
            Assert.Equal(ServerCommand.ValidationCode.LAST_ENTITY_OF_TYPE, Server.commandValidate(sellLast));
        }

        /// <summary>
        /// A decoration stored from its context bar (ContextbarFunctions.StoreDecoration) becomes
        /// one in the inventory, which the store's entry places again for that item instead of
        /// coins. A structure stored from the expanded context bar (StoreEntity) leaves the grid
        /// for storage, and a restore puts it back on another spot.
        /// </summary>
        [Fact]
        public void StoreAndRestore_StructureAndDecoration()
        {
            Grid grid = LoadedGrid();
            WorldEntity flower = BuyThroughStore(grid, EntityType.DECORATION, FlowerBed);
            Production.Tap<UIGameEntity>(grid.IslandEntityMap[flower.getInstanceId()]);
            Production.Press("ContextButton_StoreDecoration");
            Assert.Equal(1, Count(FlowerBed));
            Assert.Null(Server.findItemInstance(flower.getInstanceId()));
            long coins = Count(CoinsId);
            WorldEntity placed = BuyThroughStore(grid, EntityType.DECORATION, FlowerBed);
            Assert.Equal(0, Count(FlowerBed));
            Assert.Equal(coins, Count(CoinsId));
            Assert.Equal(FlowerBed, placed.getEntityDatabaseID());

            WorldEntity workshop = OnIsland(Workshop);
            int x = workshop.getX();
            int y = workshop.getY();
            Production.Tap<UIGameEntity>(OnGrid(grid, Workshop));
            ContextBarScript bar = UIManager.Instance.hud.contextbar_;
            Assert.True(Engine.RunUntil(() => !bar.Tweening(), 300), "the context bar does not settle");
            Social.Click(bar, "ExpandButton");
            Assert.True(bar.Expanded);
            Production.Press("ContextButton_Store");
            Assert.Null(Player.findGridItem(Core, 0, x, y));
            Assert.Contains(workshop, Server.getStoredItems(EntityType.STRUCTURE, Core));

            // Grid.PlaceFromStorage: restore it on another spot.
            GameEntityRestore restore = Prepared(Server.entityRestore(workshop, Core, 0, 0, 0, false));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(restore));
            Server.commandExecute(restore);
            Assert.Same(workshop, Player.findGridItem(Core, 0, 0, 0));
            Assert.DoesNotContain(workshop, Server.getStoredItems(EntityType.STRUCTURE, Core));
        }

        /// <summary>
        /// A tap on the rock selects it; the context bar's remove (ContextbarFunctions.RemoveObstacle
        /// -> UIObstacle.DestroyObstacle) asks in its popup and the confirmation pays the clearing
        /// recipe; a tap on the rock shows the clearing, whose speed-up ends it, and the rock
        /// collects it and leaves the island.
        /// </summary>
        [Fact]
        public void RemoveObstacle_PaysRecipeThenClearsItWhenDone()
        {
            Grid grid = LoadedGrid();
            UIGameEntity rock = OnGrid(grid, MossyRock);
            WorldEntity item = rock.InstanceItem;
            long coins = Count(CoinsId);

            Production.Tap<UIObstacle>(rock);
            Production.Press("ContextButton_RemoveObstacle");
            Social.Click(UIManager.Instance.TopMenu().transform, "Confirm");
            GameStart.Frames(2);
            Assert.Equal(coins - 100, Count(CoinsId));

            // A moment later a tap on the rock shows its clearing, which its speed-up ends.
            long xp = Count(XpId);
            Production.ClockPassesASecond();
            Production.Tap<UIObstacle>(rock);
            Assert.True(Production.SpeedUpSelected() > 0);
            GameStart.Frames(2);

            Assert.Null(Server.findItemInstance(item.getInstanceId()));
            Assert.Null(Player.findGridItem(Core, 0, item.getX(), item.getY()));
            Assert.False(grid.IslandEntityMap.ContainsKey(item.getInstanceId()));
            Assert.True(Count(XpId) > xp);
            Assert.True(rock == null);
        }

        /// <summary>
        /// Too few coins to clear an obstacle: the missing coins are bought with diamonds.
        /// </summary>
        [Fact]
        public void RemoveObstacle_TooFewCoins_BuysMissingWithDiamonds()
        {
            GameStart.Boot();
            Player.addItem(PlayerStateBase.InventoryType.Default, CoinsId, -(Count(CoinsId) - 40));
            WorldEntity rock = OnIsland(MossyRock);
            GameCraftQueueAdd destroy = Prepared(Server.craftQueueAdd(rock, Server.getStaticData().recipe(540)));
            ServerCommand.ValidationCode res = Server.commandValidate(destroy);
            Assert.True(res == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET || res == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY, res.ToString());

            GameDiamondsBuyMissing buyMissing = Prepared(Server.diamondBuyMissing(destroy));
            int price = Server.commandDiamondCost(buyMissing.ChildCommand);
            long diamonds = Count(DiamondsId);
            Assert.True(price > 0);
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(buyMissing));
            Server.commandExecute(buyMissing);

            Assert.Equal(diamonds - price, Count(DiamondsId));
            Assert.Equal(0, Count(CoinsId));
        }

        // ---- 5: monster coins and piggybank ----

        /// <summary>
        /// A monster bought for a second island earns coins there; the context bar's map
        /// button opens the map, a tap on the island's entry takes the player there, and with the
        /// time passed a finger's tap on the monster whose coin icon shows (UIMonster.Select)
        /// collects its coins.
        /// </summary>
        [Fact]
        public void CollectMonsterCoins_TapOnMonsterOnAnotherIsland()
        {
            GameStart.Boot();
            Server.commandExecute(Prepared(Server.addIsland(2)));
            WorldEntity monster = Server.specialExecute_v2(Prepared(Server.entityBuy_v2(Mossback, 2, 0, 3, 3, false)));
            Player.cheatTime += 3600;
            Production.Press("ContextButton_Map");
            MapSatelliteEntry entry = null;
            Assert.True(Engine.RunUntil(() => (entry = UIManager.Instance.TopMenu()?.GetComponentsInChildren<MapSatelliteEntry>().FirstOrDefault(e => e.IslandStatic?.getDatabaseID() == 2)) != null, 600), "the map does not list island 2");
            entry.SendMessage("OnClick");
            Grid grid = null;
            Assert.True(Engine.RunUntil(() => (grid = Object.FindObjectOfType<Grid>()) != null && grid.GridEntitiesLoaded && grid.IslandEntityMap.ContainsKey(monster.getInstanceId()), 600), "island 2 did not load");
            Assert.True(Engine.RunUntil(() => grid.GetEntityForCoinCollection(monster.getStaticData()) == monster, 600), "no coin icon shows");
            long coins = Count(CoinsId);
            long paid = Server.commandReward(Prepared(Server.entityCollect(monster))).Single(r => r.getDatabaseID() == CoinsId).getCount();

            Production.Tap<MenuScript>(grid.IslandEntityMap[monster.getInstanceId()]);

            Assert.True(paid > 0);
            Assert.Equal(coins + paid, Count(CoinsId));
            Assert.Equal(ServerCommand.ValidationCode.NO_ITEMS_FOUND, Server.commandValidate(Prepared(Server.entityCollect(monster))));
        }

        /// <summary>
        /// A monster's coin timer starts with its order (at 0 for a new order), and each collect
        /// restarts it; coins build up over a day at most.
        /// </summary>
        [Fact]
        public void CollectMonsterCoins_PaysForTimeSinceLastCollect()
        {
            GameStart.Boot();
            WorldEntity monster = OnIsland(Mossback);
            long coins = Count(CoinsId);
            long piggy = Count(PiggyCoinId);

            // UIMonster.Tick builds and validates the collect; UIMonster.Select runs it.
            GameEntityCollect collect = Prepared(Server.entityCollect(monster));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(collect));
            IList<InventoryEntity> purse = Server.commandReward(collect);
            Assert.Equal(2400, purse.Single(r => r.getDatabaseID() == CoinsId).getCount());
            Server.commandExecute(collect);
            Assert.Equal(coins + 2400, Count(CoinsId));
            Assert.Equal(piggy + 2400, Count(PiggyCoinId));

            GameEntityCollect again = Prepared(Server.entityCollect(monster));
            Assert.Equal(ServerCommand.ValidationCode.NO_ITEMS_FOUND, Server.commandValidate(again));

            Player.cheatTime += 2 * 3600;
            GameStart.Frames(2);
            GameEntityCollect later = Prepared(Server.entityCollect(monster));
            Assert.Equal(ServerCommand.ValidationCode.SUCCESS, Server.commandValidate(later));
            Server.commandExecute(later);
            Assert.Equal(coins + 2400 + 200, Count(CoinsId));
        }

        [Fact]
        public void CollectCoins_RefusedForStructure()
        {
            GameStart.Boot();
            GameEntityCollect collect = Prepared(Server.entityCollect(OnIsland(Workshop)));
            Assert.Equal(ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE, Server.commandValidate(collect));
        }

        /// <summary>
        /// A tap on the HUD's piggybank (PiggybankStatusScript.ShowPiggybank) opens its menu, empty;
        /// full, its button breaks it with the hammer for the diamonds it shows.
        /// </summary>
        [Fact]
        public void Piggybank_EmptyThenBrokenWithHammerForDiamonds()
        {
            GameStart.Boot();
            Social.Click(UIManager.Instance.hud, "PiggybankStatus");
            GameStart.Frames(2);
            PiggybankMenuScript menu = UIManager.Instance.TopMenu().GetComponent<PiggybankMenuScript>();
            Assert.Equal("TEMP_EMPTY", menu.buyLabel.text);

            Player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ENTITY_COLLECT, 3000000 - Count(PiggyCoinId));
            Social.Click(menu, "Close");
            Assert.True(Engine.RunUntil(() => UIManager.Instance.TopMenu() == null, 300), "the piggybank does not close");
            Social.Click(UIManager.Instance.hud, "PiggybankStatus");
            GameStart.Frames(2);
            menu = UIManager.Instance.TopMenu().GetComponent<PiggybankMenuScript>();
            Assert.Equal("TEMP_COLLECT", menu.buyLabel.text);
            Assert.Equal("3", menu.diamondAmount.text);
            long diamonds = Count(DiamondsId);

            Social.Click(menu, "Buy");
            GameStart.Frames(2);

            Assert.Equal(diamonds + 3, Count(DiamondsId));
            Assert.Equal(0, Count(HammerId));
            Assert.Equal(Server.getStaticData().getPlayerStaticState().getPiggybankRefill(), Count(PiggyCoinId));
        }
            // ---- 19: hotel and vault storage ----

        /// <summary>
        /// A hotel bought in the store: a tap opens its menu, the context bar's store
        /// (ContextbarFunctions.BeginStoringMonsters) enters storing mode, a tap on a monster
        /// (forwarded by the grid) chooses it and the context bar's confirm (ConfirmStoring) checks it in; the hotel menu
        /// then lists it with the beds it takes. Its entry dragged out onto the island and confirmed there
        /// (Grid.PlaceFromStorage) puts it back.
        /// </summary>
        [Fact]
        public void Hotel_StoresMonsterAndListsIt()
        {
            Grid grid = LoadedGrid();
            WorldEntity hotelItem = BuyThroughStore(grid, EntityType.STRUCTURE, Hotel, 16, 16);
            UIGameEntity hotel = grid.IslandEntityMap[hotelItem.getInstanceId()];
            UIGameEntity monster = OnGrid(grid, Mossback);
            WorldEntity monsterItem = monster.InstanceItem;

            HotelMenuScript menu = Production.Tap<HotelMenuScript>(hotel);
            Assert.True(menu.emptyHotelLabel.gameObject.activeSelf);
            Production.Press("ContextButton_Hotel_Store");
            GameStart.Frames(2);
            Assert.NotNull(UIManager.Instance.TopMenu().GetComponent<HotelStoringMenuScript>());
            // In storing mode the grid hands a tap on the monster to its forwarding handler (Grid.Update).
            Production.Tap<HotelStoringMenuScript>(monster);
            Production.Press("ContextButton_Hotel_Confirm");
            GameStart.Frames(2);

            Assert.Contains(monsterItem, Server.getStoredItems(EntityType.MONSTER, Core));
            Assert.Null(Player.findGridItem(Core, 0, monsterItem.getX(), monsterItem.getY()));
            Assert.Equal(1, Server.usedStorageBeds(Core));
            menu = Production.Tap<HotelMenuScript>(hotel);
            Assert.False(menu.emptyHotelLabel.gameObject.activeSelf);
            Assert.Same(monsterItem, menu.uiGrid.transform.GetChild(0).GetComponent<HotelEntryScript>().WorldEntity);
            Assert.Equal("1 / 4", menu.capacityWidget.capacityLabel.text);

            // A finger drags the entry out onto the island (NGUI sends the icon OnPress and OnDrag), then the monster onto its old spot.
            DraggableToGrid icon = menu.uiGrid.transform.GetChild(0).GetComponent<HotelEntryScript>().draggableToGrid;
            Vector3 at = UICamera.mainCamera.WorldToScreenPoint(icon.transform.position);
            Input.SetTouch(new Vector2(at.x, at.y));
            icon.SendMessage("OnPress", true);
            GameStart.Frames(1);
            Input.SetTouch(new Vector2(at.x - 150, at.y));
            GameStart.Frames(1);
            icon.SendMessage("OnDrag", new Vector2(-150, 0));
            Assert.True(Engine.RunUntil(() => grid.MovingEntity != null, 600), "no monster comes out of the hotel");
            Input.SetTouch(null);
            Production.DragMovingTo(grid, monsterItem.getX(), monsterItem.getY());
            Production.Press("ContextButton_Confirm");
            Assert.Empty(Server.getStoredItems(EntityType.MONSTER, Core));
            Assert.Same(monsterItem, Player.findGridItem(Core, 0, monsterItem.getX(), monsterItem.getY()));
        }

        [Fact]
        public void Hotel_SecondHotelAndCheckoutOntoTakenSpotRefused()
        {
            GameStart.Boot();
            Server.specialExecute_v2(StoreBuy(Hotel, 0, 0));
            Assert.Equal(ServerCommand.ValidationCode.LIMIT_EXCEEDED, Server.commandValidate(StoreBuy(Hotel, 4, 0)));

            WorldEntity monster = OnIsland(Mossback);
            Server.commandExecute(Prepared(Server.storeItem(monster)));
            GameEntityRestore restore = Prepared(Server.entityRestore(monster, Core, 0, 2, 2, false));
            Assert.Equal(ServerCommand.ValidationCode.INVALID_GRID_SPACE, Server.commandValidate(restore));
        }

        /// <summary>
        /// A decoration bought in the store and stored from its context bar
        /// (ContextbarFunctions.StoreDecoration) shows in the vault that a tap opens (UIVault), with
        /// the space it takes; choosing it and the context bar's trash (DestroySelectedItem) opens
        /// the trash popup, which throws it away.
        /// </summary>
        [Fact]
        public void Vault_ListsStoredDecorationAndTrashesIt()
        {
            Grid grid = LoadedGrid();
            WorldEntity flower = BuyThroughStore(grid, EntityType.DECORATION, FlowerBed);
            Production.Tap<UIGameEntity>(grid.IslandEntityMap[flower.getInstanceId()]);
            Production.Press("ContextButton_StoreDecoration");
            GameStart.Frames(2);
            Assert.Equal(1, Count(FlowerBed));

            Production.Tap<VaultMenuScript>(OnGrid(grid, Vault));
            GameStart.Frames(20);
            VaultMenuScript menu = UIManager.Instance.TopMenu().GetComponent<VaultMenuScript>();
            VaultEntryScript entry = menu.vaultUI.nonStackableItemGrid.GetComponentsInChildren<VaultEntryScript>()
                .Single(e => e.EntityData.getDatabaseID() == FlowerBed);
            Assert.Equal("vault_entry_" + SOLVEDEXLocalization.Instance.getString("Flower Bed").ToLower(), entry.gameObject.name);
            Assert.Equal(Server.getPlayerInventoryUsed() + " / " + Server.getPlayerInventoryLimit(), menu.vaultUI.capacityLabel.text);

            entry.gameObject.SendMessage("OnClick");
            Production.Press("ContextButton_Vault_Trash");
            TrashItemPopup trash = UIManager.Instance.TopMenu().GetComponent<TrashItemPopup>();
            Assert.Equal(1, trash.quantitySelector.Count());
            // The one owned can be taken off and put back, not exceeded.
            Social.Click(trash, "Minus");
            Assert.Equal(0, trash.quantitySelector.Count());
            Social.Click(trash, "Plus");
            Social.Click(trash, "Plus");
            Assert.Equal(1, trash.quantitySelector.Count());
            Social.Click(trash, "Confirm");
            GameStart.Frames(2);

            Assert.Equal(0, Count(FlowerBed));
            Assert.DoesNotContain(menu.vaultUI.nonStackableItemGrid.GetComponentsInChildren<VaultEntryScript>(), e => e.EntityData.getDatabaseID() == FlowerBed);
        }

        // ---- 20: crystals ----

        /// <summary>
        /// A finger's tap on the crystal tree (UICrystalSpawner) shows its context bar; once
        /// its recipe's time has passed it spawns the island's crystal at one of the island's fixed
        /// placements, on the grid's ground, and a tap on it (NGUI's OnClick to UIHiddenObject)
        /// collects the grid recipe's reward item.
        /// </summary>
        [Fact]
        public void Crystals_ForcedSpawnIsTappedAndCollected()
        {
            Grid grid = LoadedGrid();
            UICrystalSpawner tree = (UICrystalSpawner)OnGrid(grid, CrystalTree);
            Production.Tap<MenuScript>(tree);
            GameStart.Frames(20);
            Assert.Equal("context_structure", UIManager.Instance.hud.contextbar_.ActiveContext.name);
            int crystalId = Player.getIslandByID(Core).getGridByID(0).getStaticData().crystalRecipe.getRewards()[0].getDatabaseID();
            Assert.Null(Object.FindObjectOfType<UIHiddenObject>());

            // The tree's timer grows a crystal once its recipe's time has passed (UICrystalSpawner.Tick).
            Player.cheatTime += Player.getIslandByID(Core).getGridByID(0).getStaticData().crystalRecipe.getBaseTime() + 1;
            UIHiddenObject crystal = null;
            Assert.True(Engine.RunUntil(() => (crystal = Object.FindObjectOfType<UIHiddenObject>()) != null, 600), "no crystal spawned");
            Assert.Equal(crystalId, crystal.HiddenObjInstance.staticData.getDatabaseID());
            Assert.Equal(0, crystal.transform.position.y);
            long before = Count(crystalId);
            crystal.SendMessage("OnClick");
            GameStart.Frames(2);

            Assert.Equal(before + 1, Count(crystalId));
            Assert.True(crystal == null);
            Assert.Empty(Server.getPlayerHiddenObjectState().ActiveHiddenObjects);
        }

        [Fact]
        public void Crystals_GrowOverTimeAndRefuseWrongType()
        {
            GameStart.Boot();
            Structure tree = (Structure)OnIsland(CrystalTree);
            LimitedCollectionTimer timer = Server.resultsCrystalSpawner(tree);
            int baseTime = Player.getIslandByID(Core).getGridByID(0).getStaticData().crystalRecipe.getBaseTime();

            Player.cheatTime += baseTime + 1;
            GameStart.Frames(2);
            timer.read(tree.craftingQueue.internalGetSpecializedData());
            Assert.Equal(1, timer.currentCount(Server.getTime()));

            GameHiddenObjCollect wrong = Prepared(new GameHiddenObjCollect(Server.getTime(), FlowerBed, Core, tree.getInstanceId()));
            Assert.Equal(ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE, Server.commandValidate(wrong));
        }
    }
}
