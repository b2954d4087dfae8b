/*
 * Starts a crafting job on a structure that combines two inventory items, ent1 and ent2 from the
 * pair base class. Validation checks stock, the structure, a free queue slot and the player's
 * level. internalProcess then uses up one of each item and looks for a matching recipe through
 * findWhirlPool. With a recipe, the job is queued under it using its base time. Without one, a
 * custom job is queued whose value comes from the two items' coin values.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    public class GameCraftQueueAddPair : ServerEntityCommandPair
    {
        public const int commandCode = 1603;

        public GameCraftQueueAddPair(ServerTime when, int instanceId, int p1, int p2)
            : base(when, instanceId, p1, p2)
        {
        }

        public GameCraftQueueAddPair()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "craft_start_pair";
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            if (player.getInventory().count(ent1) < 1)
            {
                return ValidationCode.NO_ITEMS_FOUND;
            }

            // When both IDs are the same item, the player needs two of it: ent1 equal to ent2 with
            // only one held fails here.
            if (player.getInventory().count(ent2) < (ent1 == ent2 ? 2 : 1))
            {
                return ValidationCode.NO_ITEMS_FOUND;
            }

            var entity = player.findItemInstance(instanceId);
            if (entity == null || entity.getObjectType() != EntityType.STRUCTURE)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            var structure = (Structure)entity;
            CraftingQueue queue = structure.craftingQueue;
            if (queue == null)
            {
                return ValidationCode.NO_CRAFTING_QUEUE;
            }

            if (queue.internalQueuedItems().Count >= queue.getSlotCount())
            {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }

            // Compares the player level with the structure's static level, not with any recipe
            // level.
            if (player.getLevel() < ((StructureStatic)structure.getStaticData()).getLevel())
            {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }

            return ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            return null;
        }

        /// <summary>
        /// Lists one of each item, which gives two separate entries even when ent1 and ent2 are
        /// equal.
        /// </summary>
        public override List<InventoryEntity> cost(PlayerState player)
        {
            return new List<InventoryEntity>()
        {
            new InventoryEntity(ent1, 1)
            ,
            new InventoryEntity(ent2, 1)
        };
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("structure #{0} combining :{1} and {2} at time: {3}", instanceId, ent1, ent2, when.getLong());
            ServerTime modTime = when;
            var structure = (Structure)player.findItemInstance(instanceId);
            // Counts are lowered directly on the inventory entries, which checkValidity has
            // already shown to exist.
            player.getInventory().internalFindItem(ent1).internalAddCount(-1);
            player.getInventory().internalFindItem(ent2).internalAddCount(-1);

            var item1 = GameServerState.Instance.getStaticData().getItemByID(ent1);
            var item2 = GameServerState.Instance.getStaticData().getItemByID(ent2);
            var recipe = GameServerState.Instance.findWhirlPool(structure, item1, item2);

            int recipeId = 0;
            int coins = 0;
            
            if (recipe == null)
            {
                // Fallback value: the summed coin values times 100, cut to an int. For example,
                // 1.5 + 2.25 gives 375.
                coins = (int) ((item1.getCalculatedCoinValue() + item2.getCalculatedCoinValue()) * 100.0);
            }
            else
            {
                recipeId = recipe.getDatabaseID();
                coins = recipe.getBaseTime();
            }

            // Stores the recipe ID (0 when none matched) and the two item IDs on the queue before
            // the job is added.
            structure.craftingQueue.internalSetSpecializedData(new []{recipeId, ent1, ent2});
            // A pair with a recipe is queued under it, which collecting reads.
            if (recipe == null)
            {
                structure.craftingQueue.internalAddCustom(coins, modTime, offer.getModTime());
            }
            else
            {
                structure.craftingQueue.internalAddCustom(recipe, coins, modTime, offer.getModTime());
            }

            additionalMetricsData.add("structure", structure);
            additionalMetricsData.add(RECIPE_ID_KEY, recipe);
        }
    }

}
