/*
 * Base for one inventory entry: a count plus static item data supplied by subclasses.
 * getStaticData returns null here, so every accessor that goes through it needs an override in a
 * derived class. Stack helpers derive stack numbers from the count and the static stack capacity.
 * The static helpers compare two entry lists and convert lists to and from JSON arrays of
 * [databaseId, count] pairs.
 */
using System;
using System.Collections.Generic;
using AdvancedInspector;
using javax.json;
using UnityEngine;

namespace Game.Shared {
    [System.Serializable]
    public class InventoryEntityBase {
        [Inspect]
        [SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        [Sirenix.OdinInspector.HorizontalGroup(160)]
        [Sirenix.OdinInspector.LabelWidth(60)]
        protected long count;

        public InventoryEntityBase() { }

        /// <summary>
        /// The id comes from the static data, not from a stored field.
        /// </summary>
        public virtual int getDatabaseID() { return getStaticData().getDatabaseID(); }

        public virtual int getDatabaseID(RNG rng) { return getStaticData().getDatabaseID(rng); }

        /// <summary>
        /// Does nothing in this class, so the id can change only through an override.
        /// </summary>
        public virtual void setDatabaseID(int databaseId) { }

        public virtual EntityStatic getStaticData() { return null; }

        public EntityType getItemCategory() {
            return getStaticData().getType();
        }

        public bool getInventoryVisible() {
            return getStaticData().getInventoryVisible();
        }

        /// <summary>
        /// Adds without any bounds check, so a negative c lowers the count.
        /// </summary>
        public void internalAddCount(long c) {
            count += c;
        }

        public void internalSetCount(long c) {
            count = c;
        }

        public long getCount() {
            return count;
        }

        public bool isStackable() {
            return getStaticData().IsStackable();
        }

        public int getStackCapacity() {
            return getStaticData().getStackCapacity();
        }

        /// <summary>
        /// Returns -1 for non-stackable items. Otherwise 23 items at capacity 10 leave 3 in the
        /// last stack, while 20 give 10, because a full last stack reports its capacity. The count
        /// is cast to int first.
        /// </summary>
        public int getLastStackSize() {
            if (!isStackable()) {
                return -1;
            }

            if ((int)getCount() == 0) {
                return 0;
            }

            int remainder = (int)getCount() % getStackCapacity();
            return remainder == 0 ? getStackCapacity() : remainder;
        }

        public int getRequiredStackCount() {
            // Ceiling of count over capacity: 23 at capacity 10 needs 3 stacks and 0 needs 0.
            // Non-stackable items return -1.
            return isStackable() ? (int)Math.Ceiling(getCount() / (double)getStackCapacity()) : -1;
        }

        /// <summary>
        /// Only counts for matching ids are compared. An id in list1 that is missing from list2
        /// gives false, but an id repeated in one list is not caught.
        /// </summary>
        public static bool sameContents(List<InventoryEntity> list1, List<InventoryEntity> list2) {
            // Two null lists, or lists of different length, compare as unequal.
            if (list1 == null || list2 == null || list1.Count != list2.Count) {
                return false;
            }

            foreach (InventoryEntity entityList1 in list1) {
                bool found = false;
                foreach (InventoryEntity entityList2 in list2) {
                    if (entityList1.getDatabaseID() == entityList2.getDatabaseID()) {
                        // The protected count field is read directly on both entries.
                        if (entityList1.count != entityList2.count) {
                            return false;
                        }
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    return false;
                }
            }

            return true;
        }

        public static string listToString(List<InventoryEntity> list) {
            if (list == null) {
                return "<null>";
            }

            return listToJsonArray(list).toString();
        }

        public static JsonArray listToJsonArray(List<InventoryEntity> list) {
            // Always writes format 0, whatever data format was used to read the list.
            return listToJsonArrayFormat0(list);
        }

        public static JsonArray listToJsonArrayFormat0(List<InventoryEntity> list) {
            JsonArrayBuilder j = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (InventoryEntity inventoryItem in list) {
                JsonArrayBuilder jarr = GameServerStateBase.getJsonFactory().createArrayBuilder();
                // Each entry becomes a two-element array of [databaseId, count].
                jarr.add(inventoryItem.getDatabaseID());
                jarr.add(inventoryItem.getCount());
                j.add(jarr);
            }

            return j.build();
        }

        public static List<InventoryEntity> jsonArrayToList(int dataFormat, JsonArray contents) {
            List<InventoryEntity> list = new List<InventoryEntity>();

            for (int i = 0; i < contents.size(); i++) {
                JsonArray contentEntry = contents.getJsonArray(i);
                // Element 1 is read as a JSON number converted to long, so counts beyond the int
                // range survive. Element 0 is read as an int id.
                list.Add(new InventoryEntity(contentEntry.getInt(0), contentEntry.getJsonNumber(1).longValue()));
            }

            return list;
        }
    }
}
