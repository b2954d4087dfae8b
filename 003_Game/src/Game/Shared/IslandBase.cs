using javax.json;

using System.Collections.Generic;

#if UNITY_EDITOR

using UnityEditor;

#endif

using UnityEngine;

using Game.Shared;

using Sirenix.OdinInspector;

namespace Game.Shared
{
    public class IslandBase
    {
        protected const string ISLAND_ID_KEY = "id";
        protected const string GRID_LIST_KEY = "grids";

        protected const string MONSTERS_KEY = "monsters";
        protected const string STRUCTURES_KEY = "structures";
        protected const string DECORATIONS_KEY = "decorations";

        protected IslandStatic staticData;

        protected string userId;

        protected int islandDatabaseId = 1;

        protected SortedDictionary<int, Grid> grids = new SortedDictionary<int, Grid>();

        public IslandBase(string userId, int databaseId)
            : base()
        {
            this.userId = userId;
            this.islandDatabaseId = databaseId;
        }

        public IslandBase(string userId, int dataFormat, JsonObject json)
            : base()
        {
            this.userId = userId;
            this.islandDatabaseId = json.getInt(ISLAND_ID_KEY);
            this.staticData = GameServerState.Instance.getStaticData().island(this.islandDatabaseId);

            if (json.containsKey(GRID_LIST_KEY))
            {
                JsonArray jsonGrids = json.getJsonArray(GRID_LIST_KEY);
                for (int gridIndex = 0; gridIndex < jsonGrids.size(); gridIndex++)
                {
                    addGrid(jsonGrids.getInt(gridIndex));
                }
            }
            else
            {
                initGrids();
            }


            JsonArray structureIds = json.getJsonArray(STRUCTURES_KEY);
            JsonArray decorationIds = json.getJsonArray(DECORATIONS_KEY);
            JsonArray monsterIds = json.getJsonArray(MONSTERS_KEY);


            for (int i = 0; i < monsterIds.size(); i++)
            {
                this.addInstanceItem(new Monster(dataFormat, monsterIds.getJsonObject(i), this.islandDatabaseId));
            }

            for (int i = 0; i < structureIds.size(); i++)
            {
                this.addInstanceItem(new Structure(dataFormat, structureIds.getJsonObject(i), this.islandDatabaseId));
            }

            for (int i = 0; i < decorationIds.size(); i++)
            {
                this.addInstanceItem(new Decoration(dataFormat, decorationIds.getJsonObject(i), this.islandDatabaseId));
            }
        }

        public IslandStatic getStaticData()
        {
            return staticData;
        }

        public void internalSetStaticData(IslandStatic newData)
        {
            this.staticData = newData;
        }

        public void addIslandInitial(ServerTime when)
        {
            foreach (GridStatic gridStatic in staticData.getGrids().Values)
            {
                addGridPopulated(gridStatic.gridId, when);
            }
        }

        public void addGridPopulated(int gridId, ServerTime when)
        {
            addGrid(gridId);
            GameServerState.Instance.createInitialGrid(this, staticData, staticData.getGrids()[(byte)gridId], when);
        }

        protected void addGrid(int gridId)
        {
            GridStatic gridStatic = this.staticData.getGrids()[(byte)gridId];
            this.grids.Add(gridStatic.gridId, new Grid(this.userId, this.islandDatabaseId, gridStatic));
        }

        protected void initGrids()
        {
            foreach (GridStatic gridStatic in staticData.getGrids().Values)
            {
                this.grids.Add(gridStatic.gridId, new Grid(this.userId, this.islandDatabaseId, gridStatic));
            }
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();

            json.add(ISLAND_ID_KEY, this.islandDatabaseId);

            // only store grids we've unlocked so far
            if (this.grids.Count != this.staticData.getGrids().Count)
            {
                JsonArrayBuilder gridIdJson = GameServerStateBase.getJsonFactory().createArrayBuilder();

                foreach (Grid grid in this.grids.Values)
                {
                    gridIdJson.add(grid.getGridId());
                }

                json.add(GRID_LIST_KEY, gridIdJson.build());
            }

            JsonArrayBuilder structureIds = GameServerStateBase.getJsonFactory().createArrayBuilder();
            JsonArrayBuilder decorationIds = GameServerStateBase.getJsonFactory().createArrayBuilder();
            JsonArrayBuilder monsterIds = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (Grid grid in this.grids.Values)
            {
                using (SortedDictionary<int, WorldEntity>.ValueCollection.Enumerator eEnumerator = grid.getEntities().Values.GetEnumerator())
                {
                    while (eEnumerator.MoveNext())
                    {
                        Entity e = eEnumerator.Current;
                        if (e is Monster)
                        {
                            monsterIds.add(e.toJson());
                        }
                        else if (e is Structure)
                        {
                            structureIds.add(e.toJson());
                        }
                        else if (e is Decoration)
                        {
                            decorationIds.add(e.toJson());
                        }
                    }
                }
            }

            json.add(MONSTERS_KEY, monsterIds.build());
            json.add(STRUCTURES_KEY, structureIds.build());
            json.add(DECORATIONS_KEY, decorationIds.build());

            return json.build();
        }

        public void setUserId(string userId)
        {
            this.userId = userId;
            foreach (Grid grid in this.grids.Values)
            {
                grid.setUserId(userId);
            }
        }

        public int getIslandDatabaseId()
        {
            return islandDatabaseId;
        }

        public IEnumerable<WorldEntity> getInstanceItems()
        {
            foreach (Grid grid in this.grids.Values)
            {
                foreach (WorldEntity e in grid.getEntities().Values)
                {
                    yield return e;
                }
            }
        }

        public SortedDictionary<int, WorldEntity> getGridItems(int gridId)
        {
            if (this.grids.ContainsKey(gridId))
            {
                return this.grids[gridId].getEntities();
            }
            return null;
        }

        public Grid getGridByID(int gridId)
        {
            if (this.grids.ContainsKey(gridId))
            {
                return this.grids[gridId];
            }
            return null;
        }

        public void internalRemoveGrid(int gridId)
        {
            if (this.grids.ContainsKey(gridId))
            {
                foreach (WorldEntity entity in getGridItems(gridId).Values)
                {
                    this.grids[gridId].removeEntity(entity);
                }

                this.grids.Remove(gridId);
            }
        }

        public WorldEntity findInstanceItem(int id)
        {
            foreach (Grid grid in this.grids.Values)
            {
                WorldEntity gridItem = grid.findInstanceItem(id);
                if (gridItem != null)
                {
                    return gridItem;
                }
            }
            return null;
        }

        public void addInstanceItem(WorldEntity e)
        {
            if (this.grids.ContainsKey(e.getGridId()))
            {
                this.grids[e.getGridId()].addEntity(e);
            }
        }

        public void addInstanceItemAtPosition(WorldEntity e, int islandid, int gridid, int x, int y, bool flip)
        {
            e.internalSetPosition(islandid, gridid, x, y, flip);
            this.addInstanceItem(e);
        }

        public void removeInstanceItem(WorldEntity e)
        {
            this.grids[e.getGridId()].removeEntity(e);
        }
    }
}
