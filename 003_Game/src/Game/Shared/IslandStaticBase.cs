/*
 * Loads an island's static definition from JSON into a Unity ScriptableObject, and writes it back
 * with the same keys. Grids are held twice: a byte-keyed lookup for access by grid id, and the
 * inspector-visible Grids list used for serialization. addGrid and jsonToGrids fill both, and
 * BuildGridLookups rebuilds the lookup from the list. Monster teleport and monster-island maps are
 * keyed by monster database id, and that id travels inside each JSON entry. Islands can also be
 * written as id-only references and resolved back through the game server's static data.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;
using Sirenix.OdinInspector;
using Game.Shared;
using OdinExtensions;


namespace Game.Shared
{
    public abstract class IslandStaticBase : ScriptableObject, DatabaseIDHolder
    {
        protected const string DATABASE_ID_KEY = "database_id";
        protected const string NAME_KEY = "name";
        protected const string DESCRIPTION_KEY = "description";
        protected const string LEVEL_KEY = "level";

        protected const string TELEPORT_LEVEL_KEY = "teleportLevel";
        protected const string TELEPORT_COST_KEY = "teleportCost";
        protected const string TELEPORT_RECIPES_KEY = "teleportRecipes";

        protected const string COIN_COST_KEY = "coin_cost";
        protected const string GRID_KEY = "grids";
        protected const string PLACEABLELOCATIONS_KEY = "placeablelocations";

        protected const string MONSTER_MAP_KEY = "monsterMap";
        protected const string MONSTER_ISLANDMAP_KEY = "monsterIslandMap";

        protected const string MONSTER_ID_KEY = "monsterId";

        protected const string CRYSTALS_KEY = "crystals";

        [ShowInInspector]
        public int teleportLevel;
        [ShowInInspector]
        public List<InventoryEntity> teleportCost = null;

        [SerializeField]
        [ShowInInspector]
        [ReadOnly]
        protected int databaseId = 1;

        [SerializeField]
        [ShowInInspector]
        [Localization.QUANEROKey(typeof(string))]
        protected string islandName = null;

        [SerializeField]
        [ShowInInspector]
        [Localization.QUANEROKey(typeof(string))]
        protected string description = null;

        [SerializeField]
        [ShowInInspector]
        protected int level;

        [SerializeField]
        [ShowInInspector]
        protected int coinCost;

        /// <summary>
        /// Lookup keyed by gridId narrowed to byte, so grid ids must fit 0–255 to stay distinct;
        /// getGrids hands this object out directly.
        /// </summary>
        protected FakeConcurrentDictionary<byte, GridStatic> grids = new FakeConcurrentDictionary<byte, GridStatic>();

        [ShowInInspector]
        public List<GridStatic> Grids = new List<GridStatic>();

        [ShowInInspector]
        public List<GeneralInitialEntityPlacement> PlaceableLocations = new List<GeneralInitialEntityPlacement>();

        [ShowInInspector]
        public List<RecipeStaticDbRef> teleportRecipes = new List<RecipeStaticDbRef>();

        /// <summary>
        /// Map of teleport transit per monster
        /// </summary>
        SortedDictionary<int, MonsterTeleportData> monsterMap = new SortedDictionary<int, MonsterTeleportData>();

        /// <summary>
        /// Map of islands the given monster can be found in.
        /// </summary>
        SortedDictionary<int, MonsterIslandDataStatic> monsterIslandDataMap = new SortedDictionary<int, MonsterIslandDataStatic>();

        /// <summary>
        /// Contents of the loot crate distributed while on island.
        /// </summary>
        [ShowInInspector]
        public LootTableStatic Crystals = null;

        [ShowInInspector]
        [PropertyOrder(100)]
        public int minVersion = 1;

        public IslandStaticBase()
            : base()
        {

        }

        /// <summary>
        /// ScriptableObjects are made through CreateInstance rather than new, so this factory
        /// creates the concrete IslandStatic and then fills it from JSON.
        /// </summary>
        public static IslandStatic Create(int dataFormat, JsonObject obj)
        {
            IslandStatic data = CreateInstance<IslandStatic>();
            data.fromJson(dataFormat, obj);
            return data;
        }

        /// <summary>
        /// Required keys are read with getInt/getString/getJsonArray; teleport recipes, both
        /// monster maps and crystals are optional. teleportRecipes and monsterMap are replaced, but
        /// PlaceableLocations and monsterIslandDataMap keep any existing entries, and new entries
        /// are added or overwrite by monster id.
        /// </summary>
        public virtual void fromJson(int dataFormat, JsonObject obj)
        {
            databaseId = obj.getInt(DATABASE_ID_KEY);
            level = obj.getInt(LEVEL_KEY);

            teleportLevel = obj.getInt(TELEPORT_LEVEL_KEY);
            teleportCost = InventoryEntityBase.jsonArrayToList(dataFormat, obj.getJsonArray(TELEPORT_COST_KEY));

            islandName = obj.getString(NAME_KEY);
            description = obj.getString(DESCRIPTION_KEY);
            coinCost = obj.getInt(COIN_COST_KEY);
            // Replaces both grid collections, so earlier grids are dropped.
            jsonToGrids(dataFormat, obj.getJsonArray(GRID_KEY));

            teleportRecipes = new List<RecipeStaticDbRef>();
            if (obj.containsKey(TELEPORT_RECIPES_KEY))
            {
                JsonArray recipeDBArray = obj.getJsonArray(TELEPORT_RECIPES_KEY);
                for (int i = 0; i < recipeDBArray.size(); i++)
                {
                    teleportRecipes.Add(new RecipeStaticDbRef(recipeDBArray.getInt(i)));
                }
            }

            JsonArray placeablelocationjsons = obj.getJsonArray(PLACEABLELOCATIONS_KEY);
            for (int i = 0; i < placeablelocationjsons.size(); i++)
            {
                PlaceableLocations.Add(new GeneralInitialEntityPlacement(this, placeablelocationjsons.getJsonObject(i)));
            }

            // Each map entry carries its own monsterId, which becomes the dictionary key; a
            // repeated id keeps the last entry.
            this.monsterMap = new SortedDictionary<int, MonsterTeleportData>();
            if (obj.containsKey(MONSTER_MAP_KEY))
            {
                JsonArray arr = obj.getJsonArray(MONSTER_MAP_KEY);
                for (int i = 0; i < arr.size(); i++)
                {
                    JsonObject json = arr.getJsonObject(i);
                    int monsterId = json.getInt(MONSTER_ID_KEY);
                    MonsterTeleportData data = new MonsterTeleportData(json);
                    this.monsterMap[monsterId] = data;
                }
            }

            if (obj.containsKey(MONSTER_ISLANDMAP_KEY))
            {
                JsonArray arr = obj.getJsonArray(MONSTER_ISLANDMAP_KEY);
                for (int i = 0; i < arr.size(); i++)
                {
                    JsonObject json = arr.getJsonObject(i);
                    int monsterId = json.getInt(MONSTER_ID_KEY);
                    MonsterIslandDataStatic data = new MonsterIslandDataStatic(dataFormat, json);
                    this.monsterIslandDataMap[monsterId] = data;
                }
            }

            // Absent crystals leave Crystals null, matching toJsonObjectBuilder, which omits the
            // key when Crystals is null.
            if (obj.containsKey(CRYSTALS_KEY))
            {
                this.Crystals = LootTableStatic.Create(dataFormat, obj.getJsonObject(CRYSTALS_KEY));
            }
            else
            {
                this.Crystals = null;
            }
        }

        /// <summary>
        /// Each grid goes through addGrid so the byte lookup and the Grids list stay in step.
        /// </summary>
        protected void jsonToGrids(int dataFormat, JsonArray array)
        {
            this.grids = new FakeConcurrentDictionary<byte, GridStatic>();
            this.Grids = new List<GridStatic>();
            for (int i = 0; i < array.size(); i++)
            {
                JsonObject json = array.getJsonObject(i);
                GridStatic grid = GridStatic.Create(dataFormat, json);
                this.addGrid(grid);
            }
        }

        /// <summary>
        /// Returns the builder unbuilt so derived classes can add their own keys before toJson
        /// builds it.
        /// </summary>
        protected JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();

            json.add(DATABASE_ID_KEY, this.databaseId);

            json.add(LEVEL_KEY, this.level);

            json.add(TELEPORT_LEVEL_KEY, this.teleportLevel);
            json.add(TELEPORT_COST_KEY, InventoryEntityBase.listToJsonArray(this.teleportCost));

            // A null list writes no key, which fromJson reads back as an empty recipe list.
            if (this.teleportRecipes != null)
            {
                JsonArrayBuilder recipeDatabaseArrayBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
                for (int i = 0; i < this.teleportRecipes.Count; ++i)
                {
                    recipeDatabaseArrayBuilder.add(this.teleportRecipes[i].Id);
                }
                json.add(TELEPORT_RECIPES_KEY, recipeDatabaseArrayBuilder);
            }

            json.add(NAME_KEY, this.islandName);
            json.add(DESCRIPTION_KEY, this.description);
            json.add(COIN_COST_KEY, this.coinCost);
            json.add(GRID_KEY, this.gridsToJsonArray());

            JsonArrayBuilder placeablelocationjsons = GameServerStateBase.getJsonFactory().createArrayBuilder();
            for (int i = 0; i < this.PlaceableLocations.Count; i++)
            {
                placeablelocationjsons.add(this.PlaceableLocations[i].toJsonObjectBuilder());
            }
            json.add(PLACEABLELOCATIONS_KEY, placeablelocationjsons);

            // Re-adds the dictionary key as monsterId inside each entry object, the field fromJson
            // uses to rebuild the key.
            if (this.monsterMap != null)
            {
                placeablelocationjsons = GameServerStateBase.getJsonFactory().createArrayBuilder();
                foreach (KeyValuePair<int, MonsterTeleportData> valuePair in this.monsterMap)
                {
                    JsonObjectBuilder monsterTeleportDataJson = valuePair.Value.toJsonObjectBuilder();
                    monsterTeleportDataJson.add(MONSTER_ID_KEY, valuePair.Key);
                    placeablelocationjsons.add(monsterTeleportDataJson);
                }
                json.add(MONSTER_MAP_KEY, placeablelocationjsons);
            }

            if (this.monsterIslandDataMap != null)
            {
                placeablelocationjsons = GameServerStateBase.getJsonFactory().createArrayBuilder();
                foreach (KeyValuePair<int, MonsterIslandDataStatic> valuePair in this.monsterIslandDataMap)
                {
                    JsonObjectBuilder monsterTeleportDataJson = valuePair.Value.toJsonObjectBuilder();
                    monsterTeleportDataJson.add(MONSTER_ID_KEY, valuePair.Key);
                    placeablelocationjsons.add(monsterTeleportDataJson);
                }
                json.add(MONSTER_ISLANDMAP_KEY, placeablelocationjsons);
            }

            if (this.Crystals != null)
            {
                json.add(CRYSTALS_KEY, this.Crystals.toJson());
            }

            return json;
        }

        public JsonObject toJson()
        {
            return this.toJsonObjectBuilder().build();
        }

        /// <summary>
        /// Walks the Grids list, not the byte lookup, so output follows list order.
        /// </summary>
        protected JsonArray gridsToJsonArray()
        {
            JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (GridStatic grid in Grids)
            {
                builder.add(grid.toJson());
            }

            return builder.build();
        }

        /// <summary>
        /// Adds to both collections; the lookup key is the id narrowed to byte, the same form
        /// getGrids callers index with.
        /// </summary>
        public void addGrid(GridStatic grid)
        {
            this.grids.Add((byte)grid.gridId, grid);
            this.Grids.Add(grid);
        }

        /// <summary>
        /// Rebuilds only the byte lookup from Grids, for when the list has been filled without
        /// addGrid.
        /// </summary>
        public void BuildGridLookups()
        {
            this.grids.Clear();
            foreach (GridStatic grid in Grids)
            {
                this.grids.Add((byte)grid.gridId, grid);
            }
        }

        public int getDatabaseID()
        {
            return databaseId;
        }

        public void setDatabaseID(int id)
        {
            this.databaseId = id;
        }

        public int getLevel()
        {
            return this.level;
        }

        public int getCoinCost()
        {
            return this.coinCost;
        }

        public FakeConcurrentDictionary<byte, GridStatic> getGrids()
        {
            return grids;
        }

        public string getIslandName()
        {
            return this.islandName;
        }

        public string getIslandDescription()
        {
            return this.description;
        }

        public SortedDictionary<int, MonsterTeleportData> getMonsterMap()
        {
            return monsterMap;
        }

        /// <summary>
        /// Keyed by the monster's database id; an existing entry for that monster is replaced.
        /// </summary>
        public void internalAddMonsterMap(MonsterStatic monster, MonsterTeleportData data)
        {
            monsterMap[monster.getDatabaseID()] = data;
        }

        public SortedDictionary<int, MonsterIslandDataStatic> getMonsterIslandDataMap()
        {
            return monsterIslandDataMap;
        }

        public void internalAddMonsterIslandDataMap(MonsterStatic monster, MonsterIslandDataStatic data)
        {
            monsterIslandDataMap[monster.getDatabaseID()] = data;
        }

        /// <summary>
        /// Writes each island as a one-element array holding only its database id, for example ids
        /// 3 and 7 give [[3],[7]].
        /// </summary>
        public static JsonArray listToJsonArray(List<IslandStatic> list)
        {
            var builder = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (IslandStatic item in list)
            {
                var entryBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
                entryBuilder.add(item.getDatabaseID());
                builder.add(entryBuilder);
            }
            return builder.build();
        }

        /// <summary>
        /// Reads element 0 of each inner array and resolves it through the server's static data,
        /// reversing listToJsonArray.
        /// </summary>
        public static List<IslandStatic> jsonArrayToList(JsonArray contents)
        {
            List<IslandStatic> arr = new List<IslandStatic>();
            for (int i = 0; i < contents.size(); i++)
            {
                JsonArray entry = contents.getJsonArray(i);
                arr.Add(GameServerState.Instance.getStaticData().island(entry.getInt(0)));
            }
            return arr;
        }
    }
}
