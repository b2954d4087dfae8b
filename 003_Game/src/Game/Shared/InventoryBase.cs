/*
 * Keeps a list of item entries and a list of per-id timestamps, and works out how many inventory
 * slots items take. Lookups scan the list for the first entry with a matching database id.
 * internalFindItem adds a zero-count entry when none is found. Slot counts count only entries
 * whose static data is inventory-visible. A stackable item takes ceil(count / stack capacity)
 * slots, and a non-stackable item takes one slot per unit. The contents and timestamps lists are
 * serialized under "contents" and "timestamps".
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared {
    public class InventoryBase {
        protected const string CONTENTS_KEY = "contents";
        protected const string TIMESTAMPS_KEY = "timestamps";
        
        protected List<InventoryEntity> inventory = new List<InventoryEntity>();
        protected List<TimeStampEntity> timestamps = new List<TimeStampEntity>();

        public InventoryBase() { }

        public InventoryBase(List<InventoryEntity> contents) {
            // The given list is stored as-is, so later changes made through either reference are
            // shared.
            this.inventory = contents;
        }

        public InventoryBase(int dataFormat, JsonObject json) {
            this.inventory = InventoryEntityBase.jsonArrayToList(dataFormat, json.getJsonArray(CONTENTS_KEY));
            // Timestamps are optional when read but always written by toJsonObjectBuilder.
            if (json.containsKey(TIMESTAMPS_KEY)) {
                this.timestamps = TimeStampEntityBase.jsonArrayToList(dataFormat, json.getJsonArray(TIMESTAMPS_KEY));
            }
        }

        public List<InventoryEntity> getItemList() {
            return inventory;
        }

        /// <summary>
        /// Builds a new Inventory over a new list that holds only entries whose visibility equals
        /// the argument.
        /// </summary>
        public Inventory filterVisible(bool visible = true) {
            List<InventoryEntity> itemList = new List<InventoryEntity>();
            foreach (InventoryEntity inventoryItem in inventory) {
                if (inventoryItem.getInventoryVisible() == visible) {
                    itemList.Add(inventoryItem);
                }
            }

            return new Inventory(itemList);
        }

        /// <summary>
        /// Keeps the entries whose static-data type equals the given type.
        /// </summary>
        public Inventory filterType(EntityType type) {
            List<InventoryEntity> itemList = new List<InventoryEntity>();
            foreach (InventoryEntity inventoryItem in inventory) {
                if (inventoryItem.getItemCategory() == type) {
                    itemList.Add(inventoryItem);
                }
            }

            return new Inventory(itemList);
        }

        /// <summary>
        /// Despite the name, returns the first matching entry, or null when none matches.
        /// </summary>
        public InventoryEntity hasItem(int searchId) {
            for (int i = 0; i < inventory.Count; ++i) {
                if (inventory[i].getDatabaseID() == searchId) {
                    return inventory[i];
                }
            }

            return null;
        }

        public InventoryEntity internalFindItem(int searchId) {
            InventoryEntity item = hasItem(searchId);
            if (item != null) {
                return item;
            }

            // On a miss a zero-count entry is added. A lookup through this method therefore
            // changes the inventory, and the entry stays even if its count is never raised.
            item = new InventoryEntity(searchId, 0);
            inventory.Add(item);

            return item;
        }

        /// <summary>
        /// A missing id counts as 0 rather than null.
        /// </summary>
        public long count(int searchId) {
            InventoryEntity item = hasItem(searchId);
            if (item == null) {
                return 0;
            }

            return item.getCount();
        }

        /// <summary>
        /// Same as count(int), for IDs held in a long.
        /// </summary>
        public long count(long searchId) {
            // The cast keeps only the low 32 bits, so ids outside the int range map to a different
            // id.
            return count((int)searchId);
        }

        //how many stacks the item will occupy in the inventory (available for all items)
        public int countStacks(int searchId) {
            // Returns 0 for a missing item and -1 for a non-stackable one. The -1 comes from
            // getRequiredStackCount.
            InventoryEntity item = hasItem(searchId);
            if (item == null) {
                return 0;
            }

            return item.getRequiredStackCount();
        }

        //how many in the last stack (available for all items)
        public int countLastStackSize(int searchId) {
            InventoryEntity item = hasItem(searchId);
            if (item == null) {
                return 0;
            }

            return item.getLastStackSize();
        }

        //set the count of a specific item
        public void internalSetItem(InventoryEntity item) {
            // Creates the entry if needed, then replaces its count instead of adding to it.
            InventoryEntity inventoryItem = internalFindItem(item.getDatabaseID());
            inventoryItem.internalSetCount(item.getCount());
        }

        /// <summary>
        /// Items that are not inventory-visible are left out of the total.
        /// </summary>
        public long totalItems() {
            long totalItemCount = 0;

            foreach (InventoryEntity inventoryItem in inventory) {
                if (!inventoryItem.getInventoryVisible()) {
                    continue;
                }

                totalItemCount += inventoryItem.getCount();
            }

            return totalItemCount;
        }

        //if the item has moved to a new stacks amount
        protected int calcIncreasedStackCount(long itemCount1, long itemCount2, long stackCapacity) {
            // Extra stacks needed to go from itemCount1 to itemCount2. With capacity 10, going
            // from 8 to 15 moves from 1 stack to 2, so the result is 1.
            return calcStackCount(itemCount2, stackCapacity) - calcStackCount(itemCount1, stackCapacity);
        }

        protected int calcStackCount(long itemCount, long stackCapacity) {
            // Ceiling division, so 25 items with capacity 10 give (25+9)/10 = 3 and 0 items give
            // 0. stackCapacity must be positive.
            return (int)((itemCount + (stackCapacity - 1)) / stackCapacity);
        }
        
        public int calcInventoryRequired(int itemId, long itemCount) {
            // The item is resolved from the server's static data, and an unknown id gives null and
            // so 0.
            EntityStatic itemEntity = GameServerState.Instance.getStaticData().getItemByID(itemId);
            return calcInventoryRequired(itemEntity, itemCount);
        }

        public int calcInventoryRequired(InventoryEntity item) {
            return calcInventoryRequired(item.getStaticData(), item.getCount());
        }
        
        /// <summary>
        /// Extra stacks needed to add itemCount to the amount already held. Stack math is used even
        /// for non-stackable items here, unlike getRequiredSpaces.
        /// </summary>
        public int calcInventoryRequired(EntityStatic item, long itemCount) {
            if (item == null) {
                return 0;
            }

            long inventoryCount = count(item.getDatabaseID());

            return calcIncreasedStackCount(inventoryCount, inventoryCount + itemCount, item.getStackCapacity());
        }

        public int calcRemainingTotalSpace(EntityStatic item, int inventoryLimit) {
            // Room left for this item: the free part of its last stack plus every unused slot
            // filled at this item's capacity. Example: capacity 10, 23 held, limit 5 and 3 slots
            // in use give 7 + (5-3)*10 = 27.
            int invcount = (int)count(item.getDatabaseID());
            int remainderSpace = calcLastStackRemainingSpace(invcount, item.getStackCapacity());
            remainderSpace += (inventoryLimit - getRequiredSpaces()) * item.getStackCapacity();
            return remainderSpace;
        }

        protected int calcLastStackRemainingSpace(int itemCount, int stackCapacity) {
            // Free space in the last stack. 23 items at capacity 10 fill 3 stacks, leaving 30-23 =
            // 7. An exact multiple leaves 0.
            return (calcStackCount(itemCount, stackCapacity) * stackCapacity) - itemCount;
        }

        /// <summary>
        /// Slots the current contents occupy, counting only visible items.
        /// </summary>
        public int getRequiredSpaces() {
            int inventorySize = 0;

            foreach (InventoryEntity inventoryItem in inventory) {
                if (!inventoryItem.getInventoryVisible()) {
                    continue;
                }

                if (inventoryItem.isStackable()) {
                    inventorySize += calcStackCount(inventoryItem.getCount(), inventoryItem.getStackCapacity());
                } else {
                    inventorySize += (int)inventoryItem.getCount();
                }
            }

            return inventorySize;
        }

        public int calculateSpaceRequired(IList<InventoryEntity> items) {
            return calculateSpaceRequired(items, 1);
        }

        /// <summary>
        /// Entries with the same database id are merged for stackable items. The first one sums its
        /// own count with every later same-id count, and the later ones add nothing. The extra
        /// stacks are then computed once on the combined amount. Example: entries A 5 and A 7,
        /// capacity 10, 9 A held, multiplier 1. The first entry takes 9 to 21, from 1 stack to 3,
        /// adding 2, and the second adds 0. Non-stackable entries add count × multiplier each and
        /// are never merged.
        /// </summary>
        public int calculateSpaceRequired(IList<InventoryEntity> items, int multiplier) {
            int inventorySize = 0;

            for (int i = 0; i < items.Count; i++) {
                InventoryEntity item = items[i];
                if (!item.getInventoryVisible()) {
                    continue;
                }

                if (item.isStackable()) {
                    long totalItemCount    = item.getCount();
                    bool itemAlreadyScored = false;
                    // Both scans run for every stackable entry, so the cost grows with the square
                    // of the list length.
                    for (int j = 0; j < i; j++) {
                        if (item.getDatabaseID() == items[j].getDatabaseID()) {
                            itemAlreadyScored = true;
                        }
                    }

                    for (int j = i + 1; j < items.Count; j++) {
                        if (item.getDatabaseID() == items[j].getDatabaseID()) {
                            totalItemCount += items[j].getCount();
                        }
                    }

                    if (!itemAlreadyScored) {
                        long inventoryCount = count(item.getDatabaseID());
                        inventorySize += calcIncreasedStackCount(inventoryCount,
                            inventoryCount + totalItemCount * multiplier, item.getStackCapacity());
                    }
                } else {
                    inventorySize += (int)item.getCount() * multiplier;
                }
            }

            return inventorySize;
        }

        public TimeStampEntity hasTimeStamp(int searchId) {
            foreach (TimeStampEntity stamp in timestamps) {
                if (stamp.getDatabaseID() == searchId)
                    return stamp;
            }

            return null;
        }

        /// <summary>
        /// An unknown id gets a new timestamp built from the argument's id and time, rather than
        /// the argument itself. A known id only has its time updated.
        /// </summary>
        public void addTimeStamp(TimeStampEntity item) {
            TimeStampEntity stamp = hasTimeStamp(item.getDatabaseID());

            if (stamp == null) {
                stamp = new TimeStampEntity(item.getDatabaseID(), item.getTime());
                timestamps.Add(stamp);
            } else {
                stamp.setTime(item.getTime());
            }
        }

        /// <summary>
        /// Removal is by database id, so any stored stamp with that id is removed, not just the
        /// same object.
        /// </summary>
        public void removeTimeStamp(TimeStampEntity item) {
            TimeStampEntity stamp = hasTimeStamp(item.getDatabaseID());
            if (stamp != null) {
                timestamps.Remove(stamp);
            }
        }

        public JsonObject toJson() {
            return toJsonObjectBuilder().build();
        }

        /// <summary>
        /// Virtual so subclasses can add their own keys to the same builder.
        /// </summary>
        protected virtual JsonObjectBuilder toJsonObjectBuilder() {
            JsonObjectBuilder job = GameServerStateBase.getJsonFactory().createObjectBuilder();
            job.add(CONTENTS_KEY, InventoryEntityBase.listToJsonArray(inventory));
            job.add(TIMESTAMPS_KEY, TimeStampEntityBase.listToJsonArray(timestamps));
            return job;
        }
    }
}
