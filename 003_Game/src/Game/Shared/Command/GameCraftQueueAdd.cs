/*
 * Queues a recipe for crafting on one of the player's structures. The command carries the
 * structure instance ID plus a recipe ID, and the recipe ID is serialized with the base fields.
 * checkValidity must pass before internalProcess runs: it checks the structure, its recipe book, a
 * free slot and the level, and it checks that every requirement is already held. internalProcess
 * then starts the recipe on the structure's queue and takes the requirements from the inventory.
 */
using System;
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{

    public class GameCraftQueueAdd : ServerEntityCommand
    {
        public const int commandCode = 1600;

        /// <summary>
        /// Recipe ID from static data, separate from instanceId, which names the structure.
        /// </summary>
        protected int recipeId;

        public GameCraftQueueAdd(ServerTime when, int instanceId, int recipeId)
            : base(when, instanceId)
        {
            this.recipeId = recipeId;
        }

        public GameCraftQueueAdd()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "craft_start";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder json = base.buildJson();
            json.add(RECIPE_ID_KEY, recipeId);
            return json;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            recipeId = json.getInt(RECIPE_ID_KEY);
        }

        /// <summary>
        /// Checks run in a fixed order and return the first failure. A missing structure therefore
        /// reports INCORRECT_OBJECT_TYPE before a full queue or a low level is looked at.
        /// </summary>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            var entity = player.findItemInstance(instanceId);
            var recipe = GameServerState.Instance.getStaticData().recipe(recipeId);

            if (entity == null || recipe == null || entity.getObjectType() != EntityType.STRUCTURE)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            if (recipe.getIsLocked(offer))
            {
                return ValidationCode.ENTITY_LOCKED;
            }

            var structure = (Structure)entity;
            CraftingQueue queue = structure.craftingQueue;
            if (queue == null)
            {
                return ValidationCode.NO_CRAFTING_QUEUE;
            }

            // Slot count is the capacity: with 3 slots and 3 items already queued, the command
            // fails.
            if (queue.internalQueuedItems().Count >= queue.getSlotCount())
            {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }

            if (!((StructureStatic)structure.getStaticData()).getRecipeBook().containsRecipe(recipe))
            {
                return ValidationCode.RECIPE_NOT_FOUND;
            }

            if (recipe.getLevel() > player.getLevel())
            {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }

            // A recipe that is in the structure's book can still be withheld by the server state,
            // and it is then reported as RECIPE_NOT_FOUND as well.
            if (GameServerState.Instance.recipeLocked(recipe))
            {
                return ValidationCode.RECIPE_NOT_FOUND;
            }

            // Any nonzero diamond price means some requirement is still missing, so queueing needs
            // everything to be in hand already.
            if (GameDiamondsBuyMissing.offerDiamondCost(this, player, recipe, offer) > 0)
            {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }

            return ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(recipeId);
            return GameServerState.CloneInventoryList(recipe.getRewards());
        }

        /// <summary>
        /// Returns the recipe's own requirement list as the cost.
        /// </summary>
        public override List<InventoryEntity> cost(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(recipeId);
            return recipe.getRequirements();
        }

        public override int diamondCost(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(recipeId);
            return GameDiamondsBuyMissing.offerDiamondCost(this, player, recipe, offer);
        }

        public override List<InventoryEntity> missingItems(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(recipeId);
            return WrappedServerCommand.dumbMissingItems(player, recipe);
        }

        /// <summary>
        /// The recipe is queued first and the requirements are taken afterwards. The queue receives
        /// the command time and the offer's time modifier.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("structure #{0} making recipe:{1} at time: {2}", instanceId, recipeId, when.getLong());
            ServerTime modTime = when;
            var structure = (Structure)player.findItemInstance(instanceId);
            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(recipeId);
            structure.internalQueueRecipe(recipe, modTime, offer.getModTime());
            List<InventoryEntity> cost = recipe.getRequirements();

            // Requirements are removed by type: GENERIC items always, MONSTER entries only when
            // their count is exactly 1, and any other type stays in the inventory.
            foreach (InventoryEntity i in cost)
            {
                if (i.getStaticData().getType() == EntityType.GENERIC)
                {
                    player.removeItem(PlayerState.InventoryType.Default, i);
                }
                else if (i.getStaticData().getType() == EntityType.MONSTER)
                {
                    if (i.getCount() == 1)
                    {
                        player.removeItem(PlayerState.InventoryType.Default, i);
                    }
                }
            }

            additionalMetricsData.add("structure", structure);
            additionalMetricsData.add(RECIPE_ID_KEY, recipe);
        }

        /// <summary>
        /// Adds the recipe ID to the base target list, so both the structure and the recipe are
        /// reported as targets.
        /// </summary>
        public override List<int> getTargetEntityIDs()
        {
            List<int> targets = base.getTargetEntityIDs();
            targets.Add(recipeId);
            return targets;
        }
		
        /// <summary>
        /// Craft time after the offer's time modifier is applied to the value from
        /// getCraftTimeWithoutCoupon.
        /// </summary>
        public int getCraftTime()
        {
            return offer.applyModTimeDown(getCraftTimeWithoutCoupon());
        }

        /// <summary>
        /// Divides the recipe's base time by the structure's level speed, or by 1 when levelSpeed
        /// is null. For example, a base of 600 with a speed of 1.5 gives 400, and the cast to int
        /// drops any fraction. It reads the active player rather than a passed-in one, so the
        /// structure must belong to the active player.
        /// </summary>
        public int getCraftTimeWithoutCoupon()
        {
            PlayerState player = GameServerState.Instance.getActivePlayer();
            Structure structure = (Structure)player.findItemInstance(instanceId);
            var structureStatic = (StructureStatic)structure.getStaticData();

            double speed = 1;
            if (!structureStatic.levelSpeed.IsNull)
            {
                speed = structureStatic.levelSpeed.Object.tableValue(structure.getLevel());
            }

            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(recipeId);
            return (int)(recipe.getBaseTime() / speed);
        }
    }

}
