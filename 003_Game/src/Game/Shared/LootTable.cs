using Sirenix.OdinInspector;
using OdinExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.Shared
{
    /// <summary>
    /// A weighted table of loot items. Each roll picks one entry by relative probability and
    /// follows nested tables until it reaches an entity that is not a table.
    /// </summary>
    public class LootTableStatic : EntityStatic
    {
        protected const string ITEMS_KEY = "items";

        /// <summary>
        /// Alias sampler built from the item weights on the first roll and reused after that.
        /// </summary>
        protected AliasMethod random;

        [ShowInInspector]
        [Expandable]
        [SerializeField]
        protected List<LootItemStatic> items = new List<LootItemStatic>();

        public LootTableStatic()
        {
        }

        /// <summary>
        /// Creates a new LootTable object from serialized json.
        /// </summary>
        public static LootTableStatic Create(int dataFormat, javax.json.JsonObject obj)
        {
            LootTableStatic ret = ScriptableObject.CreateInstance<LootTableStatic>();
            ret.fromJson(dataFormat, obj);
            return ret;
        }

        /// <summary>
        /// Deserializes this from a json.
        /// </summary>
        public override void fromJson(int dataFormat, javax.json.JsonObject obj)
        {
            base.fromJson(dataFormat, obj);

            javax.json.JsonArray jsonItems = obj.getJsonArray(ITEMS_KEY);
            items = new List<LootItemStatic>();
            for (int i = 0; i < jsonItems.size(); ++i)
            {
                // Each item is stored as a two-element array: entity id first, then probability.
                javax.json.JsonArray it = jsonItems.getJsonArray(i);
                items.Add(new LootItemStatic(it));
            }
        }

        /// <summary>
        /// Writes this loot item to a json.
        /// </summary>
        protected override javax.json.JsonObjectBuilder toJsonObjectBuilder()
        {
            javax.json.JsonObjectBuilder ret = base.toJsonObjectBuilder();
            javax.json.JsonArrayBuilder jsonItems = GameServerStateBase.getJsonFactory().createArrayBuilder();
            foreach (LootItemStatic item in items)
            {
                jsonItems.add(item.toJsonArray());
            }

            ret.add(ITEMS_KEY, jsonItems);
            return ret;
        }

        /// <summary>
        /// Gets the actual static entity data for this loot table. This recursively traverses loot tables and returns
        /// the first entity that is NOT a loot table.
        /// </summary>
        public EntityStatic getResultForTable(RNG rng)
        {
            EntityStatic item = this;
            // Keeps rolling while the result is itself a table. The loop ends only on a non-table
            // or a null entry, so a table that can reach itself again may roll repeatedly.
            while (item != null && item.getType() == EntityType.LOOT_TABLE)
            {
                LootTableStatic lootTable = (LootTableStatic)item;
                item = lootTable.getLootItems()[lootTable.nextRandomResult(rng)].getEntity();
            }
            return item;
        }

        public override int getDatabaseID(RNG rng)
        {
            EntityStatic item = getResultForTable(rng);
            // A null entry reads as id 0.
            if (item == null)
            {
                return 0;
            }
            return item.getDatabaseID(rng);
        }

        /// <summary>
        /// Gets the type of this loot entity, which in this case is LOOT_TABLE.
        /// </summary>
        public override EntityType getType()
        {
            return EntityType.LOOT_TABLE;
        }

        /// <summary>
        /// Gets the list of loot items contained in this table.
        /// </summary>
        public List<LootItemStatic> getLootItems()
        {
            return items;
        }

        /// <summary>
        /// Returns the next random result (i.e index into the loot item array)
        /// </summary>
        protected int nextRandomResult(RNG rng)
        {
            // Weights are relative. Entries with weights 1 and 3 drop about 25% and 75% of the
            // time.
            if (random == null)
            {
                List<double> probabilities = new List<double>();

                foreach (LootItemStatic item in items)
                {
                    probabilities.Add(item.getProbability());
                }
                random = new AliasMethod(probabilities);
            }
            return random.next(rng);
        }
    }

    /// <summary>
    /// A small class to encapsulate loot item data from static data. This represents 
    /// data on the form {reward id, probability}. Each loot item will have a probability for
    /// dropping, and a link to another static reward entity.
    /// </summary>
    [System.Serializable]
    public class LootItemStatic
    {
        [ShowInInspector]
        [SerializeField]
        protected int probability;

        [ShowInInspector]
        [SerializeField]
        protected EntityStaticDbRef entity = new EntityStaticDbRef();

        public LootItemStatic()
        {
        }

        /// <summary>
        /// Deserializes a json array into a (static) LootItem object.
        /// </summary>
        public LootItemStatic(javax.json.JsonArray jsonArray)
        {
            // The order must match toJsonArray: id first, probability second.
            entity.Id = jsonArray.getInt(0);
            probability = jsonArray.getInt(1);
        }

        /// <summary>
        /// Serializes this object into a json array
        /// </summary>
        public javax.json.JsonArray toJsonArray()
        {
            javax.json.JsonArrayBuilder jsonArray = GameServerStateBase.getJsonFactory().createArrayBuilder();
            jsonArray.add(entity.Id);
            jsonArray.add(probability);
            return jsonArray.build();
        }

        /// <summary>
        /// Get the probability of the given loot item.
        /// </summary>
        public float getProbability()
        {
            return probability;
        }

        /// <summary>
        /// Gets the (static) entity this loot item points to.
        /// </summary>
        public EntityStatic getEntity()
        {
            return entity.Object;
        }
    }
}
