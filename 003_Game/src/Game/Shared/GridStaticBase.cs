/*
 * Unity ScriptableObject holding the fixed definition of one grid. It stores ids, size, unlock
 * level, an optional crystal recipe, required items, per-tile placeable flags and the entities
 * placed at start. Create builds an instance and fills it through fromJson. toJson writes the same
 * keys back, and tile flags travel as a flat array of 1 and 0. Placements are appended to
 * initialEntities as they are read and serialized in the same order.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared {
    public class GridStaticBase : ScriptableObject {
        protected const string DATABASE_ID_KEY    = "database_id";
        protected const string SAVE_ID_KEY        = "saveId";
        protected const string WIDTH_KEY          = "width";
        protected const string HEIGHT_KEY         = "height";
        protected const string TILES_KEY          = "tiles";
        protected const string INITIAL_ENTITIES_KEY = "initial_entities";
        protected const string UNLOCK_LEVEL_KEY   = "unlockLevel";
        protected const string REQUIREMENTS_KEY   = "requirements";
        protected const string CRYSTAL_RECIPE_KEY = "crystal_recipe";
        
        [Sirenix.OdinInspector.ShowInInspector]
        public int gridId;
        
        [Sirenix.OdinInspector.ShowInInspector]
        public int saveId;
        
        [SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        [OdinExtensions.Expandable]
        protected List<InitialEntityPlacement> initialEntities = new List<InitialEntityPlacement>();
        
        [Sirenix.OdinInspector.ShowInInspector]
        public int width;
        
        [Sirenix.OdinInspector.ShowInInspector]
        public int height;
        /// <summary>
        /// Row-major, width*height entries. GridBase reads these flags when it builds its tiles.
        /// </summary>
        public bool[] placeableTiles;
        
        [Sirenix.OdinInspector.ShowInInspector]
        public int UnlockAtLevel;

        [Sirenix.OdinInspector.ShowInInspector]
        public RecipeStatic crystalRecipe;

        [Sirenix.OdinInspector.ShowInInspector]
        public List<InventoryEntity> Requirements = new List<InventoryEntity>();

        public GridStaticBase() { }

        /// <summary>
        /// ScriptableObjects are made with CreateInstance, not new, so this factory wraps that call
        /// and then loads the JSON.
        /// </summary>
        public static GridStatic Create(int dataFormat, JsonObject obj) {
            GridStatic gsd = CreateInstance<GridStatic>();
            gsd.fromJson(dataFormat, obj);
            return gsd;
        }

        public void fromJson(int dataFormat, JsonObject obj) {
            // gridId, saveId, width and height are cast to byte and keep only 0–255: a stored 300
            // becomes 44.
            gridId = (byte)obj.getInt(DATABASE_ID_KEY);

            if (obj.containsKey(SAVE_ID_KEY)) {
                saveId = (byte)obj.getInt(SAVE_ID_KEY);
            } else {
                // Without a saveId key, saveId falls back to gridId. toJson then writes it out
                // explicitly.
                saveId = gridId;
            }

            width  = (byte)obj.getInt(WIDTH_KEY);
            height = (byte)obj.getInt(HEIGHT_KEY);
            UnlockAtLevel = obj.getInt(UNLOCK_LEVEL_KEY);

            if (obj.containsKey(CRYSTAL_RECIPE_KEY)) {
                // The crystal recipe is optional and is read with the same dataFormat as the rest
                // of the object.
                crystalRecipe = RecipeStaticBase.Create(dataFormat, obj.getJsonObject(CRYSTAL_RECIPE_KEY));
            }
            
            Requirements = InventoryEntityBase.jsonArrayToList(dataFormat, obj.getJsonArray(REQUIREMENTS_KEY));
            
            // This must run after width and height are set, because the tile array is sized from
            // them.
            jsonArrayToTileArray(obj.getJsonArray(TILES_KEY));
            
            JsonArray arrInitialEntities = obj.getJsonArray(INITIAL_ENTITIES_KEY);
            
            // Placements are appended to the existing list, so calling fromJson twice on one
            // instance duplicates them.
            for (int n = 0; n < arrInitialEntities.size(); n++) {
                initialEntities.Add(new InitialEntityPlacement(arrInitialEntities.getJsonObject(n)));
            }
        }

        protected JsonObjectBuilder toJsonObjectBuilder() {
            JsonObjectBuilder job = GameServerStateBase.getJsonFactory().createObjectBuilder();

            job.add(DATABASE_ID_KEY, this.gridId);
            job.add(SAVE_ID_KEY, this.saveId);
            job.add(WIDTH_KEY, this.width);
            job.add(HEIGHT_KEY, this.height);
            job.add(UNLOCK_LEVEL_KEY, this.UnlockAtLevel);
            job.add(REQUIREMENTS_KEY, InventoryEntityBase.listToJsonArray(Requirements));
            job.add(TILES_KEY, this.tileArrayToJsonArray());

            // The recipe key is written only when a recipe is set, matching the optional read in
            // fromJson.
            if (crystalRecipe != null) {
                job.add(CRYSTAL_RECIPE_KEY, crystalRecipe.toJson());
            }

            JsonArrayBuilder jabPlacements = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (InitialEntityPlacement placement in this.initialEntities) {
                // Each placement's builder is built into its own object before being added to the
                // array.
                jabPlacements.add(placement.toJsonObjectBuilder().build());
            }

            job.add(INITIAL_ENTITIES_KEY, jabPlacements);
            return job;
        }

        public JsonObject toJson() {
            return toJsonObjectBuilder().build();
        }

        protected JsonArray tileArrayToJsonArray() {
            JsonArrayBuilder job = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (bool tile in this.placeableTiles) {
                job.add(tile ? 1 : 0);
            }

            return job.build();
        }

        protected void jsonArrayToTileArray(JsonArray contents) {
            // The JSON array may be shorter than width*height, which leaves the rest false. It
            // must not be longer, or indexing fails.
            this.placeableTiles = new bool[this.width * this.height];
            for (int i = 0; i < contents.size(); i++) {
                // Any value above 0 counts as placeable, and 0 or negative values count as not.
                this.placeableTiles[i] = contents.getInt(i) > 0 ? true : false;
            }
        }
        
        /// <summary>
        /// Exposes the live list rather than a copy.
        /// </summary>
        public List<InitialEntityPlacement> entities => this.initialEntities;
    }
}
