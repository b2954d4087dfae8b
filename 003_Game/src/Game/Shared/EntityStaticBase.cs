/*
 * Shared static definition of an entity kind, stored as a Unity ScriptableObject. It holds
 * identity, localized name and description, unlock level, cost list, visibility and lock flags,
 * stack size and an island restriction. fromJson fills these fields from a JSON object, and
 * toJsonObjectBuilder writes them back under the same keys; subclasses provide toJson. Pricing
 * derives a coin value recursively. Coins are worth 1. An entity with a recipe is worth its other
 * ingredients plus a bonus from level, brew time and ingredient depth. Otherwise it is worth the
 * coin value of its cost list. Player counts, recipes and structures are read from the global
 * GameServerState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using javax.json;
using AdvancedInspector;
using UnityEngine.Assertions;

namespace Game.Shared
{
    [AdvancedInspector(ShowScript = false)]
    public abstract class EntityStaticBase : ScriptableObject, DatabaseIDHolder, ICountable, IFromJson
    {
        protected const string DATABASE_ID_KEY = "database_id";
        protected const string ENTITY_NAME_KEY = "name";
        protected const string DESCRIPTION_KEY = "description";
        protected const string LEVEL_KEY = "level";
        protected const string COST_KEY = "cost";
        protected const string INVENTORY_VISIBLE_KEY = "inventory";
        protected const string STORE_VISIBLE_KEY = "store";
        protected const string LOCKED_KEY = "locked";
        protected const string TYPE_KEY = "type";
        protected const string INCLUDE_ORDERS_KEY = "orders";
        protected const string STACK_SIZE_KEY = "stackSize";
        protected const string RESTRICTED_TO_KEY = "restrictedTo";

        /// <summary>
        /// Used as the stack size when JSON has no stackSize key, which makes the entity
        /// non-stackable.
        /// </summary>
        public const int NULL_ITEM = 0;

        /// <summary>
        /// Identity used to skip self-references in cost, recipe and ingredient-level calculations.
        /// </summary>
        [Inspect(-100),
        SerializeField, ReadOnly,
        Title("Editor_LocalizedEntityName")]
        protected int databaseId;

        /// <summary>
        /// Not read or written by the JSON methods in this class.
        /// </summary>
        [Inspect(-98)]
        public int minVersion = 1;

        [SerializeField,
        DataBindingName,
        Inspect(-2), Group("Text", -5),
        AdvancedInspector.Descriptor(Name = "Name"),
        SOLVEDEXLocalized]
        public string entityName = string.Empty;

        [Inspect(-1), Group("Text", -5)]
        [SerializeField, SOLVEDEXLocalized]
        public string description = string.Empty;

        [Inspect, Group("Data"), SerializeField, AdvancedInspector.Descriptor(Name = "Unlock Level")]
        protected int level = 0;

        /// <summary>
        /// An empty list switches pricing to the calculated coin value in getCost, getCoinCost and
        /// getCalculatedCoinValue.
        /// </summary>
        [Inspect, Group("Data"), SerializeField, Expandable]
        protected List<InventoryEntity> cost = new List<InventoryEntity>();

        [Inspect("IsIngredient"), Group("Data"), SerializeField]
        protected bool includeInOrders;

        [Inspect, Group("Data"), SerializeField]
        protected bool inventoryVisible = true;

        [Inspect, Group("Data"), SerializeField]
        protected bool storeVisible = true;

        [Inspect, Group("Data"), SerializeField]
        protected bool isLocked;

        /// <summary>
        /// A positive value makes the entity stackable with that capacity; 0 or less means one per
        /// slot.
        /// </summary>
        [Inspect, Group("Data"), SerializeField]
        protected int stackSize;

        [Inspect("IsIslandRestricted"), Group("Data"), SerializeField,
        FieldEditor("EntityFieldEditor"),
        DatabaseeIDType(typeof(IslandStatic)), Expandable]
        protected List<int> restrictedToIslands = new List<int>();

        [Inspect, Group("Data"), SerializeField]
        protected bool islandRestricted = false;


        #region Abstract methods
        public abstract JsonObject toJson();
        #endregion

        #region Constructors
        /// <summary>
        /// The default comes from IsIngredient, which calls the virtual getType, so the derived
        /// type's override decides it; fromJson later overwrites it.
        /// </summary>
        protected EntityStaticBase()
        {
            includeInOrders = IsIngredient();
        }

        /// <summary>
        /// Builds the instance through ScriptableObject.CreateInstance rather than new, then fills
        /// it from JSON.
        /// </summary>
        public static EntityStatic Create(int dataFormat, JsonObject obj)
        {
            EntityStatic forReturn = EntityStatic.CreateInstance<EntityStatic>();
            forReturn.fromJson(dataFormat, obj);
            return forReturn;
        }

        #endregion

        /// <summary>
        /// The keys database_id, level, cost, inventory, store, name, description and orders are
        /// read unconditionally. The keys locked, stackSize and restrictedTo are optional and fall
        /// back to false, 0 and no restriction.
        /// </summary>
        public virtual void fromJson(int dataFormat, JsonObject obj)
        {
            databaseId = obj.getInt(DATABASE_ID_KEY);
            level = obj.getInt(LEVEL_KEY);
            cost = InventoryEntityBase.jsonArrayToList(dataFormat, obj.getJsonArray(COST_KEY));
            inventoryVisible = obj.getBoolean(INVENTORY_VISIBLE_KEY);
            storeVisible = obj.getBoolean(STORE_VISIBLE_KEY);
            if (obj.containsKey(LOCKED_KEY))
            {
                isLocked = obj.getBoolean(LOCKED_KEY);
            }
            else
            {
                isLocked = false;
            }
            this.entityName = obj.getString(ENTITY_NAME_KEY);
            this.description = obj.getString(DESCRIPTION_KEY);
            this.includeInOrders = obj.getBoolean(INCLUDE_ORDERS_KEY);

            if (obj.containsKey(STACK_SIZE_KEY))
            {
                stackSize = obj.getInt(STACK_SIZE_KEY);
            }
            else
            {
                stackSize = NULL_ITEM;
            }

            // The list is replaced on every load, so restrictions from an earlier load never
            // linger. The presence of the key alone sets islandRestricted, even when the array is
            // empty.
            restrictedToIslands = new List<int>();
            if (obj.containsKey(RESTRICTED_TO_KEY))
            {
                islandRestricted = true;
                JsonArray restrictions = obj.getJsonArray(RESTRICTED_TO_KEY);
                for (int i = 0; i < restrictions.size(); i++)
                {
                    restrictedToIslands.Add(restrictions.getInt(i));
                }
            }
            else
            {
                islandRestricted = false;
            }
        }

        public string getName()
        {
            return this.entityName;
        }

        public string getDescription()
        {
            return this.description;
        }

        public bool getInventoryVisible()
        {
            return this.inventoryVisible;
        }

        public bool getStoreVisible()
        {
            return this.storeVisible;
        }

        // It's locked unless a non-default offer includes this entity
        public bool getIsLocked(Offer offer)
        {
            // A null offer, a default offer, or an offer without this entity leaves the stored
            // flag in force. For example, with isLocked true and a non-default offer that contains
            // this id, the result is false.
            bool isValidOffer = false;
            if (offer != null)
            {
                isValidOffer = !offer.isDefaultOffer();
                isValidOffer &= offer.hasValidEntity(getDatabaseID());
            }
            return isLocked && !isValidOffer;
        }

        public bool getIncludeInOrders()
        {
            return this.includeInOrders;
        }

        public int getLevel()
        {
            return this.level;
        }


        /// <summary>
        /// Sets the unlock level directly; costs and values derived from it change on the next
        /// calculation.
        /// </summary>
        public void internalSetLevel(int lev)
        {
            level = lev;
        }

        /// <summary>
        /// The RNG is not used by this implementation; it returns the fixed id.
        /// </summary>
        public virtual int getDatabaseID(RNG rng)
        {
            return databaseId;
        }

        public virtual int getDatabaseID()
        {
            return databaseId;
        }

        public void setDatabaseID(int id)
        {
            databaseId = id;
        }

        public bool getIslandRestricted()
        {
            return this.islandRestricted;
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes alter this object's restrictions.
        /// </summary>
        public List<int> getRestrictedToIslands()
        {
            return this.restrictedToIslands;
        }

        #region Json conversion
        /// <summary>
        /// Lock flag and stack size are always written. restrictedTo is written only when
        /// islandRestricted is set, so a round trip through fromJson keeps the restriction state.
        /// </summary>
        protected virtual JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            json.add(DATABASE_ID_KEY, this.databaseId);
            json.add(LEVEL_KEY, this.level);
            json.add(COST_KEY, InventoryEntityBase.listToJsonArray(cost));
            json.add(INVENTORY_VISIBLE_KEY, this.inventoryVisible);
            json.add(STORE_VISIBLE_KEY, this.storeVisible);
            json.add(LOCKED_KEY, this.isLocked);
            json.add(ENTITY_NAME_KEY, this.entityName);
            json.add(DESCRIPTION_KEY, this.description);
            json.add(INCLUDE_ORDERS_KEY, this.includeInOrders);
            json.add(STACK_SIZE_KEY, this.stackSize);
            if (this.islandRestricted == true)
            {
                JsonArrayBuilder restrict = GameServerStateBase.getJsonFactory().createArrayBuilder();
                foreach (int rest in this.restrictedToIslands)
                {
                    restrict.add(rest);
                }
                json.add(RESTRICTED_TO_KEY, restrict.build());
            }
            return json;
        }
        #endregion

        /// <summary>
        /// An empty cost list prices the entity in coins: a one-entry list of coins whose amount is
        /// the calculated coin value truncated to int, so 37.8 becomes 37. islandId is not used
        /// here. A non-empty list is returned as the live field.
        /// </summary>
        public virtual List<InventoryEntity> getCost(int islandId)
        {
            if (cost.Count == 0)
            {
                return new List<InventoryEntity>(new InventoryEntity[] { new InventoryEntity(GameServerStateBase.CoinsID(), (int)getCalculatedCoinValue()) });
            }
            else
            {
                return cost;
            }
        }

        /// <summary>
        /// Adds count times coin value for each cost entry, skips entries of this same entity, and
        /// truncates once at the end. For example, 2 of an item worth 10.5 plus 1 worth 3.2 gives
        /// 24.2, returned as 24.
        /// </summary>
        public virtual int getCoinCost()
        {
            double cost = 0;
            if (this.cost.Count == 0)
                cost += getCalculatedCoinValue();
            else
            {
                foreach (InventoryEntity entity in this.cost)
                {
                    if (entity.getStaticData().getDatabaseID() != getDatabaseID())
                    {
                        cost += entity.getCount() * entity.getStaticData().getCalculatedCoinValue();
                    }
                }
            }
            return (int)cost;
        }

        /// <summary>
        /// Reads the player's current inventory count for this database id from the global server
        /// state.
        /// </summary>
        public long getCount()
        {
            return GameServerState.Instance.getPlayerInventory().count(getDatabaseID());
        }

        /// <summary>
        /// Each ingredient's value is computed by recursing into its own static data. Only direct
        /// self-references are skipped, so the data must not hold longer cycles or the recursion
        /// never ends.
        /// </summary>
        public double getCalculatedCoinValue()
        {
            // Don't value Coins
            if (this.databaseId == GameServerStateBase.CoinsID())
            {
                return 1;
            }

            double value = 0;

            RecipeStatic recipe = null;
            // Don't lookup recipe for Diamonds
            if (databaseId != GameServerStateBase.DiamondsID())
            {
                // Diamonds skip the recipe lookup, so their value comes only from their cost list.
                recipe = getRecipe();
            }

            if (recipe == null)
            {
                // With no recipe, value is the sum over the cost list without self-entries; an
                // empty list gives 0.
                if (cost != null)
                {
                    foreach (InventoryEntity entity in cost)
                    {
                        if (entity.getStaticData().getDatabaseID() != getDatabaseID())
                        {
                            value += entity.getStaticData().getCalculatedCoinValue() * entity.getCount();
                        }
                    }
                }
            }
            else
            {
                // Example: two ingredients worth 10 each, level 3, base time 120 and ingredient
                // level 4 give 20 + (5 + 3 + 120/60 + 4) * 2 = 48.
                foreach (InventoryEntity recipeIngredient in recipe.getRequirements())
                {
                    // exclude this item from ingredients to avoid recusive loops
                    if (recipeIngredient.getStaticData().getDatabaseID() != getDatabaseID())
                    {
                        value += (recipeIngredient.getCount() * recipeIngredient.getStaticData().getCalculatedCoinValue());
                    }
                }

                // add additional value using level
                value += (5 + level + recipe.getBaseTime() / 60.0 + getIngredientLevel()) * 2;
            }

            return value;
        }

        /// <summary>
        /// Only the recipe bonus, without any ingredient value. It is 0 for diamonds or when there
        /// is no recipe.
        /// </summary>
        public double getOwnCalculatedCoinValue()
        {
            double value = 0;

            RecipeStatic recipe = null;
            // Don't lookup recipe for Diamonds
            if (databaseId != GameServerStateBase.DiamondsID())
            {
                recipe = getRecipe();
            }

            if (recipe != null)
            {
                // add additional value using level
                value += (5 + level + recipe.getBaseTime() / 60.0 + getIngredientLevel()) * 2;
            }

            return value;
        }

        /// <summary>
        /// Multiplies before truncating, so a value of 2.5 with count 3 gives 7.
        /// </summary>
        public int sellPrice(int count)
        {
            return (int)(getCalculatedCoinValue() * count);
        }

        /// <summary>
        /// Maps the coin value through the diamond item table in the player static state, using
        /// tableDouble.
        /// </summary>
        public double getCalculatedDiamondValue()
        {
            double v = getCalculatedCoinValue();
            return GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamondItemTable().tableDouble(v);
        }

        // Returns 1 if item cannot be stacked
        public int getStackCapacity()
        {
            // For example, stackSize 20 gives a capacity of 20, while stackSize 0 gives 1.
            return IsStackable() ? stackSize : 1;
        }

        public bool IsStackable()
        {
            return isStackable;
        }


        protected RecipeStatic getRecipe()
        {
            return GameServerState.Instance.getStaticData().getRecipeForEntity(databaseId);
        }

        protected StructureStatic getStructureForRecipe(RecipeStatic recipe)
        {
            return GameServerState.Instance.getStaticData().getStructureForRecipe(recipe);
        }

        /// <summary>
        /// Starts at 1 and takes the highest of several levels. These are each ingredient's own
        /// level, the recursive ingredient level of every ingredient other than this entity, and
        /// the level of the structure that makes the recipe. For example, ingredient levels 2 and 5
        /// with a structure at 3 give 5. Without a recipe the result is 1.
        /// </summary>
        protected int getIngredientLevel()
        {
            int ingLev = 1;

            RecipeStatic recipe = getRecipe();
            if (recipe != null)
            {
                foreach (InventoryEntity entity in recipe.getRequirements())
                {
                    if (entity.getStaticData().getDatabaseID() != getDatabaseID())
                    {
                        ingLev = Math.Max(ingLev, entity.getStaticData().getIngredientLevel());
                    }
                    ingLev = Math.Max(ingLev, entity.getStaticData().getLevel());
                }
                StructureStatic structureStatic = getStructureForRecipe(recipe);
                if (structureStatic != null)
                {
                    ingLev = Math.Max(ingLev, structureStatic.getLevel());
                }
            }

            return ingLev;
        }

        protected bool isStackable
        {
            get { return stackSize > 0; }
        }

        public virtual EntityType getType()
        {
            return EntityType.GENERIC;
        }

        /// <summary>
        /// By default only GENERIC entities count. A subclass that changes getType also changes
        /// this and the constructor's includeInOrders default. The Inspect attribute on
        /// includeInOrders names this method.
        /// </summary>
        public bool IsIngredient()
        {
            return (getType() == EntityType.GENERIC);
        }

        /// <summary>
        /// Named by the Inspect attribute on restrictedToIslands.
        /// </summary>
        bool IsIslandRestricted()
        {
            return islandRestricted == true;
        }
    }
}
