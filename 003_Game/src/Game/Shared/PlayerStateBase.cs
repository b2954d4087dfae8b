/*
 * Holds one player's saved game state: islands with their placed entities, inventories, storage,
 * quests and orders, spinner progress, market, mail and related boxes. It converts that state to
 * and from JSON. Loading reads each section by its key and falls back to fresh defaults when a
 * section is absent; saving writes the same keys back, several of them wrapped one level deep
 * under their own key. Entities live in per-island grids, and the add, remove and move methods
 * keep a flat instance-id index in step with them. updateStaticDataVersion walks the loaded state
 * after a static-data change, applies version-gated repairs and reports whether anything changed.
 * Static data, time, orders and the quest manager all come from the shared GameServerState
 * singleton.
 */
using AdData;
using javax.json;
using Market;
using System;
using System.Collections.Generic;
using MailSystem;
using Debug = UnityEngine.Debug;


namespace Game.Shared
{
    public class PlayerStateBase
    {
        /// <summary>
        /// Saving writes the current client version under this key. Loading gets its format number
        /// from the caller as dataFormat instead of reading it here.
        /// </summary>
        public const string VERSION_KEY = "versionCode";
        protected const string PLAYER_INITIALIZATION_RNG_KEY = "initRNG";
        protected const string MONSTERS_KEY = "monsters";
        protected const string STRUCTURES_KEY = "structures";
        protected const string INVENTORY_ITEMS_KEY = "inv_items";
        protected const string ESCROW_ITEMS_KEY = "escrow_items";
        protected const string CHEAT_TIME_KEY = "cheatTime";
        protected const string ACTIVE_TIME_KEY = "activeTime";
        protected const string ACCOUNT_TIME_KEY = "accountCreation";
        protected const string ACTIVE_QUESTS_KEY = "active_quests";
        protected const string ACTIVE_ACHIEVEMENTS_KEY = "active_achievements";
        protected const string COMPLETED_QUESTS_KEY = "completed_quests";
        protected const string COLLECTED_QUESTS_KEY = "collected_quests";
        protected const string ORDERS_KEY = "orders";
        protected const string QUEST_COUNTER_KEY = "questCounter";
        protected const string QUEST_RNG_KEY = "questRNG";
        protected const string SERVER_RNG_KEY = "serverRNG";
        protected const string INSTANCE_COUNTER_KEY = "instanceCounter";
        protected const string GLOBAL_RNG_KEY = "myGlobalRNG";
        protected const string SERVER_QUEST_COUNTER_KEY = "serverQuestCounter";
        /// <summary>
        /// Public keys name the top-level sections of the saved object. Market, mail, token box,
        /// voter box and islands repeat their own key one level inside, so the market is stored as
        /// {"market": {"market": ...}}. The matching FromJson readers look that inner key up again.
        /// </summary>
        public const string MARKET_KEY = "market";
        public const string INVENTORY_KEY = "inventory";
        public const string STORAGE_KEY = "storage";
        public const string STORAGE2_KEY = "storage2";
        public const string SPINNER_PROGRESS_KEY = "spinners";
        public const string DATA_KEY = "data";
        public const string QUESTS_KEY = "quests";
        public const string PLAYER_INFO_KEY = "player_info";
        public const string TESTER_KEY = "tester";
        public const string ISLANDS_KEY = "islands";
        public const string MAIL_KEY = "mail";
        public const string TOKENBOX_KEY = "tokenBox";
        public const string AD_SEGMENT_DATA_KEY = "ad_segment_data";
        public const string BONUS_MARKED_MONSTERS_KEY = "bonus_marked_monsters";
        public const string VOTERBOX_KEY = "voterBox";
        /// <summary>
        /// Last instance id handed out. generateInstanceId increments it before returning, so a
        /// fresh counter of 0 yields 1 first. It is saved and reloaded with the inventory section,
        /// so ids keep rising across sessions.
        /// </summary>
        protected int instanceIdCounter;
        /// <summary>
        /// Counter for server-generated quest ids. Once quest ids are split, it stays even and
        /// drops by 2 per id while questIdCounter stays odd, so the two id ranges never meet.
        /// </summary>
        protected int serverQuestIdCounter;
        protected PlayerMarket market;
        protected AdSegmentData adData;
        protected VoterBox voterBox;
        public int cheatTime;
        public long activeTime;
        /// <summary>
        /// Length of one daily-streak cycle. getConsecutiveDays and the streak repairs in
        /// updateStaticDataVersion count against it.
        /// </summary>
        public const int CONSECUTIVE_DAYS_RESTART = 5;
        /// <summary>
        /// Client quest ids are negative and count downward from here. generateQuestId lowers the
        /// value before returning it, so the first id is below -1.
        /// </summary>
        protected int questIdCounter = -1;
        /// <summary>
        /// The shown code only ever reads or writes index 0, through getInventory and the inventory
        /// save and load path.
        /// </summary>
        protected List<Inventory> inventory = new List<Inventory>();
        protected Inventory inventoryEscrow = new Inventory();
        protected PlayerInfo info;
        /// <summary>
        /// questRNG also drives the random trimming in selectRandomFavoriteMonsters, so each
        /// favorites refresh advances its saved state.
        /// </summary>
        public RNG questRNG;
        public RNG serverRNG;
        /// <summary>
        /// In the default constructor this is the parent that questRNG and serverRNG are created
        /// from. It is saved under the inventory section, not the quest section.
        /// </summary>
        protected RNG myGlobalRNG;
        /// <summary>
        /// Both times are taken from the server clock when the object is built. A JSON load
        /// replaces testerAccountCreation but keeps sessionStart, so the tester active time
        /// measures from when this instance was built.
        /// </summary>
        public ServerTime testerAccountCreation = GameServerState.Instance.internalNow();
        public ServerTime sessionStart = GameServerState.Instance.internalNow();
        public ServerTime latestPaper = ServerTime.InvalidTime();
        protected SortedDictionary<int, Island> islandMap = new SortedDictionary<int, Island>();
        /// <summary>
        /// Maps instance id to entity across all islands. addInstanceItem, removeInstanceItem and
        /// fillEntityMap keep it in step with the islands, and findItemInstance reads only this
        /// map.
        /// </summary>
        protected SortedDictionary<int, WorldEntity> worldEntityMap = new SortedDictionary<int, WorldEntity>(); //just for faster lookups out of the islandMap
        protected SortedDictionary<int, Quest> orderMap = new SortedDictionary<int, Quest>();
        protected SortedDictionary<string, Friend> friendMap = new SortedDictionary<string, Friend>();
        /// <summary>
        /// Keyed by instance id. Each StorageMeta remembers the island the item came from, while
        /// the entity itself is moved to island 0 by placeInStorage.
        /// </summary>
        protected SortedDictionary<int, StorageMeta> storage = new SortedDictionary<int, StorageMeta>();
        protected List<Quest> activeAchievements = new List<Quest>();
        protected List<Quest> activeQuests = new List<Quest>();
        protected List<int> completedQuests = new List<int>();
        protected List<int> collectedQuests = new List<int>();
        protected SpinnerBoardProgressHeader spinnerData = new SpinnerBoardProgressHeader();

        /// <summary>
        /// Version markers read by updateStaticDataVersion and by the quest id generators through
        /// requiresFix, brokenIn and fixedIn. Several markers share a number, and three are also
        /// built with a ServerTime. requiresFix receives the stored version, the target version and
        /// the player's last login.
        /// </summary>
        public static UpgradeAndRepair
            serverDeletestrayOrders = new UpgradeAndRepair(7700, new ServerTime((long)1476576000111)), // Oct 16, 2016
            serverFixMarket = new UpgradeAndRepair(7700),
            serverGeneratedQuests = new UpgradeAndRepair(8628),
            serverUnbreakBoats = new UpgradeAndRepair(9123),
            serverUnbreakBoats_pt2 = new UpgradeAndRepair(9294),
            serverGiveFavorites = new UpgradeAndRepair(9912),
            serverUnbreakZodiacIsland = new UpgradeAndRepair(11592),
            serverUnbreakCastleValue = new UpgradeAndRepair(11592),
            serverCreateStructureUpgrades = new UpgradeAndRepair(11592, new ServerTime((long)1476576000111)),
            serverTeleportTutorialBroken = new UpgradeAndRepair(11592),
            serverDiceTutorialBroken = new UpgradeAndRepair(11800),
            serverNovemberBroken = new UpgradeAndRepair(11954),
            serverDailyStreak = new UpgradeAndRepair(12104),
            serverWarmupPackLevel = new UpgradeAndRepair(12209),
            serverBrokenVolumes = new UpgradeAndRepair(12511, new ServerTime((long)1485973800000));


        /// <summary>
        /// Records where an entity was found (island, grid, instance id) during a walk. Removals
        /// can then be done after the walk, through the entity's own grid.
        /// </summary>
        private class TempLookup
        {
            public int islandId;
            public int gridId;
            public int entityId;
            public WorldEntity entity;
        }

        /// <summary>
        /// Builds a brand-new player from the static starting state: fresh RNGs, the starting
        /// inventory, the starting islands without grids, a market with the starting slot count,
        /// and empty ad, voter and mail boxes.
        /// </summary>
        public PlayerStateBase()
        {
            info = new PlayerInfo();

            GameStaticState gsd = GameServerState.Instance.getStaticData();
            PlayerStateStatic staticData = gsd.getPlayerStaticState();

            // questRNG and serverRNG are drawn from myGlobalRNG in this order. Swapping the two
            // lines would give each one the other's seed sequence.
            myGlobalRNG = RNG.create(RNG.createSeed());
            questRNG = myGlobalRNG.createRNG();
            serverRNG = myGlobalRNG.createRNG();

            // The main inventory starts from the static starting entries. The escrow inventory
            // starts empty.
            inventory.Add(new Inventory(staticData.StartingInventory));
            inventoryEscrow = new Inventory();

            // Starting islands are registered without grids. Grids are added later through
            // addGridPopulated or addIslandPopulated.
            foreach (IslandStaticDbRef itemStart in staticData.StartingIslands)
            {
                addIslandGridless(itemStart.Id);
            }

            market = new PlayerMarket(GameServerState.Instance.startingMarketSlots());
            adData = new AdSegmentData();
            voterBox = new VoterBox();
            mailbox = new Mailbox();
        }

        /// <summary>
        /// Rebuilds a player from a saved object. Sections with a fallback get defaults when
        /// missing. Tester, islands and quests have no fallback here, so their fields keep their
        /// initializer values when absent.
        /// </summary>
        public PlayerStateBase(int dataFormat, JsonObject json)
        {//should not be many calls to the staticData at this level. 
            if (json.containsKey(MARKET_KEY))
            {
                marketFromJson(dataFormat, json.getJsonObject(MARKET_KEY));
            }
            else
            {
                market = new PlayerMarket(GameServerState.Instance.startingMarketSlots());
            }

            if (json.containsKey(VOTERBOX_KEY))
            {
                voterBoxFromJson(dataFormat, json.getJsonObject(VOTERBOX_KEY));
            }
            else
            {
                voterBox = new VoterBox();
            }

            if (json.containsKey(AD_SEGMENT_DATA_KEY))
            {
                adSegmentDataFromJson(dataFormat, json.getJsonObject(AD_SEGMENT_DATA_KEY));
            }
            else
            {
                adData = new AdSegmentData();
            }

            // Player info is loaded before the islands because islandsFromJson passes getUserId(),
            // which reads info, to every Island it builds.
            info = json.containsKey(PLAYER_INFO_KEY) ? new PlayerInfo(dataFormat, json.getJsonObject(PLAYER_INFO_KEY)) : new PlayerInfo();

            // Without a saved inventory section, the main inventory is an empty list of entries,
            // not the static starting inventory used by the default constructor.
            if (json.containsKey(INVENTORY_KEY))
            {
                inventoryFromJson(dataFormat, json.getJsonObject(INVENTORY_KEY));
            }
            else
            {
                inventory = new List<Inventory>();
                inventory.Add(new Inventory(new List<InventoryEntity>()));
            }


            // Spinner progress is read here, before the later sections that use it.
            if (json.containsKey(SPINNER_PROGRESS_KEY))
            {
                spinnerData = new SpinnerBoardProgressHeader(dataFormat, json.getJsonObject(SPINNER_PROGRESS_KEY));
            }
            else
            {
                spinnerData = new SpinnerBoardProgressHeader();
            }

            // When the tester section is missing, cheatTime and activeTime stay 0 and the two
            // tester times keep the construction-time clock values.
            if (json.containsKey(TESTER_KEY))
            {
                testerFromJson(dataFormat, json.getJsonObject(TESTER_KEY));
            }

            if (json.containsKey(ISLANDS_KEY))
            {
                islandsFromJson(dataFormat, json.getJsonObject(ISLANDS_KEY));
            }

            // questsFromJson is the only place this constructor sets questRNG, serverRNG and the
            // quest counters. Without the section, questIdCounter keeps its initial -1.
            if (json.containsKey(QUESTS_KEY))
            {
                questsFromJson(dataFormat, json.getJsonObject(QUESTS_KEY));
            }

            if (json.containsKey(MAIL_KEY))
            {
                mailFromJson(dataFormat, json.getJsonObject(MAIL_KEY));
            }
            else
            {
                mailbox = new Mailbox();
            }

            if (json.containsKey(TOKENBOX_KEY))
            {
                tokenBoxFromJson(dataFormat, json.getJsonObject(TOKENBOX_KEY));
            }
            else
            {
                tokenBox = new TokenBox();
            }
        }


        // for creating a deep copy of this object
        public virtual PlayerState deepCopy()
        {
            // Copies by saving to JSON and loading it back with the current client version.
            // activeTime is set again afterwards because the saved value includes the seconds
            // elapsed in this session, and the copy would otherwise start from that larger number.
            return new PlayerState(GameServerState.Instance.getClientVersion(), toJson()) { activeTime = this.activeTime };
        }

        /// <summary>
        /// The user id lives in info and also in every island, so both are updated together.
        /// </summary>
        public void setUserId(string userId)
        {
            info.setUserId(userId);
            foreach (Island island in islandMap.Values)
            {
                island.setUserId(userId);
            }
        }

        /// <summary>
        /// Returns the first teleporter structure found. Islands are visited in ascending id order,
        /// then grids in static-data order, and grids the player does not have are skipped. Returns
        /// null when there is none.
        /// </summary>
        Structure findTeleporter()
        {
            foreach (Island island in islandMap.Values)
            {
                foreach (GridStatic grid in island.getStaticData().getGrids().Values)
                {
                    Grid gameGrid = island.getGridByID(grid.gridId);
                    if (gameGrid != null)
                    {
                        foreach (WorldEntity woe in gameGrid.getEntities().Values)
                        {
                            if (woe is Structure)
                            {
                                Structure structure = woe as Structure;
                                if (GameServerStateBase.isTeleporter(structure))
                                {
                                    return structure;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for the first entity whose static database id, not instance id, matches, on one
        /// island only. The island must be present in islandMap, because the dictionary indexer is
        /// used.
        /// </summary>
        public WorldEntity findEntity(int islandId, int entityStaticId)
        {
            Island island = islandMap[islandId];
            foreach (GridStatic grid in island.getStaticData().getGrids().Values)
            {
                Grid gameGrid = island.getGridByID(grid.gridId);
                if (gameGrid != null)
                {
                    foreach (WorldEntity woe in gameGrid.getEntities().Values)
                    {
                        if (woe.getEntityDatabaseID() == entityStaticId)
                        {
                            return woe;
                        }
                    }
                }
            }

            return null;
        }

        /**
        if something changes that needs data to be verified, develop method to verify that the data is correct.
        design self corrections or self-revertion methods to correct issues that can be verified
        */
        public virtual bool updateStaticDataVersion(ServerTime when, int targetClientVersion, int targetStaticDataVersion)
        {
            // A target older than the stored static data version is refused with false and nothing
            // changes. Every later check compares against the version stored in info, so each
            // repair is judged from the version the player was saved with.
            if (targetStaticDataVersion < info.getStaticDataVersion())
            {
                return false;
            }
            Debug.LogFormat("Update Static Data START: {0} => {1} - Loaded: {2}", info.getStaticDataVersion(), targetStaticDataVersion, GameServerState.Instance.getStaticDataVersion());
            // differentVersion limits the monster-order item check further down to real version
            // changes.
            bool differentVersion = info.getStaticDataVersion() != targetStaticDataVersion;

            // The last login is passed to every requiresFix call, alongside the stored and target
            // versions.
            ServerTime lastLogin = new ServerTime(info.getLastLogin());

            // re-enforce castle level caps!
            if (serverUnbreakCastleValue.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                foreach (Island island in islandMap.Values)
                {
                    foreach (GridStatic grid in island.getStaticData().getGrids().Values)
                    {
                        Grid gameGrid = island.getGridByID(grid.gridId);
                        if (gameGrid != null)
                        {
                            foreach (WorldEntity woe in gameGrid.getEntities().Values)
                            {
                                if (woe is Structure && GameServerStateBase.isCastle(woe))
                                {
                                    // Castle levels above 4 are stretched by their excess and then
                                    // capped at the static maxLevel. For example, level 6 becomes
                                    // 6 + 2 = 8, and stays 8 unless maxLevel is lower. Level 4 or
                                    // below stays as it is. Only real changes are logged and
                                    // written.
                                    int level = woe.getLevel();

                                    if (level > 4)
                                    {
                                        level += level - 4;
                                    }


                                    if (level > ((StructureStatic)woe.getStaticData()).maxLevel)
                                    {
                                        level = ((StructureStatic)woe.getStaticData()).maxLevel;
                                    }

                                    if (woe.getLevel() != level)
                                    {
                                        Debug.LogWarningFormat("upgrading castle from: {0} {1}", woe.getLevel(), level);
                                        woe.setLevel(level);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // quests have now fundamentally changed!
            if (serverGeneratedQuests.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                // Splits quest ids into two disjoint ranges. The server counter takes the client
                // counter with its low bit cleared (even), and the client counter moves to the
                // next odd value at or below one less. For example, with questIdCounter = -4:
                // server = -4, client = (-5) | 1 = -5. Later ids then go -7, -9… for clients and
                // -6, -8… for the server.
                serverQuestIdCounter = (questIdCounter & ~1);
                questIdCounter = (questIdCounter - 1) | 1;
            }

            // refresh all island references to the new static dataset
            foreach (Island island in islandMap.Values)
            {
                // Every island is pointed at the newly loaded static data first. The grid walks
                // below read grids through island.getStaticData().
                island.internalSetStaticData(GameServerState.Instance.getStaticData().island(island.getIslandDatabaseId()));
            }

            // ensure that zodiac islands can have been handed out if they havent been yet. 
            // This is only safe to start handing them out based on static Data version
            // so makesure that any time the zodiac check is added/removed/changed this static data version
            // is updated with it to revert as much as possible.
            bool islandChanges = false;
            // Hands out the zodiac island when the stored version is marked broken, the static
            // data defines a zodiac island, and the player does not have it yet. The player must
            // also have an active daily board that has either reached its last square or expired
            // at `when`.
            if (serverUnbreakZodiacIsland.brokenIn(info.getStaticDataVersion()) && GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland() != null)
            {
                int zodiacIslandId = GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID();
                if (!hasIsland(zodiacIslandId))
                {
                    if (spinnerData.dailyBoardId != 0)
                    {
                        SpinnerBoardProgress board = spinnerData.spinnerBoardProgress[spinnerData.dailyBoardId];
                        if (board != null)
                        {
                            // With a boardLength of 10, a position of 9 or more counts as
                            // finished. Reaching the expiry counts too, even if the board is
                            // unfinished.
                            if (board.getPosition() >= board.getStaticData().boardLength - 1 || when.isEqualOrAfter(board.getBoardExpiry()))
                            {
                                addIslandPopulated(zodiacIslandId, when);
                                islandChanges = true;
                                Debug.LogWarningFormat("Hand out zodiac island: {0}", info.getUserGameId());
                            }
                        }
                    }
                }
            }


            // fix lost boats!
            if (serverUnbreakBoats_pt2.brokenIn(info.getStaticDataVersion())
                && serverUnbreakBoats.fixedIn(targetStaticDataVersion))
            {
                // Boats are gathered into a list first and only destroyed afterwards, because
                // destroying removes them from the grid dictionaries being walked.
                List<TempLookup> usercopyBlah = new List<TempLookup>();
                foreach (Island island in islandMap.Values)
                {
                    foreach (GridStatic grid in island.getStaticData().getGrids().Values)
                    {
                        Grid gameGrid = island.getGridByID(grid.gridId);
                        if (gameGrid != null)
                        {
                            foreach (WorldEntity woe in gameGrid.getEntities().Values)
                            {
                                if (woe is Structure && GameServerStateBase.isBoat(woe))
                                {
                                    TempLookup tl = new TempLookup();
                                    tl.entity = woe;
                                    tl.islandId = island.getIslandDatabaseId();
                                    tl.gridId = gameGrid.getGridId();
                                    tl.entityId = woe.getInstanceId();
                                    usercopyBlah.Add(tl);
                                }
                            }
                        }
                    }
                }

                // Every collected boat is destroyed, and destroyInstanceItem also removes its boat
                // order.
                if (serverUnbreakBoats.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
                {
                    foreach (TempLookup tl in usercopyBlah)
                    {
                        islandChanges = true;
                        destroyInstanceItem(tl.entity);
                        Debug.LogWarningFormat("Remove boat from: {0} - id: {1} level: {2}", info.getUserGameId(), tl.entityId, tl.entity.getLevel());
                    }
                }

                // this needs to be done AFTER boats are updated
                if (usercopyBlah.Count == 0 || serverUnbreakBoats.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
                {
                    // Runs when the player had no boats, or when the boats were just removed. The
                    // core island must be in islandMap, because the indexer is used.
                    IslandStatic core = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
                    Island coreIsland = islandMap[core.getDatabaseID()];
                    // An existing grid 6 on the core island is removed. The next step then builds
                    // grid 6 again, fully populated.
                    if (coreIsland.getGridByID(6) != null)
                    {
                        coreIsland.internalRemoveGrid(6);
                        islandChanges = true;
                        Debug.LogWarningFormat("Remove old air grid: {0}", info.getUserGameId());
                    }

                    // A populated grid 6 is added to island 1 when the core island has grid 0.
                    // addGridPopulated creates island 1 gridless first if the player lacks it.
                    if (coreIsland.getGridByID(0) != null)
                    {
                        addGridPopulated(1, 6, GameServerState.Instance.internalNowCalanderTime());
                        islandChanges = true;
                        Debug.LogWarningFormat("Hand out new air grid: {0}", info.getUserGameId());
                    }
                }
            }



            // Main repair walk over every entity. It fixes volumes, crafting queues and orders,
            // and resolves entities that share an instance id. lookupSet holds the first copy seen
            // of each instance id, across all islands and grids.
            Dictionary<int, TempLookup> lookupSet = new Dictionary<int, TempLookup>();
            Structure tele = null;
            foreach (Island island in islandMap.Values)
            {
                if (island == null)
                {
                    Debug.LogErrorFormat("island is null");
                }
                if (island != null && island.getStaticData() == null)
                {
                    Debug.LogErrorFormat("island.getStaticData() is null: {0}", island.getIslandDatabaseId());
                }
                if (island != null && island.getStaticData() != null && island.getStaticData().getGrids() == null)
                {
                    Debug.LogErrorFormat("island.getStaticData().getGrids() is null: {0}", island.getIslandDatabaseId());
                }
                foreach (GridStatic grid in island.getStaticData().getGrids().Values)
                {
                    Grid gameGrid = island.getGridByID(grid.gridId);
                    if (gameGrid != null)
                    {
                        // Removals are queued per grid and applied after that grid's walk, so no
                        // grid dictionary changes while it is being enumerated. An entry for an
                        // earlier grid is removed through its own stored island and grid ids.
                        List<TempLookup> removalQueue = new List<TempLookup>();
                        foreach (WorldEntity e in gameGrid.getEntities().Values)
                        {
                            // Volumes of 16 or less, or above 100, are reset to 100. For example,
                            // 0 and 250 both become 100, and 50 is kept.
                            if (serverBrokenVolumes.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
                            {
                                if (e.getVolume() <= 16 || e.getVolume() > 100)
                                {
                                    Debug.LogWarningFormat("Fix a broken volume, was {0}: {1}", e.getVolume(), info.getUserGameId());
                                    e.setVolume(100);
                                    islandChanges = true;
                                }
                            }

                            if (e is Structure) // for storing monsters and fixing broken crafting queues
                            {
                                Structure structure = e as Structure;

                                // The last teleporter seen is kept. The duplicate check and the
                                // teleporter tutorial repair both use it, and findTeleporter is
                                // only called when none has been seen yet.
                                if (GameServerStateBase.isTeleporter(structure))
                                {
                                    tele = structure;
                                }

                                // fix broken crafting queues
                                if (structure == null || structure.craftingQueue == null || structure.getStaticData() == null)
                                {
                                    Debug.LogWarningFormat("Fix a broken crafting queue: {0}", info.getUserGameId());
                                    structure.craftingQueue = new CraftingQueue();
                                    islandChanges = true;
                                }

                                // Makes sure the crafting queue has at least the static base slot
                                // count. Upgradeable structures get a new order when
                                // GameServerState has none for their instance id. The new order is
                                // created and then registered, in that order.
                                if (serverCreateStructureUpgrades.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
                                {
                                    StructureStatic iteStat = (StructureStatic)structure.getStaticData();
                                    structure.craftingQueue.updateMinimumSlots(iteStat.baseSlotCount);

                                    // fix broken structures with orders
                                    if (iteStat.canUpgrade())
                                    {
                                        if (GameServerState.Instance.getOrder(structure.getInstanceId()) == null)
                                        {
                                            Debug.LogWarningFormat("Fix a broken structure order: {0} - eid: {1} did: {2}", info.getUserGameId(), structure.getInstanceId(), structure.getEntityDatabaseID());
                                            islandChanges = true;
                                            SortedDictionary<int, Quest> quests = GameServerState.Instance.getQuestManager().createQuestOrder(this, structure, structure.getIslandDatabaseID());
                                            GameServerState.Instance.registerDynamicQuests(this, quests);
                                        }
                                    }
                                }
                            }
                            else if (e is Monster) // for fixing brokenMonster orders
                            {
                                // A monster without an order gets a new one. A monster that has
                                // one is checked further only on the core island, and only when
                                // the static version actually changed.
                                Quest quest = GameServerState.Instance.getOrder(e.getInstanceId());
                                Monster monster = e as Monster;
                                if (quest == null)
                                {

                                    // fix a broken monster order
                                    Debug.LogWarningFormat("Fix a broken monster order: {0} => {1}", info.getUserGameId(), monster.getIslandDatabaseID());
                                    islandChanges = true;
                                    SortedDictionary<int, Quest> quests = GameServerState.Instance.getQuestManager().createQuestOrder(this, monster, monster.getIslandDatabaseID());
                                    GameServerState.Instance.registerDynamicQuests(this, quests);
                                }
                                else
                                {

                                    // Each MONSTER_FEED_ORDER goal names an item id in its value.
                                    // The whole order is replaced when any such item no longer
                                    // exists or is above the player's level: for example, a
                                    // level-12 item for a level-10 player. The old order is
                                    // removed before the new one is created.
                                    if (island.getIslandDatabaseId() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId() && differentVersion)
                                    {
                                        bool replaceQuest = false;
                                        for (int i = 0; i < quest.data.goals.Count; ++i)
                                        {
                                            QuestGoalBase goal = quest.data.goals.get(i);
                                            if (goal.eventName == QuestEventName.MONSTER_FEED_ORDER)
                                            {
                                                // get item we're looking for
                                                EntityStatic needEnt = (EntityStatic)GameServerState.Instance.getStaticData().getItemByID((int)goal.value);
                                                if (needEnt == null || needEnt.getLevel() > getLevel())
                                                {
                                                    if (needEnt == null)
                                                    {
                                                        Debug.LogWarningFormat("Monster order included null item (removed)");
                                                    }
                                                    else
                                                    {
                                                        Debug.LogWarningFormat("Monster order item wrong level: {0}({1}) Player: {2}", needEnt.name, needEnt.getLevel(), getLevel());
                                                    }
                                                    replaceQuest = true;
                                                }
                                            }
                                        }

                                        if (replaceQuest)
                                        {
                                            islandChanges = true;
                                            Debug.LogWarningFormat("Fix a broken monster order: {0}", info.getUserGameId());
                                            GameServerState.Instance.getQuestManager().removeDynamicOrder(this, quest.data.getDatabaseID());
                                            SortedDictionary<int, Quest> quests = GameServerState.Instance.getQuestManager().createQuestOrder(this, monster, monster.getIslandDatabaseID());
                                            GameServerState.Instance.registerDynamicQuests(this, quests);
                                        }
                                    }
                                }
                            }

                            // Entities sharing an instance id are resolved here. keepCurrent
                            // decides whether this copy replaces the stored one (which is then
                            // queued for removal) or is removed itself. Each case marks the state
                            // as changed.
                            if (lookupSet.ContainsKey(e.getInstanceId()))
                            {
                                bool keepCurrent = true;
                                TempLookup lookupInstance = lookupSet[e.getInstanceId()];
                                if (e.inLimbo() || lookupInstance.entity.inLimbo())
                                {
                                    if (tele == null) tele = findTeleporter();
                                    int[] teleporterSettings = null;
                                    if (tele != null)
                                    {
                                        teleporterSettings = tele.craftingQueue.internalGetSpecializedData();
                                    }

                                    // The teleporter's specialized data holds an instance id at
                                    // index 2. When it names this id, the copy in limbo is kept;
                                    // otherwise the copy not in limbo is kept. For example, if
                                    // this copy is in limbo and the teleporter names it, looking =
                                    // true equals inLimbo = true, so this copy wins.
                                    bool looking = (teleporterSettings != null && teleporterSettings[2] == lookupInstance.entityId);

                                    keepCurrent = looking == e.inLimbo();
                                }
                                else if (island.getIslandDatabaseId() == lookupInstance.islandId)
                                {
                                    // On the same island the higher level wins. A tie keeps the
                                    // copy seen first.
                                    keepCurrent = e.getLevel() > lookupInstance.entity.getLevel();
                                }
                                else
                                {
                                    // On different islands the copy on the higher island id wins,
                                    // whatever the levels.
                                    keepCurrent = island.getIslandDatabaseId() > lookupInstance.islandId;
                                }


                                // bigger level, yay!
                                if (keepCurrent)
                                {
                                    // The earlier copy is queued for removal and this copy takes
                                    // its place in lookupSet, so later duplicates are compared
                                    // against the winner.
                                    TempLookup tl = lookupSet[e.getInstanceId()];
                                    removalQueue.Add(tl);

                                    TempLookup newValue = new TempLookup();
                                    newValue.islandId = island.getIslandDatabaseId();
                                    newValue.gridId = gameGrid.getGridId();
                                    newValue.entityId = e.getInstanceId();
                                    newValue.entity = e;
                                    lookupSet[e.getInstanceId()] = newValue;
                                }
                                else
                                {
                                    // new one is smaller
                                    TempLookup tl = new TempLookup();
                                    // The losing current copy is queued for removal with its own
                                    // location, and lookupSet keeps the earlier entry.
                                    tl.entity = e;
                                    tl.islandId = island.getIslandDatabaseId();
                                    tl.gridId = gameGrid.getGridId();
                                    tl.entityId = e.getInstanceId();
                                    removalQueue.Add(tl);
                                }
                                islandChanges = true;
                                Debug.LogWarningFormat("Duplicate entity: {0}", info.getUserGameId());
                            }
                            else
                            {
                                // add it to the set
                                TempLookup newValue = new TempLookup();
                                newValue.islandId = island.getIslandDatabaseId();
                                newValue.gridId = gameGrid.getGridId();
                                newValue.entityId = e.getInstanceId();
                                newValue.entity = e;
                                lookupSet.Add(e.getInstanceId(), newValue);
                            }
                        }

                        // remove any useless duplicates
                        foreach (TempLookup removal in removalQueue)
                        {
                            // The grid is found again by the ids stored at queue time, which can
                            // differ from the grid just walked.
                            getIslandByID(removal.islandId).getGridByID(removal.gridId).removeEntity(removal.entity);
                            Debug.LogWarningFormat("Remove a duplicate entity: {0} - id: {1} level: {2}", info.getUserGameId(), removal.entityId, removal.entity.getLevel());
                        }
                    }
                }
            }

            // delete any broken orders in Orders that reference non-existent instances
            // want to be safe cannot cause complete data-loss on delete command, just find the thing and check existence.
            if (serverDeletestrayOrders.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                // Orders with a non-negative key are treated as instance ids. Those whose entity
                // can no longer be found are collected first, then logged and removed, because the
                // map cannot change while its keys are enumerated. Negative keys are never
                // checked.
                List<int> removeQueue = new List<int>();
                foreach (int i in orderMap.Keys)
                {
                    if (i >= 0)
                    {
                        WorldEntity checkItem = findItemInstance(i);
                        if (checkItem == null)
                        {
                            removeQueue.Add(i); // remove the broken order from the hashmap
                        }
                    }
                }
                if (removeQueue.Count > 0)
                {
                    Debug.LogWarningFormat("Removing old orders for: {0} - count: {1}", info.getUserGameId(), removeQueue.Count);
                }

                foreach (int remove in removeQueue)
                {
                    Debug.LogWarningFormat("Removed quest: \n{0}", orderMap[remove].toJson().toString());
                    removeOrder(remove);
                }
            }

            // Only a market of exactly 20 slots is reset, to the static starting slot count. Any
            // other size is left alone.
            if (serverFixMarket.brokenIn(info.getStaticDataVersion()))
            {
                if (getMarket().size == 20)
                {
                    getMarket().size = GameServerState.Instance.getStaticData().getPlayerStaticState().marketStartingSlots;
                    islandChanges = true;
                    Debug.LogWarningFormat("Fixing market size: {0}", info.getUserGameId());
                }
            }

            // Hand out first set of favorites
            if (serverGiveFavorites.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                // An empty removal list is passed, so the selection counts only the player's
                // current favorites. The chosen ids are looked up through GameServerState and
                // marked as favorites.
                List<int> randFavIds = selectRandomFavoriteMonsters(new List<int>());
                for (int j = 0; j < randFavIds.Count; j++)
                {
                    favoriteMonster(GameServerState.Instance.findItemInstance(randFavIds[j]), true);
                }
                Debug.LogWarningFormat("Handing out favorites on upgrade: {0}", info.getUserGameId());
                islandChanges = true;
            }

            if (serverTeleportTutorialBroken.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                // Only runs when a teleporter was seen and its crafting queue has an item at the
                // front. Quests 310 and 311 are then completed and collected if active. If a quest
                // is not active, its id is added to the collected list unless it is already there.
                // The matches are only recorded inside the loop, and collection runs after it
                // ends.
                CraftingQueuedItem teleportItem = tele != null ? tele.craftingQueue.peek() : null;
                if (teleportItem != null)
                {
                    bool fix = false;
                    Quest tpInside2 = null;
                    Quest tpOutside2 = null;
                    foreach (Quest quest in getActiveQuests())
                    {
                        // tp inside to outside
                        if (quest.getStaticQuest().getDatabaseID() == 310)
                        {
                            fix = true;
                            tpInside2 = quest;
                        }
                        if (quest.getStaticQuest().getDatabaseID() == 311) // tp outside to inside
                        {
                            fix = true;
                            tpOutside2 = quest;
                        }
                    }

                    if (fix)
                    {
                        Debug.LogWarningFormat("Fixing the teleporter tutorial: {0}", info.getUserGameId());

                        if (tpInside2 != null)
                        {
                            tpInside2.log.result = true;
                            GameServerState.Instance.getQuestManager().collectQuest(this, tpInside2);
                        }
                        else if (!getCollectedQuests().Contains(310))
                        {
                            getCollectedQuests().Add(310);
                        }

                        if (tpOutside2 != null)
                        {
                            tpOutside2.log.result = true;
                            GameServerState.Instance.getQuestManager().collectQuest(this, tpOutside2);
                        }
                        else if (!getCollectedQuests().Contains(311))
                        {
                            getCollectedQuests().Add(311);
                        }

                        islandChanges = true;
                    }
                }
            }

            // A daily board whose position has gone past its last square (for example, 10 on a
            // board of length 10) is moved by advanceToken(0).
            if (serverNovemberBroken.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                if (GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland() != null)
                {
                    if (spinnerData.dailyBoardId != 0)
                    {
                        SpinnerBoardProgress stuckBoard = spinnerData.spinnerBoardProgress[spinnerData.dailyBoardId];
                        if (stuckBoard != null)
                        {
                            if (stuckBoard.getPosition() > (stuckBoard.getStaticData().boardLength - 1))
                            {
                                stuckBoard.advanceToken(0);
                                islandChanges = true;
                                Debug.LogWarningFormat("fixing november spinnerboard: {0}", info.getUserGameId());
                            }
                        }
                    }
                }
            }

            // Streaks longer than one cycle are traded for spinner spins. For example, 13 days
            // gives 13 / 5 = 2 spins and leaves 13 - 10 = 3 days. Exactly 5 days is not above the
            // limit and is left alone.
            if (serverDailyStreak.requiresFix(info.getStaticDataVersion(), targetStaticDataVersion, lastLogin))
            {
                if (spinnerData != null && spinnerData.consecutiveDays > CONSECUTIVE_DAYS_RESTART)
                {
                    // NOT counting timestamp manipulation here up to 24hrs.
                    Debug.LogWarningFormat("Fixing DailyStreak: {0}", info.getUserGameId());
                    islandChanges = true;

                    int count = spinnerData.consecutiveDays / 5;
                    addItem(InventoryType.Default, GameServerStateBase.SpinnerSpinID(), count);
                    spinnerData.consecutiveDays -= (CONSECUTIVE_DAYS_RESTART * count);
                }
            }

            if (serverDailyStreak.brokenIn(info.getStaticDataVersion()))
            {
                if (spinnerData != null && spinnerData.consecutiveDays > 25)
                {
                    Debug.LogWarningFormat("Partially fixing DailyStreak: {0}", info.getUserGameId());
                    // Streaks above 25 are cut down, leaving one cycle on top of the remainder.
                    // For example, 27 days gives count = 27 / 5 - 1 = 4, and the streak drops to
                    // 27 - 20 = 7.
                    int count = spinnerData.consecutiveDays / CONSECUTIVE_DAYS_RESTART - 1;
                    addToTokenBox(when.getLong(), GameServerStateBase.SpinnerSpinID(), count);
                    spinnerData.consecutiveDays -= (CONSECUTIVE_DAYS_RESTART * count);
                }
            }

            // This check tests the target client version, not the static data version, and is
            // skipped when 297 is already collected. It fires when 299 is collected, or when an
            // active 299 is done. Active 297 and 299 are then completed and collected after the
            // loop, and 297 is added to the collected list directly when it is not active.
            if (serverDiceTutorialBroken.brokenIn(targetClientVersion) && !getCollectedQuests().Contains(297))
            {
                bool fix = false;
                Quest diceV2 = null;
                Quest dicePlay = null;

                // user has completed the tut, but not collected it
                if (getCollectedQuests().Contains(299))
                {
                    fix = true;
                }

                foreach (Quest quest in getActiveQuests())
                {
                    if (quest.getStaticQuest().getDatabaseID() == 297)
                    {
                        dicePlay = quest;
                    }
                    else if (quest.getStaticQuest().getDatabaseID() == 299 && quest.IsDone)
                    {
                        diceV2 = quest;
                        fix = true;
                    }
                }

                if (fix)
                {
                    Debug.LogWarningFormat("Fixing the dice tutorial: {0}", info.getUserGameId());
                    if (dicePlay != null)
                    {
                        dicePlay.log.result = true;
                        GameServerState.Instance.getQuestManager().collectQuest(this, dicePlay);
                    }
                    else
                    {
                        getCollectedQuests().Add(297);
                    }

                    if (diceV2 != null)
                    {
                        diceV2.log.result = true;
                        GameServerState.Instance.getQuestManager().collectQuest(this, diceV2);
                    }

                    islandChanges = true;
                }
            }



            if (islandChanges)
            {
                Debug.LogWarningFormat("Update Static Data DONE: {0} => {1} - Loaded: {2}", info.getStaticDataVersion(), targetStaticDataVersion, GameServerState.Instance.getStaticDataVersion());
            }

            // True when any repair changed the state. Refreshing the island static references
            // alone does not set it.
            return islandChanges;
        }

        /// <summary>
        /// Entities other than monsters are ignored, as is a null entity.
        /// </summary>
        void favoriteMonster(WorldEntity ent, bool favorite)
        {
            if (ent is Monster)
            {
                Monster monster = ent as Monster;
                if (monster != null)
                {
                    monster.favoriteMonster(favorite);
                }
            }
        }

        /// <summary>
        /// Registers the entity in the flat index and then on its island, or on the limbo island
        /// when it is in limbo. Add throws on an instance id that is already present, so a move
        /// must remove the entity first.
        /// </summary>
        public void addInstanceItem(WorldEntity e)
        {
            worldEntityMap.Add(e.getInstanceId(), e);
            if (!e.inLimbo())
            {
                Island island = getIslandByID(e.getIslandDatabaseID());

                island.addInstanceItem(e);
            }
            else
            {
                limbo().addInstanceItem(e);
            }
        }

        /*
			this is NOT a lookup, it deletes
		*/
        public void destroyInstanceItem(WorldEntity e)
        {
            // Before the entity is removed, its order is dropped through the quest manager: the
            // boat order for boat structures, the regular order for other structures and for
            // monsters when one exists. Other entity types are just removed.
            if (e.getObjectType() == EntityType.STRUCTURE)
            {
                if (GameServerStateBase.isBoat(e))
                {
                    GameServerState.Instance.getQuestManager().removeBoatOrder(this, (Structure)e);
                }
                else if (getOrderMap().ContainsKey(e.getInstanceId()))
                {
                    GameServerState.Instance.getQuestManager().removeOrder(this, e);
                }
            }
            else if (e.getObjectType() == EntityType.MONSTER)
            {
                if (getOrderMap().ContainsKey(e.getInstanceId()))
                {
                    GameServerState.Instance.getQuestManager().removeOrder(this, e);
                }
            }

            removeInstanceItem(e);
        }

        /// <summary>
        /// Mirrors addInstanceItem: the entity leaves the flat index and then its island, or limbo.
        /// The island is chosen from the entity's current position, so this must run before the
        /// position changes.
        /// </summary>
        protected void removeInstanceItem(WorldEntity e)
        {
            worldEntityMap.Remove(e.getInstanceId());
            if (!e.inLimbo())
            {
                Island island = getIslandByID(e.getIslandDatabaseID());
                island.removeInstanceItem(e);
            }
            else
            {
                limbo().removeInstanceItem(e);
            }
        }

        /// <summary>
        /// Returns the island's own item collection. Since getIslandByID falls back to limbo for
        /// unknown ids, an unknown id yields limbo's items.
        /// </summary>
        public System.Collections.Generic.IEnumerable<WorldEntity> getIslandItems(int islandId)
        {
            Island island = getIslandByID(islandId);
            if (island != null)
            {
                return island.getInstanceItems();
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, so callers can change the islands while iterating the
        /// result.
        /// </summary>
        public System.Collections.Generic.IEnumerable<WorldEntity> getInstanceItems()
        {
            List<WorldEntity> entities = new List<WorldEntity>();

            foreach (Island island in islandMap.Values)
            {
                IEnumerable<WorldEntity> islandMap = island.getInstanceItems();
                foreach (WorldEntity entity in islandMap)
                {
                    entities.Add(entity);
                }
            }

            return entities;
        }

        /// <summary>
        /// Adds up the vault limit table at the level of each matching structure on the island. For
        /// example, vaults at levels 1 and 3 give table(1) + table(3). With no vaults the limit is
        /// 0.
        /// </summary>
        public int getPlayerInventoryLimit(int islandId, int vaultId)
        {
            int limit = 0;
            Island getIsland = getIslandByID(islandId);
            foreach (WorldEntity entity in getIsland.getInstanceItems())
            {
                if (entity.getEntityDatabaseID() == vaultId)
                {
                    // is this a vault?
                    Structure vault = entity as Structure;
                    limit += GameServerState.Instance.getStaticData().getPlayerStaticState().getVaultLimit().tableInt(vault.getLevel());
                }
            }

            return limit;
        }

        /// <summary>
        /// Returns the first entity whose stored position equals (x, y) exactly, in ascending
        /// instance-id order. Tiles covered by a larger entity but not at its origin do not match.
        /// </summary>
        public WorldEntity findGridItem(int islandId, int gridId, int x, int y)
        {
            SortedDictionary<int, WorldEntity> entityMap = getGridItems(islandId, gridId);
            if (entityMap != null)
            {
                foreach (WorldEntity e in entityMap.Values)
                {
                    if (e.getX() == x && e.getY() == y)
                    {
                        return e;
                    }
                }
            }
            return null;
        }

        public SortedDictionary<int, WorldEntity> getGridItems(int islandId, int gridId)
        {
            Island island = getIslandByID(islandId);
            if (island != null)
            {
                return island.getGridItems(gridId);
            }
            return null;
        }

        /// <summary>
        /// Remove, reposition, re-add, in that order: removal has to find the entity at its old
        /// island, and re-adding keys it under the new one.
        /// </summary>
        public void moveItem(WorldEntity e, int newIsland, int newGrid, int newX, int newY, bool flip)
        {
            removeInstanceItem(e);
            e.internalSetPosition(newIsland, newGrid, newX, newY, flip);
            addInstanceItem(e);
        }

        public StorageMeta getStorageItem(int instanceId)
        {
            if (storage.ContainsKey(instanceId))
            {
                return storage[instanceId];
            }
            return null;
        }

        public SortedDictionary<int, StorageMeta> getStorageItems()
        {
            return storage;
        }

        /// <summary>
        /// Returns stored items whose recorded source island matches and whose static type equals
        /// `type`. Storage entries with no live entity are skipped.
        /// </summary>
        public List<WorldEntity> getStorageItems(EntityType type, int islandId)
        {
            List<WorldEntity> entities = new List<WorldEntity>();
            foreach (KeyValuePair<int, StorageMeta> kvp in storage)
            {
                if (kvp.Value.getIslandId() == islandId)
                {
                    WorldEntity toAdd = findItemInstance(kvp.Key);
                    if (toAdd != null && toAdd.getStaticData().getType() == type)
                    {
                        entities.Add(toAdd);
                    }
                }
            }

            return entities;
        }


        public bool inStorage(WorldEntity item)
        {
            return storage.ContainsKey(item.getInstanceId());
        }

        /// <summary>
        /// Records the source island, then parks the item at island 0, grid 0, (0, 0). Placement
        /// goes through getIslandByID, which gives the limbo island when island 0 is not in
        /// islandMap. Storing an item that is already stored throws, because Add rejects the
        /// duplicate key.
        /// </summary>
        public void placeInStorage(WorldEntity item)
        {
            storage.Add(item.getInstanceId(), new StorageMeta(item.getInstanceId(), item.getIslandDatabaseID()));
            moveItem(item, 0, 0, 0, 0, false);
        }

        /// <summary>
        /// An item that was never stored is still moved, and the storage removal is then skipped.
        /// </summary>
        public void removeFromStorage(WorldEntity item, int islandId, int gridId, int x, int y, bool flip)
        {
            // remove from main list 
            moveItem(item, islandId, gridId, x, y, flip);
            // remove from storage
            if (storage.ContainsKey(item.getInstanceId()))
            {
                storage.Remove(item.getInstanceId());
            }
        }

        public WorldEntity findItemInstance(int itemId)
        {
            if (worldEntityMap.ContainsKey(itemId))
            {
                return worldEntityMap[itemId];
            }
            return null;
        }

        public SpinnerBoardProgress getBoardProgress(int boardInstanceId)
        {
            if (spinnerData.spinnerBoardProgress.ContainsKey(boardInstanceId))
            {
                return spinnerData.spinnerBoardProgress[boardInstanceId];
            }
            return null;
        }

        /// <summary>
        /// Sets the daily board id and stores the board under its static database id, replacing any
        /// earlier progress for that board.
        /// </summary>
        public void registerActiveBoard(SpinnerBoardProgress newBoard)
        {
            spinnerData.dailyBoardId = newBoard.getStaticData().getDatabaseID();
            spinnerData.spinnerBoardProgress[newBoard.getStaticData().getDatabaseID()] = newBoard;
        }

        public SpinnerBoardProgress getActiveBoardProgress()
        {
            return getBoardProgress(spinnerData.dailyBoardId);
        }

        public int generateInstanceId()
        {
            instanceIdCounter++;
            return instanceIdCounter;
        }

        /// <summary>
        /// After the quest-id split, ids step down by 2 and are forced odd. For example, -5 gives
        /// -7, and an even -6 gives (-8) | 1 = -7. Before the split, ids simply drop by 1.
        /// </summary>
        public int generateQuestId()
        {
            if (serverGeneratedQuests.fixedIn(info.getStaticDataVersion()))
            {
                questIdCounter = (questIdCounter - 2) | 1;
            }
            else
            {
                questIdCounter--;
            }

            return questIdCounter;
        }

        /// <summary>
        /// After the split, server ids drop by 2 from an even start and stay even. Before it, this
        /// falls back to the client counter.
        /// </summary>
        public int generateServerQuestId()
        {
            if (serverGeneratedQuests.fixedIn(info.getStaticDataVersion()))
            {
                serverQuestIdCounter -= 2;
            }
            else
            {
                questIdCounter--; // this function should not be called when we dont fix it, but it does not matter
                return questIdCounter;
            }

            return serverQuestIdCounter;
        }

        public RNG getMyGlobalRNG()
        {
            return myGlobalRNG;
        }

        public void internalSetMyGlobalRNG(RNG newRng) // useful for unit tests, please do not alter for needs other than that as it goes unvalidated
        {
            myGlobalRNG = newRng;
        }

        /// <summary>
        /// Uses the indexer, so refilling from an island that is already indexed overwrites entries
        /// instead of throwing.
        /// </summary>
        protected void fillEntityMap(Island island)
        {
            foreach (WorldEntity e in island.getInstanceItems())
            {
                worldEntityMap[e.getInstanceId()] = e;
            }
        }

        /// <summary>
        /// Throws if the island id is already present. Its entities are then indexed.
        /// </summary>
        public void addIslandDirectly(Island island)
        {
            islandMap.Add(island.getIslandDatabaseId(), island);
            fillEntityMap(island);
        }

        public Island addIslandGridless(int islandId)
        {
            Island island = new Island(getUserId(), islandId);
            addIslandDirectly(island);
            return island;
        }

        /// <summary>
        /// The island is registered gridless first, then filled with its initial content. It is
        /// indexed again afterwards so the newly created entities become findable.
        /// </summary>
        public void addIslandPopulated(int islandId, ServerTime when)
        {
            Island island = addIslandGridless(islandId);
            island.addIslandInitial(when);
            fillEntityMap(island);
        }

        /// <summary>
        /// Creates the island gridless when missing, builds the grid with its content, then
        /// re-indexes the whole island.
        /// </summary>
        public void addGridPopulated(int islandId, int gridId, ServerTime when)
        {
            if (!hasIsland(islandId))
            {
                addIslandGridless(islandId);
            }
            islandMap[islandId].addGridPopulated(gridId, when);
            fillEntityMap(islandMap[islandId]);
        }

        public bool hasIsland(int islandId)
        {
            return islandMap.ContainsKey(islandId);
        }

        public bool hasGrid(int islandId, int gridId)
        {
            return islandMap.ContainsKey(islandId) && islandMap[islandId].getGridByID(gridId) != null;
        }

        /// <summary>
        /// Replaces any order already stored under the same id.
        /// </summary>
        public void addOrder(int questId, Quest quest)
        {
            orderMap[questId] = quest;
        }

        public void removeOrder(int questId)
        {
            if (orderMap.ContainsKey(questId))
            {
                orderMap.Remove(questId);
            }
        }


        public SortedDictionary<int, Quest> getOrderMap()
        {
            return orderMap;
        }
        public ServerTime getLastDailySpin()
        {
            return spinnerData.lastDailySpin;
        }

        public void setLastDailySpin(ServerTime val)
        {
            spinnerData.lastDailySpin = val;
        }

        /// <summary>
        /// The next spin is one day after the last one. getConsecutiveDays uses it to decide
        /// whether a streak is over.
        /// </summary>
        public ServerTime getNextDailySpin()
        {
            return spinnerData.lastDailySpin.nextDay();
        }

        public void setConsecutiveDays(int val)
        {
            spinnerData.consecutiveDays = val;
        }

        /// <summary>
        /// A streak of exactly 5 reads as 0 once the next spin is due, so a finished cycle starts
        /// again. Any streak reads as 0 once `when` is past the day after the next spin. Otherwise
        /// the stored count is returned.
        /// </summary>
        public int getConsecutiveDays(ServerTime when)
        {
            if (spinnerData.consecutiveDays == 5 && when.isEqualOrAfter(getNextDailySpin()))
            { // consecutive days reset to 0 so tip over the 5 day boost illusion
                return 0;
            }


            if (when.isAfter(getNextDailySpin().nextDay()))
            { // consecutive days should now be broken
                return 0;
            }


            return spinnerData.consecutiveDays;
        }

        public MailSystem.Mailbox mailbox { get; set; }
        public MailSystem.TokenBox tokenBox { get; set; }

        // NEW collection timer section
        int tokenCollectTimerId
        {
            // Static id of the time-stamp entity that records the last token collection.
            get
            {
                return GameServerState.Instance.getStaticData().getPlayerStaticState().getLastTokenCollected().getDatabaseID();
            }
        }

        public void setLatestTokenCollected(ServerTime newTime)
        {
            latestTokenCollected = newTime;
        }

        /// <summary>
        /// The time is stored as a time-stamp entity in the main inventory, so it is saved and
        /// loaded with the inventory. Without a stamp the getter returns an invalid time.
        /// </summary>
        public ServerTime latestTokenCollected
        {
            get
            {
                TimeStampEntity stamp = getInventory().hasTimeStamp(tokenCollectTimerId);
                if (stamp == null)
                {
                    return ServerTime.InvalidTime();
                }
                else
                {
                    return stamp.getTime();
                }
            }

            // A new stamp is created and added to the inventory when none exists yet.
            private set
            {
                TimeStampEntity stamp = getInventory().hasTimeStamp(tokenCollectTimerId);
                if (stamp == null)
                {
                    stamp = new TimeStampEntity(tokenCollectTimerId, value);
                    getInventory().addTimeStamp(stamp);
                }
                else
                {
                    stamp.setTime(value);
                }
            }
        }
        /// <summary>
        /// Linear search of the active quests. If several share an id, the last one wins. Returns
        /// null when none matches.
        /// </summary>
        public Quest getQuest(int questId)
        {
            Quest quest = null;
            foreach (Quest actQuest in activeQuests)
            {
                if (actQuest.data.getDatabaseID() == questId)
                {
                    quest = actQuest;
                }
            }
            return quest;
        }

        /// <summary>
        /// Same search over active achievements: the last match wins, or null when none matches.
        /// </summary>
        public Quest getAchievement(int achievementId)
        {
            Quest retQuest = null;
            foreach (Quest ach in activeAchievements)
            {
                if (ach.data.getDatabaseID() == achievementId)
                {
                    retQuest = ach;
                }
            }
            return retQuest;
        }

        public PlayerInfo getInfo()
        {
            return info;
        }
        public void setInfo(PlayerInfo info)
        {
            this.info = info;
        }
        public string getUserId()
        {
            return info.getUserId();
        }
        public string getUserGameId()
        {
            return info.getUserGameId();
        }
        public string getFriendCode()
        {
            return info.getFriendCode();
        }
        public void setFacebookId(string id)
        {
            info.setFacebookId(id);
        }
        public string getFacebookId()
        {
            return info.getFacebookId();
        }
        public string getDisplayName()
        {
            return info.getDisplayName();
        }
        public void setDisplayName(string name)
        {
            info.setDisplayName(name);
        }
        public string getDisplayMessage()
        {
            return info.getDisplayMessage();
        }
        public void setDisplayMessage(string message)
        {
            info.setDisplayMessage(message);
        }
        public string getDisplayImage()
        {
            return info.getDisplayImage();
        }
        public void setDisplayImage(string image)
        {
            info.setDisplayImage(image);
        }
        public void setGameCenterId(string id)
        {
            info.setGameCenterId(id);
        }
        public int getLevel()
        {
            return info.getLevel();
        }
        public void internalSetLevel(int l)
        {
            info.setLevel(l);
        }

        public List<Quest> getActiveAchievements()
        {
            return activeAchievements;
        }

        public List<Quest> getActiveQuests()
        {
            return activeQuests;
        }

        public List<int> getCompletedQuests()
        {
            return completedQuests;
        }

        public List<int> getCollectedQuests()
        {
            return collectedQuests;
        }

        /// <summary>
        /// Always the first inventory in the list. The constructors and inventoryFromJson put
        /// exactly one there.
        /// </summary>
        public Inventory getInventory()
        {
            return inventory[0];
        }

        public Inventory getEscrow()
        {
            return inventoryEscrow;
        }

        public void addToTokenBox(long time, int entityId, int count)
        {
            // do nothin'
        }

        public PlayerMarket getMarket()
        {
            return market;
        }

        public void setMarket(PlayerMarket market)
        {
            this.market = market;
        }

        public void setTokenBox(TokenBox tokenBox)
        {
            this.tokenBox = tokenBox;
        }



        public AdSegmentData getAdSegmentData() { return adData; }
        public void setAdSegmentData(AdSegmentData adData)
        {
            this.adData = adData;
        }

        public VoterBox getVoterBox() { return voterBox; }
        public void setVoterBox(VoterBox voterBox)
        {
            this.voterBox = voterBox;
        }


        /// <summary>
        /// Looks up the limbo island by its static id. The indexer throws if the player does not
        /// have it.
        /// </summary>
        public Island limbo()
        {
            return islandMap[GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland().getDatabaseID()];
        }

        public List<Island> getIslands()
        {
            List<Island> islands = new List<Island>();
            foreach (KeyValuePair<int, Island> item in islandMap)
            {
                islands.Add(item.Value);
            }

            return islands;
        }

        /// <summary>
        /// Ids not in islandMap fall back to the limbo island. Callers therefore get limbo instead
        /// of null for an unknown id.
        /// </summary>
        public Island getIslandByID(int id)
        {
            if (islandMap.ContainsKey(id))
            {
                return islandMap[id];
            }
            // fix for teleporting to limbo then dying
            return islandMap[GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland().getDatabaseID()];
        }

        public SortedDictionary<string, Friend> getFriendList()
        {
            return friendMap;
        }

        /// <summary>
        /// A friend whose user id is already present is ignored; the first entry stays.
        /// </summary>
        public void addFriend(Friend friend)
        {
            if (!friendMap.ContainsKey(friend.getUserId()))
            {
                friendMap.Add(friend.getUserId(), friend);
            }
        }

        public void removeFriend(string friendUserId)
        {
            friendMap.Remove(friendUserId);
        }

        public void setFriends(SortedDictionary<string, Friend> friends)
        {
            friendMap = friends;
        }

        public JsonObject toJson()
        {
            return toJsonObjectBuilder().build();
        }

        /// <summary>
        /// Clients below version 5691 get the full save. Newer ones get only the version, islands
        /// and quests, the visitor form of player info, and the market.
        /// </summary>
        public JsonObject toVisitJson()
        {
            if (GameServerState.Instance.getClientVersion() < 5691)
            {
                return toJson();
            }

            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            addPublicDataToJson(json);
            json.add(PLAYER_INFO_KEY, info.toVisitorJson(GameServerStateBase.getJsonFactory().createObjectBuilder()));
            json.add(MARKET_KEY, marketToJson());

            return json.build();
        }

        protected virtual JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            return toJson(json);
        }

        /// <summary>
        /// Public data (version, islands, quests) is written before private data. Subclasses can
        /// override either part.
        /// </summary>
        protected virtual JsonObjectBuilder playerToJson(JsonObjectBuilder playerJson)
        {
            addPublicDataToJson(playerJson);
            addPrivateDataToJson(playerJson);

            return playerJson;
        }

        /// <summary>
        /// The full save adds market, mail and token box on top of the player sections. Each is
        /// wrapped under its own key again by the add*Json helpers.
        /// </summary>
        protected virtual JsonObjectBuilder toJson(JsonObjectBuilder playerJson)
        {
            playerToJson(playerJson);

            // public
            playerJson.add(MARKET_KEY, marketToJson());
            playerJson.add(MAIL_KEY, mailboxToJson());
            playerJson.add(TOKENBOX_KEY, tokenBoxToJson());
            return playerJson;
        }

        protected virtual void addPublicDataToJson(JsonObjectBuilder playerJson)
        {
            int clientVersion = GameServerState.Instance.getClientVersion();

            playerJson.add(VERSION_KEY, clientVersion);
            playerJson.add(ISLANDS_KEY, islandsToJson());
            playerJson.add(QUESTS_KEY, questToJson());
        }

        protected virtual void addPrivateDataToJson(JsonObjectBuilder playerJson)
        {
            playerJson.add(PLAYER_INFO_KEY, playerInfoToJson());
            playerJson.add(INVENTORY_KEY, inventoryToJson());
            playerJson.add(SPINNER_PROGRESS_KEY, spinnersToJson());
            playerJson.add(TESTER_KEY, testerToJson());
            playerJson.add(AD_SEGMENT_DATA_KEY, AdSegmentDataToJson());
            playerJson.add(VOTERBOX_KEY, voterBoxToJson());
        }

        public JsonObject questToJson()
        {
            return addQuestJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addQuestJson(JsonObjectBuilder json)
        {
            // Both quest counters and both quest RNG states are saved here. serverRNG is written
            // only when set.
            json.add(QUEST_COUNTER_KEY, questIdCounter);
            json.add(QUEST_RNG_KEY, questRNG.toJson());
            if (serverRNG != null)
            {
                json.add(SERVER_RNG_KEY, serverRNG.toJson());
            }
            // Orders go in the same quest section, and questsFromJson reads them back with
            // jsonToDict.
            json.add(ORDERS_KEY, QuestBase.dictToJson(orderMap));
            JsonArrayBuilder activeBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (Quest act in activeQuests)
            {
                activeBuilder.add(act.toJson());
            }
            json.add(ACTIVE_QUESTS_KEY, activeBuilder);


            JsonArrayBuilder completedBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (var act in completedQuests)
            {
                completedBuilder.add(act);
            }
            json.add(COMPLETED_QUESTS_KEY, completedBuilder);

            JsonArrayBuilder collectedBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (var act in collectedQuests)
            {
                collectedBuilder.add(act);
            }
            json.add(COLLECTED_QUESTS_KEY, collectedBuilder);


            JsonArrayBuilder achieveBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (Quest ach in activeAchievements)
            {
                achieveBuilder.add(ach.toJson());
            }
            json.add(ACTIVE_ACHIEVEMENTS_KEY, achieveBuilder);
            json.add(SERVER_QUEST_COUNTER_KEY, serverQuestIdCounter);

            return json;
        }

        public JsonObject playerInfoToJson()
        {
            return addPlayerInfoJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addPlayerInfoJson(JsonObjectBuilder json)
        {
            info.toJson(json, true);
            return json;
        }

        public JsonObject islandsToJson()
        {
            return addIslandsJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addIslandsJson(JsonObjectBuilder json)
        {
            JsonArrayBuilder islandJson = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (Island island in islandMap.Values)
            {
                islandJson.add(island.toJson());
            }
            json.add(ISLANDS_KEY, islandJson);
            return json;
        }

        public JsonObject testerToJson()
        {
            return addTesterJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addTesterJson(JsonObjectBuilder json)
        {
            if (cheatTime > 0)
            {
                json.add(CHEAT_TIME_KEY, cheatTime);
            }

            // Saves the active time including this session. For example, 100 stored seconds plus
            // 30 seconds since sessionStart writes 130.
            json.add(ACTIVE_TIME_KEY, activeTime + (sessionStart.elapsedSeconds(GameServerState.Instance.internalNow())));
            json.add(ACCOUNT_TIME_KEY, testerAccountCreation.getLong());

            return json;
        }

        public JsonObject marketToJson()
        {
            return addMarketJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        /// <summary>
        /// Writes nothing when the market is null, which leaves an empty object that marketFromJson
        /// loads as a fresh market.
        /// </summary>
        public JsonObjectBuilder addMarketJson(JsonObjectBuilder json)
        {
            if (market != null)
            {
                json.add(MARKET_KEY, market.toJson());
            }
            return json;
        }

        public JsonObject mailboxToJson()
        {
            return addMailBoxJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addMailBoxJson(JsonObjectBuilder json)
        {
            if (mailbox != null)
            {
                json.add(MAIL_KEY, mailbox.toJson());
            }
            return json;
        }

        public JsonObject tokenBoxToJson()
        {
            return addTokenBoxToJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addTokenBoxToJson(JsonObjectBuilder json)
        {
            if (tokenBox != null)
            {
                json.add(TOKENBOX_KEY, tokenBox.toJson());
            }
            return json;
        }

        /// <summary>
        /// Receives the outer voter-box object and reads the nested key inside it. A missing inner
        /// key gives an empty box.
        /// </summary>
        private void voterBoxFromJson(int dataFormat, JsonObject json)
        {
            if (json.containsKey(VOTERBOX_KEY))
            {
                voterBox = new VoterBox(dataFormat, json.getJsonObject(VOTERBOX_KEY));
            }
            else
            {
                voterBox = new VoterBox();
            }
        }

        public JsonObject voterBoxToJson()
        {
            return addVoterBoxToJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addVoterBoxToJson(JsonObjectBuilder json)
        {
            if (voterBox != null)
            {
                json.add(VOTERBOX_KEY, voterBox.toJson());
            }
            return json;
        }

        public JsonObject inventoryToJson()
        {
            return addInventoryJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public JsonObjectBuilder addInventoryJson(JsonObjectBuilder json)
        {
            json.add(GLOBAL_RNG_KEY, myGlobalRNG.toJson());
            json.add(INSTANCE_COUNTER_KEY, instanceIdCounter);
            json.add(INVENTORY_ITEMS_KEY, inventory[0].toJson());
            json.add(ESCROW_ITEMS_KEY, getEscrow().toJson());
            json.add(STORAGE_KEY, storageToJson());
            return json;
        }

        /// <summary>
        /// Storage from the core island is saved as bare instance ids under STORAGE_KEY. Entries
        /// from any other island are saved as full StorageMeta objects under STORAGE2_KEY, so the
        /// source island survives a reload.
        /// </summary>
        public JsonObjectBuilder storageToJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            JsonArrayBuilder arrayJson = GameServerStateBase.getJsonFactory().createArrayBuilder();
            JsonArrayBuilder arrayJson2 = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (KeyValuePair<int, StorageMeta> kvp in storage)
            {
                if (kvp.Value.getIslandId() == GameServerStateBase.coreIsland().getDatabaseID())
                {
                    arrayJson.add(kvp.Key);
                }
                else
                {
                    arrayJson2.add(kvp.Value.toJson());
                }
            }

            json.add(STORAGE_KEY, arrayJson);
            json.add(STORAGE2_KEY, arrayJson2);

            return json;
        }

        public JsonObject spinnersToJson()
        {
            JsonObjectBuilder spinners = spinnerData.toJsonObjectBuilder();

            return spinners.build();
        }

        public JsonObject AdSegmentDataToJson()
        {
            if (adData != null)
            {
                return adData.toJson();
            }
            return GameServerStateBase.getJsonFactory().createObjectBuilder().build();
        }

        // helper because this should be moved to javax.json
        void addIntJsonArrayToList(List<int> list, JsonArray jsonArray)
        {
            // Appends to the existing list without clearing it first.
            for (int i = 0; i < jsonArray.size(); ++i)
            {
                list.Add(jsonArray.getInt(i));
            }
        }

        // helper because this should be moved to javax.json
        void addQuestJsonArrayToList(List<Quest> list, JsonArray jsonArray, int dataFormat, bool achievment)
        {
            for (int i = 0; i < jsonArray.size(); ++i)
            {
                list.Add(Quest.Create(dataFormat, jsonArray.getJsonObject(i), achievment));
            }
        }

        /// <summary>
        /// The token box is replaced only when the inner key exists; otherwise the current value
        /// stays.
        /// </summary>
        public void tokenBoxFromJson(int dataFormat, JsonObject json)
        {
            if (json.containsKey(TOKENBOX_KEY))
            {
                tokenBox = new TokenBox(dataFormat, json.getJsonObject(TOKENBOX_KEY));
            }
        }

        public void mailFromJson(int dataFormat, JsonObject json)
        {
            if (json.containsKey(MAIL_KEY) )
            {
                mailbox = new Mailbox(dataFormat, json.getJsonObject(MAIL_KEY));
            }
        }

        public void setMailBox(Mailbox mailbox)
        {
            this.mailbox = mailbox;
        }

        /// <summary>
        /// The island map is rebuilt from scratch. Each island gets the current user id and has its
        /// entities indexed, and repeated island ids throw.
        /// </summary>
        void islandsFromJson(int dataFormat, JsonObject json)
        {
            islandMap = new SortedDictionary<int, Island>();
            JsonArray islands = json.getJsonArray(ISLANDS_KEY);
            for (int i = 0; i < islands.size(); ++i)
            {
                addIslandDirectly(new Island(getUserId(), dataFormat, islands.getJsonObject(i)));
            }
        }

        /// <summary>
        /// ORDERS_KEY, QUEST_COUNTER_KEY, QUEST_RNG_KEY and the four quest lists are read without a
        /// presence check. Saves without a server RNG get a freshly seeded one, and saves without a
        /// server quest counter start it at 0.
        /// </summary>
        void questsFromJson(int dataFormat, JsonObject json)
        {
            orderMap = QuestBase.jsonToDict(dataFormat, json.getJsonArray(ORDERS_KEY));
            questIdCounter = json.getInt(QUEST_COUNTER_KEY);
            questRNG = new RNG(json.getJsonObject(QUEST_RNG_KEY));
            if (json.containsKey(SERVER_RNG_KEY))
            {
                serverRNG = new RNG(json.getJsonObject(SERVER_RNG_KEY));
            }
            else
            {
                serverRNG = RNG.create(RNG.createSeed());
            }

            // Quests and achievements are appended to the lists created by the field initializers,
            // with the achievement flag passed through to Quest.Create.
            addQuestJsonArrayToList(activeQuests, json.getJsonArray(ACTIVE_QUESTS_KEY), dataFormat, false);
            addQuestJsonArrayToList(activeAchievements, json.getJsonArray(ACTIVE_ACHIEVEMENTS_KEY), dataFormat, true);
            addIntJsonArrayToList(completedQuests, json.getJsonArray(COMPLETED_QUESTS_KEY));
            addIntJsonArrayToList(collectedQuests, json.getJsonArray(COLLECTED_QUESTS_KEY));

            if (json.containsKey(SERVER_QUEST_COUNTER_KEY))
            {
                serverQuestIdCounter = json.getInt(SERVER_QUEST_COUNTER_KEY);
            }
            else
            {
                serverQuestIdCounter = 0;
            }
        }

        void testerFromJson(int dataFormat, JsonObject json)
        {
            // activeTime falls back to cheatTime when it was not saved.
            cheatTime = json.containsKey(CHEAT_TIME_KEY) ? json.getInt(CHEAT_TIME_KEY) : 0;
            activeTime = json.containsKey(ACTIVE_TIME_KEY) ? json.getJsonNumber(ACTIVE_TIME_KEY).longValue() : cheatTime;

            // necessar for updating normally and for when reset occurs in the name of debugging
            if (json.containsKey(ACCOUNT_TIME_KEY))
            {
                this.testerAccountCreation = new ServerTime(ACCOUNT_TIME_KEY, json);
            }
            else
            {
                // Without a saved account time, the account is dated now plus cheatTime seconds.
                testerAccountCreation = new ServerTime(GameServerState.Instance.internalNow());
                testerAccountCreation.addSeconds(cheatTime);
            }
        }

        void inventoryFromJson(int dataFormat, JsonObject json)
        {
            // The global RNG and instance counter are saved in this section and loaded back from
            // it. Both are required here, as is the item list.
            myGlobalRNG = new RNG(json.getJsonObject(GLOBAL_RNG_KEY)); // the overrides should make the higher level call set this up properly
            instanceIdCounter = json.getInt(INSTANCE_COUNTER_KEY);
            inventory = new List<Inventory>();
            inventory.Add(new Inventory(dataFormat, json.getJsonObject(INVENTORY_ITEMS_KEY)));

            if (json.containsKey(ESCROW_ITEMS_KEY))
            {
                inventoryEscrow = new Inventory(dataFormat, json.getJsonObject(ESCROW_ITEMS_KEY));
            }
            else
            {
                inventoryEscrow = new Inventory();
            }

            if (json.containsKey(STORAGE_KEY))
            {
                storageFromJson(dataFormat, json.getJsonObject(STORAGE_KEY));
            }
            else
            {
                storage = new SortedDictionary<int, StorageMeta>();
            }
        }

        /// <summary>
        /// Meta entries are added first, then legacy bare ids, each tied to the core island. An id
        /// found in both arrays throws on the second Add.
        /// </summary>
        void storageFromJson(int dataFormat, JsonObject json)
        {
            storage = new SortedDictionary<int, StorageMeta>();

            if (json.containsKey(STORAGE2_KEY))
            {
                JsonArray arrayJson = json.getJsonArray(STORAGE2_KEY);

                for (int i = 0; i < arrayJson.size(); ++i)
                {
                    StorageMeta meta = new StorageMeta(dataFormat, arrayJson.getJsonObject(i));
                    storage.Add(meta.getInstanceId(), meta);
                }
            }

            if (json.containsKey(STORAGE_KEY))
            {
                JsonArray arrayJson = json.getJsonArray(STORAGE_KEY);

                for (int i = 0; i < arrayJson.size(); ++i)
                {//backward compatability
                    int instanceId = arrayJson.getInt(i);
                    storage.Add(instanceId, new StorageMeta(instanceId, GameServerStateBase.coreIsland().getDatabaseID()));
                }
            }
        }

        void adSegmentDataFromJson(int dataFormat, JsonObject json)
        {
            adData = new AdSegmentData(json);
        }

        /// <summary>
        /// Receives the outer market object and reads the nested market key. An empty outer object
        /// gives a market with the starting slot count.
        /// </summary>
        void marketFromJson(int dataFormat, JsonObject json)
        {
            if (json.containsKey(MARKET_KEY))
            {
                market = new PlayerMarket(dataFormat, json.getJsonObject(MARKET_KEY));
            }
            else
            {
                market = new PlayerMarket(GameServerState.Instance.startingMarketSlots());
            }
        }

        /// <summary>
        /// Collects favorites from the core island and from storage. A storage entry whose entity
        /// is missing or is not a monster is skipped.
        /// </summary>
        public List<Monster> getFavoriteMonsters()
        {
            List<Monster> favoredMonsters = new List<Monster>();

            // monster on the core island
            foreach (WorldEntity item in getIslandItems(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId()))
            {
                if (item.getStaticData().getType() == EntityType.MONSTER)
                {
                    Monster monster = item as Monster;
                    if (monster != null && monster.getFavorite())
                    {
                        favoredMonsters.Add(monster);
                    }
                }
            }

            // stored monsters
            foreach (KeyValuePair<int, StorageMeta> kvp in storage)
            {
                Monster monster = findItemInstance(kvp.Key) as Monster;
                if (monster != null && monster.getFavorite())
                {
                    favoredMonsters.Add(monster);
                }
            }

            return favoredMonsters;
        }

        /// <summary>
        /// Picks new random favorites and returns their instance ids without marking them. The
        /// feature is gated on the loaded static version being at least 9912, the same number as
        /// the serverGiveFavorites marker, and on questRNG being set. Otherwise the list is empty.
        /// </summary>
        public List<int> selectRandomFavoriteMonsters(List<int> removedFavorites)
        {
            List<int> newFavorites = new List<int>();

            // when refreshing favorites due to level or exhaustion, take removed ones into account
            if (GameServerState.Instance.getStaticDataVersion() >= 9912
                && questRNG != null)
            {
                // first get all valid monsters
                List<WorldEntity> coreIslandItems = new List<WorldEntity>(getIslandItems(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId()));
                List<WorldEntity> storedIndexedResults = new List<WorldEntity>();
                foreach (KeyValuePair<int, StorageMeta> kvp in storage)
                {
                    Monster storedMonster = findItemInstance(kvp.Key) as Monster;
                    if (storedMonster != null)
                    {
                        storedIndexedResults.Add(storedMonster);
                    }
                }

                // combine the two lists
                List<WorldEntity> fullSearchResults = new List<WorldEntity>();
                fullSearchResults.AddRange(coreIslandItems);
                fullSearchResults.AddRange(storedIndexedResults);

                List<Monster> validFavorites = new List<Monster>();
                List<WorldEntity> castles = new List<WorldEntity>();
                int removedlevelCapCount = 0;
                // Monsters that are neither favorites nor in removedFavorites are candidates.
                // Every other monster adds one to removedlevelCapCount. Entities with the static
                // castle id are gathered for the cap.
                foreach (WorldEntity item in fullSearchResults)
                {
                    if (item is Monster)
                    {
                        Monster itemMonster = item as Monster;
                        if (!itemMonster.getFavorite() && !removedFavorites.Contains(itemMonster.getInstanceId()))
                        {
                            validFavorites.Add(itemMonster);
                        }
                        else // ignore it this count was already a favorite
                        {
                            ++removedlevelCapCount;
                        }
                    }

                    if (item.getEntityDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCastle().getDatabaseID())
                    {
                        castles.Add(item);
                    }
                }

                int maxFaves = GameServerState.Instance.getStaticData().getPlayerStaticState().getFavoriteMonsterState().maxRandomFavorites;
                int highestLevel = 0;
                for (int i = 0; i < castles.Count; ++i)
                {
                    // The cap uses the highest castle level minus one.
                    if (castles[i].getLevel() - 1 > highestLevel)
                    {
                        highestLevel = (castles[i].getLevel() - 1);
                    }
                }

                // The cap is clamped between 0 and maxRandomFavorites. For example, a level-4
                // castle gives 3, and with maxRandomFavorites 5 the cap is 3. A level-1 castle
                // gives 0.
                int currentCastle = highestLevel < 1 ? 0 : highestLevel > maxFaves ? maxFaves : highestLevel;
                // Subtracts the favorites still held. For example, cap 3, two current favorites
                // and one removed id that was found gives 3 - (3 - 1) = 1 new favorite.
                int maxNewCount = currentCastle - (removedlevelCapCount - removedFavorites.Count);


                // check for any refresh usage before going forward
                if (maxNewCount > 0)
                {

                    // Stored monsters count toward the cap above but cannot be picked, so only
                    // core-island monsters remain as candidates.
                    for (int i = 0; i < storedIndexedResults.Count; ++i)
                    {
                        if (validFavorites.Contains(storedIndexedResults[i] as Monster))
                        {
                            validFavorites.Remove(storedIndexedResults[i] as Monster);
                        }
                    }

                    // Random candidates are removed until only maxNewCount remain. Each removal
                    // consumes one questRNG draw, so the saved quest RNG state changes.
                    while (validFavorites.Count > maxNewCount)
                    {
                        int randomRemove = questRNG.rand(validFavorites.Count);
                        validFavorites.RemoveAt(randomRemove);
                    }

                    foreach (Monster toAdd in validFavorites)
                    {
                        newFavorites.Add(toAdd.getInstanceId());
                    }
                }
            }

            return newFavorites;
        }


        /// <summary>
        /// Any count other than exactly 1 is overwritten with a single entry, so a recipe is held
        /// once.
        /// </summary>
        public void updateRecipeList(RecipeStatic recipe)
        {
            if (getInventory().count(recipe.getDatabaseID()) != 1)
            {
                InventoryEntity item = new InventoryEntity(recipe.getDatabaseID(), 1);
                getInventory().internalSetItem(item);
            }
        }

        public void updateRecipeList(int monsterId)
        {
            updateRecipeList(GameServerState.Instance.findMonsterRecipe(monsterId));
        }

        /// <summary>
        /// Escrow selects the escrow inventory; every other value selects the main one.
        /// </summary>
        public Inventory getInventory(InventoryType whichInventory)
        {
            Inventory inv = getInventory();
            if (whichInventory == InventoryType.Escrow)
            {
                inv = getEscrow();
            }

            return inv;
        }

        /// <summary>
        /// Does nothing until the static data defines a piggy-bank coin. The XP table is read at
        /// `count`, cast to int, and that many coins go to the main inventory.
        /// </summary>
        public virtual void addPiggybank(PlayerStateStaticBase.CommandXPEnum commandType, long count)
        {
            //ignore if piggy bank not yet available
            if (GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin() == null)
            {
                return;
            }

            XPTable xpTable = GameServerState.Instance.getStaticData().getPlayerStaticState().getCommandPiggybankXP(commandType);
            if (xpTable != null)
            {
                addItem(
                    PlayerState.InventoryType.Default,
                    GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID(),
                    xpTable.tableLong((int)count)
                );
            }
        }

        /// <summary>
        /// The IN_INVENTORY quest event fires with the count before the inventory changes. The
        /// event count is cast to int, while the stored count stays long.
        /// </summary>
        public void addItem(InventoryType whichInventory, int itemId, long count)
        {
            Inventory inventoryToUse = getInventory(whichInventory);
            QuestEvent questEvent = new QuestEvent(QuestEventName.IN_INVENTORY, itemId);
            questEvent.setCount((int)count);
            GameServerState.Instance.getQuestManager().triggerEvent(this, GameServerState.Instance.getTime(), questEvent);
            inventoryToUse.internalFindItem(itemId).internalAddCount(count);
        }

        public void addItem(InventoryType whichInventory, InventoryEntity item)
        {
            // The entity count is narrowed to int before reaching the long overload.
            addItem(whichInventory, item.getDatabaseID(), (int)item.getCount());
        }

        public void addItems(InventoryType whichInventory, IList<InventoryEntity> items)
        {
            foreach (InventoryEntity item in items)
            {
                addItem(whichInventory, item);
            }
        }

        public void removeItems(InventoryType whichInventory, List<InventoryEntity> items)
        {
            foreach (InventoryEntity item in items)
            {
                removeItem(whichInventory, item);
            }
        }

        /// <summary>
        /// Only items marked inventory-visible fire a quest event, with a negative count. The
        /// inventory count is reduced either way.
        /// </summary>
        public void removeItem(InventoryType whichInventory, InventoryEntity item)
        {
            Inventory inventoryToUse = getInventory(whichInventory);
            if (item.getInventoryVisible())
            {
                QuestEvent questEvent = new QuestEvent(QuestEventName.IN_INVENTORY, item.getDatabaseID());
                questEvent.setCount((int)-item.getCount());
                GameServerState.Instance.getQuestManager().triggerEvent(this, GameServerState.Instance.getTime(), questEvent);
            }
            inventoryToUse.internalFindItem(item.getDatabaseID()).internalAddCount(-item.getCount());
        }

        /// <summary>
        /// Selects which inventory getInventory, addItem and removeItem act on.
        /// </summary>
        public enum InventoryType
        {
            Default,
            Escrow
        };
    }
}
