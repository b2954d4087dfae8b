using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.Shared
{
    /// <summary>
    /// A loot bag is a compact representation of what a player will get when a loot box is opened. A loot bag is either
    /// defined as an array of items, or as an index into a loot table.
    /// </summary>
    [System.Serializable]
    public class LootBagItem
    {
        /// <summary>
        /// Key used when the contained item is actually another (nested) loot bag or loot table. Used in toJson()
        /// and in the "dynamic" loot bags.
        /// </summary>
        protected const string BAG_CONTENTS_KEY = "contents";

        /// <summary>
        /// The unique id used to denote the item contained in the loot bag.
        /// </summary>
        protected const string ENTITY_KEY = "entity";

        /// <summary>
        /// The amount of the contained item in the bag.
        /// </summary>
        protected const string COUNT_KEY = "count";

        /// <summary>
        /// Key for serializing the level. This defines the number of level ups the given entity was given,
        /// i.e what level it will be when received by the player.
        /// </summary>
        protected const string LEVEL_KEY = "level";

        /// <summary>
        /// The key used to serialize the number of slots a particular item was given.
        /// </summary>
        protected const string SLOTS_KEY = "slots";

        /// <summary>
        /// The key that is used to serialize the island id on which the item was dug.
        /// </summary>
        protected const string ISLAND_KEY = "island";

        /// <summary>
        /// Key used to serialize flags on the item
        /// </summary>
        protected const string FLAGS_KEY = "flags";

        /// <summary>
        /// Only one of entityValue and entityIdValue is meant to be set. An embedded loot bag sits
        /// in entityValue with entityIdValue at 0; any other entity is an id looked up in the
        /// catalog on demand.
        /// </summary>
        [SerializeField]
        EntityStatic entityValue;

        [SerializeField]
        int entityIdValue;

        [ShowInInspector] [SerializeField]
        protected int island;

        /// <summary>
        /// The amount of the contained item in the bag.
        /// </summary>
        [ShowInInspector] [SerializeField]
        protected int count = 1;

        /// <summary>
        /// Key for serializing the level. This defines the number of level ups the given entity was given,
        /// i.e what level it will be when received by the player.
        /// </summary>
        [ShowInInspector] [SerializeField]
        protected int level = 1;

        /// <summary>
        /// The number of slots a particular dug Game.Gold.EquipableGold should be given.
        /// </summary>
        [ShowInInspector] [SerializeField]
        protected int slots = 1;

        /// <summary>
        /// Not marked for Unity serialization, unlike the fields above, so only the constructors
        /// and JSON set it. 8 is the default wherever no flags are given.
        /// </summary>
        protected int flags = 8;

        public LootBagItem()
        {
        }

        /// <summary>
        /// Create a new loot bag item with the given item id and count.
        /// </summary>
        public LootBagItem(int itemId, int count)
        {
            entityValue = null;
            entityIdValue = itemId;
            this.count = count;
            level = 1;
            slots = 1;
            island = 0;
            flags = 8;
        }

        /// <summary>
        /// Create a new loot bag item with a given itemId, count, level, slots and island.
        /// </summary>
        /// <param name="itemId">Item identifier</param>
        /// <param name="count">Item count</param>
        /// <param name="level">Item level</param>
        /// <param name="slots">Number of slots on item</param>
        /// <param name="island">Island on which the item were dug</param>
        public LootBagItem(int itemId, int count, int level, int slots, int island, int flags)
        {
            entityValue = null;
            entityIdValue = itemId;
            this.count = count;
            this.level = level;
            this.slots = slots;
            this.island = island;
            this.flags = flags;
        }

        /// <summary>
        /// Loads a loot bag item (either static or on dynamic tables) from a json.
        /// </summary>
        public LootBagItem(int dataFormat, javax.json.JsonObject json)
        {

            // The keys entity, count, level, slots and island are required. Only flags is
            // optional, and it falls back to 8 to match the other constructors.
            entityValue = null;
            entityIdValue = json.getInt(ENTITY_KEY);
            count = json.getInt(COUNT_KEY);
            level = json.getInt(LEVEL_KEY);
            slots = json.getInt(SLOTS_KEY);
            island = json.getInt(ISLAND_KEY);
            if (json.containsKey(FLAGS_KEY))
            { 
                flags = json.getInt(FLAGS_KEY);
            }
            else
            {
                flags = 8;
            }

            // Embedded contents win over the entity id. The id is cleared so that getDatabaseID
            // and getStaticData use the nested bag instead of the catalog.
            if (json.containsKey(BAG_CONTENTS_KEY))
            {
                LootBagStatic entity = LootBagStatic.Create(dataFormat, json.getJsonObject(BAG_CONTENTS_KEY));
                entityValue = entity;
                entityIdValue = 0;
            }
        }

        /// <summary>
        /// Adds the resolved drops for this item, each with combinedCount copies. A nested loot bag
        /// expands into its own items and adds no entry for itself. A loot table is rolled to one
        /// concrete id, and any other entity adds itself. Every added entry carries this item's
        /// level, slots, island and flags, not those of the rolled entity. The item must resolve to
        /// static data.
        /// </summary>
        protected void appendItemListCombinedCount(RNG rng, int combinedCount, List<LootBagItem> ret)
        {
            int id = 0;
            if (getStaticData().getType() == EntityType.LOOT_BAG)
            {
                int newCombinedCount = combinedCount;
                LootBagStatic lootBagStatic = (LootBagStatic)getStaticData();
                lootBagStatic.appendItemList(rng, newCombinedCount, ret);
            }
            else if(getStaticData().getType() == EntityType.LOOT_TABLE)
            {
                id = getStaticData().getDatabaseID(rng);
                // A table roll that ends on a null entry yields 0, which would otherwise drop the
                // item without notice.
                Assert.IsTrue(id != 0);
            }
            else
            {
                id = getDatabaseID();
            }

            // id stays 0 after a nested bag has been expanded, so the bag itself is not listed.
            if (id != 0)
            {
                LootBagItem lootBagItem = new LootBagItem(id, combinedCount, getLevel(), getSlots(), getIsland(), getFlags());
                ret.Add(lootBagItem);
            }
        }
        
        /// <summary>
        /// Appends the contents of the loot bag to the given list.
        /// </summary>
        public virtual void appendItemList(RNG rng, int count, List<LootBagItem> ret)
        {
            // Counts multiply down the nesting. A bag opened twice that holds an item with count 3
            // yields one entry with count 6.
            appendItemListCombinedCount(rng, count * getCount(), ret);
        }        

        /// <summary>
        /// Serializes the complete item to a json object. This yields the gold static data, an additional count,
        /// and optionally the level.
        /// </summary>
        public virtual javax.json.JsonObjectBuilder toJson()
        {
            javax.json.JsonObjectBuilder ret = GameServerStateBase.getJsonFactory().createObjectBuilder();
            ret.add(ENTITY_KEY, getDatabaseID());
            ret.add(COUNT_KEY, count);
            ret.add(LEVEL_KEY, level);
            ret.add(SLOTS_KEY, slots);
            ret.add(ISLAND_KEY, island);  
            ret.add(FLAGS_KEY, flags);
            // Nested bags are written out in full under contents so they can be rebuilt without a
            // catalog entry. Loot tables and plain items are written by id only.
            if (getStaticData() != null && getStaticData().getType() == EntityType.LOOT_BAG)
            {
                ret.add(BAG_CONTENTS_KEY, getStaticData().toJson());
            }

            return ret;
        }

        /// <summary>
        /// Get's the static data. This is either defined on the fly (embedded in the loot bag item) or looked up in the catalog,
        /// using the unique id defined when this object was deserialized.
        /// </summary>
        public EntityStatic getStaticData()
        {
            // With only an id set, the catalog is queried on every call. Returns null when there
            // is neither an embedded entity nor a non-zero id.
            if(entityValue == null && entityIdValue != 0)
            {
                return GameServerState.Instance.getStaticData().getItemByID(entityIdValue);
            }
            return entityValue;
        }

        /// <summary>
        /// Gets the unique identifier of the database object referenced by this  loot bag object.
        /// </summary>
        public int getDatabaseID()
        {
            if (entityIdValue == 0 && entityValue != null)
            {
                return entityValue.getDatabaseID();
            }

            return entityIdValue;
        }

        /// <summary>
        /// Gets the count of items defined in this loot bag.
        /// </summary>
        public int getCount()
        {
            return count;
        }

        /// <summary>
        /// Gets the level of the item defined in this loot bag.
        /// </summary>
        public int getLevel()
        {
            return level;
        }
        /// <summary>
        /// Gets the slots of the item defined in this loot bag.
        /// </summary>
        public int getSlots()
        {
            return slots;
        }
        /// <summary>
        /// Gets the island on which the item defined in this loot bag was dug.
        /// </summary>
        public int getIsland()
        {
            return island;
        }

        /// <summary>
        /// Gets the flags which define attributes on this loot bag item.
        /// </summary>
        public int getFlags()
        {
            return flags;
        }

        /// <summary>
        /// Converts the given list of loot bag items into a json array.
        /// </summary>
        public static javax.json.JsonArray listToJsonArrayFixed(List<LootBagItem> list)
        {
            javax.json.JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (LootBagItem itom in list)
            {
                builder.add(itom.toJson());
            }
            return builder.build();
        }

        /// <summary>
        /// Creates an new list containing the contents of the given json.
        /// </summary>
        public static List<LootBagItem> jsonArrayToListFixed(int dataFormat, javax.json.JsonArray contents)
        {
            List<LootBagItem> ret = new List<LootBagItem>();

            for (int i = 0; i < contents.size(); i++)
            {
                javax.json.JsonObject itemObject = contents.getJsonObject(i);
                ret.Add(new LootBagItem(dataFormat, itemObject));
            }
            return ret;
        }

        /// <summary>
        /// Merges an item into the already combined list.
        /// </summary>
        public static void mergeItem(List<LootBagItem> combinedList, LootBagItem addingItem)
        {
            // Items are equal only when id, level, slots, island and flags all match; count is not
            // compared. The scan is linear, so merging n items into a list of m costs up to n
            // times m comparisons.
            LootBagItem currItem = null;
            foreach (LootBagItem itom in combinedList)
            {
                if (addingItem.level == itom.level &&
                    addingItem.slots == itom.slots &&
                    addingItem.island == itom.island &&
                    addingItem.flags == itom.flags &&
                    addingItem.getDatabaseID() == itom.getDatabaseID())
                {
                    currItem = itom;
                    break;
                }
            }

            if (currItem == null)
            {
                // A fresh plain LootBagItem with count 0 is stored instead of addingItem, so the
                // caller's item is never changed. An embedded bag is reduced to its id here.
                currItem = new LootBagItem(addingItem.getDatabaseID(), 0, addingItem.level, addingItem.slots, addingItem.island, addingItem.flags);
                combinedList.Add(currItem);
            }

            currItem.count += addingItem.count;
        }

        /// <summary>
        /// Merges one list into another. Items of the same id (and level) will be combined.
        /// </summary>
        public static void mergeItems(List<LootBagItem> combinedList, List<LootBagItem> list2)
        {
            // Each item in list2 is matched on all five keys used by mergeItem. list2 itself is
            // left unchanged.
            foreach(LootBagItem itom in list2)
            {
                mergeItem(combinedList, itom);
            }
        }

        /// <summary>
        /// An alias to get/set the underlying data used to build this loot bag item. At the moment,
        /// the get accessor is mostly used for debugging.
        /// </summary>
        [ShowInInspector]
        [AssetsOnly]
        public EntityStatic entity
        {
            get {
                if (entityValue != null)
                    return entityValue;
                else
                    return getStaticData();
            }

            set {
                // Loot bags are kept embedded so they work without a catalog lookup. Any other
                // entity is stored by id only and resolved through the catalog when read.
                if(value is LootBagStatic == true)
                {
                    entityValue = value;
                    entityIdValue = 0;
                }
                else
                {
                    entityIdValue = value.getDatabaseID();
                    entityValue = null;
                }
            }
        }

        /// <summary>
        /// Property to access the entity id of this item.
        /// </summary>
        public int entityId
        {
            get
            {
                // Gives the same result as getDatabaseID.
                if (entityValue != null && entityIdValue == 0)
                {
                    return entityValue.getDatabaseID();
                }
                else
                {
                    return entityIdValue;
                }
            }
        }        
    }

    /// <summary>
    /// Static version of the loot bag item.
    /// </summary>
    [System.Serializable]
    public class LootBagItemStatic : LootBagItem
    {
        protected const string PROBABILITY_KEY = "probability";        

        /// <summary>
        /// Key for serializing the max count. A loot bag item can contain count, minCount and maxCount. If a maxCount is defined
        /// the given entity/loot table will be returned with a random probability determined by minCount and maxCount. If count
        /// has an explicit value set, then minCount/maxCount will not be considered.
        /// </summary>
        protected const string MAX_COUNT_KEY = "maxCount";

        /// <summary>
        /// The probability of getting item when rolling the loot box.
        /// </summary>
        [ShowInInspector]
        [SerializeField]
        protected int probability = 100;

        /// <summary>
        /// The max number of items that may drop. Count represents the minimum number of items as well,
        /// If count==maxCount, then always the same amount will be dropped (probability for getting an item at all
        /// is still determined by probability)
        /// </summary>
        [ShowInInspector]
        [SerializeField]
        protected int maxCount = 1;

        public LootBagItemStatic()
        {
        }

        /// <summary>
        /// Creates a static version of the loot bag item, loading all data from the given json. Notice that this constructor
        /// is ONLY to be used when deserializing a static data catalog. For dynamic tables (bundles, etc) you should use the
        /// standard LootBagItem class.
        /// </summary>
        public LootBagItemStatic(int dataFormat, javax.json.JsonObject json)
            : base(dataFormat, json)
        {
            // Both keys are required here, so catalog entries without them fail to load.
            probability = json.getInt(PROBABILITY_KEY);
            maxCount = json.getInt(MAX_COUNT_KEY);
        }

        public override javax.json.JsonObjectBuilder toJson()
        {
            javax.json.JsonObjectBuilder ret = base.toJson();
            ret.add(PROBABILITY_KEY, probability);
            ret.add(MAX_COUNT_KEY, maxCount);
            return ret;
        }

        /// <summary>
        /// Gets the probability of drop for this item.
        /// </summary>
        public int getProbability()
        {
            return probability;
        }

        /// <summary>
        /// Gets the minimum number of item instances that should drop.
        /// </summary>
        public int getMinCount()
        {
            return count;
        }

        /// <summary>
        /// Gets the maximum number of item instances that should drop.
        /// </summary>
        public int getMaxCount()
        {
            return maxCount;
        }

        /// <summary>
        /// Populates the given list with the contents of this loot table, using the
        /// given random number generator and the given count.
        /// </summary>
        public override void appendItemList(RNG rng, int count, List<LootBagItem> ret)
        {
            // count acts as the minimum. When maxCount is not above count, exactly count drops and
            // maxCount is ignored.
            int countRandomized = getMinCount();
            if (getMinCount() < getMaxCount())
            {
                countRandomized = rng.rand(getMinCount(), getMaxCount() + 1);
            }
            // The range is rolled once and then multiplied. An outer count of 3 therefore always
            // yields a multiple of 3, never the sum of three separate rolls.
            appendItemListCombinedCount(rng, count * countRandomized, ret);
        }


        /// <summary>
        /// Converts the given list of static loot bag items into a json array.
        /// </summary>
        public static javax.json.JsonArray listToJsonArrayTable(List<LootBagItemStatic> list)
        {
            javax.json.JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (LootBagItemStatic itom in list)
            {
                builder.add(itom.toJson());
            }
            return builder.build();
        }

        /// <summary>
        /// Creates a new list of items from the contents of a json array.
        /// </summary>
        public static List<LootBagItemStatic> jsonArrayToListTable(int dataFormat, javax.json.JsonArray contents)
        {
            List<LootBagItemStatic> ret = new List<LootBagItemStatic>();

            for (int i = 0; i < contents.size(); i++)
            {
                javax.json.JsonObject itemObject = contents.getJsonObject(i);
                ret.Add(new LootBagItemStatic(dataFormat, itemObject));
            }
            return ret;
        }
    }

}
