/*
 * Moves a finished breeding result from the breeding ground's crafting queue into the hatchery's
 * queue. checkValidity checks both structure types and that the hatchery has a free slot, then
 * leaves the timing checks to GameCraftQueueCollect.canCollect. internalProcess pops the breeder's
 * head item and grants a fixed XP amount. It then queues the monster recipe for the first reward
 * of the popped recipe on the hatchery.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    /// <summary>
    /// Collect from breeder
    /// </summary>
    public class GameBreederCollect : ServerEntityCommand
    {
        /// <summary>
        /// Hides the base command code; commandType returns this value.
        /// </summary>
        public new const int commandCode = 1202;

        /// <summary>
        /// The hatchery instance receiving the result, sent under ENTITY_PARAM2_ID_KEY.
        /// </summary>
        protected int nurseryId;

        public GameBreederCollect(ServerTime when, int instanceId, int nurseryId) : base(when, instanceId) 
        {
            this.nurseryId = nurseryId;
        }

        public GameBreederCollect() { }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "breed_collect";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(ENTITY_PARAM2_ID_KEY, nurseryId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            nurseryId = json.getInt(ENTITY_PARAM2_ID_KEY);
        }

        /// <summary>
        /// verify that the command is valid for the current player
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>a response code</returns>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            WorldEntity breeder = player.findItemInstance(instanceId);
            WorldEntity nursery = player.findItemInstance(nurseryId);

            // A missing breeder or nursery instance is reported as an incorrect object type.
            if (breeder == null || nursery == null || breeder.getObjectType() != EntityType.STRUCTURE || nursery.getObjectType() != EntityType.STRUCTURE)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            if (breeder.getEntityDatabaseID() !=  GameServerState.Instance.getStaticData().getPlayerStaticState().getBreedingGround().getDatabaseID() ||
                nursery.getEntityDatabaseID() != GameServerState.Instance.getStaticData().getPlayerStaticState().getHatchery().getDatabaseID())
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }
            
            // don't let the player overfill hatchery queue
            Structure sNursery = (Structure)nursery;
            // The count is compared with the slot count, so a hatchery with 2 slots and 2 queued
            // items refuses.
            if (sNursery.craftingQueue.internalQueuedItems().Count >= sNursery.craftingQueue.getSlotCount())
            {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }

            return GameCraftQueueCollect.canCollect(this, (Structure)breeder, player, when);
        }

        /// <summary>
        /// generates the reward for the command
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>the reward</returns>
        public override IList<InventoryEntity> reward(PlayerState player)
        {
            WorldEntity breeder = player.findItemInstance(instanceId);
            Structure sBreeder = (Structure)breeder;
            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(sBreeder.craftingQueue.peek().recipeId);
            if (recipe != null && recipe.getRewards().Count > 0)
            {
                return GameServerState.CloneInventoryList(recipe.getRewards());
            }
            return null;
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("breeder #{0} collecting to nursery #{1} at time: {2}", instanceId, nurseryId, when.getLong());

            Structure breeder = (Structure)player.findItemInstance(instanceId);
            Structure nursery = (Structure)player.findItemInstance(nurseryId);

            // pop removes the head item here, after validation has confirmed it can be collected.
            CraftingQueuedItem item = breeder.craftingQueue.pop();
            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(item.recipeId);

            RecipeStatic newRecipe = GameServerState.Instance.findMonsterRecipe((int)recipe.getRewards()[0].getDatabaseID());

            // xp starts at 0 and is raised to 100, so xp / 100 always adds 1 XP item. The metrics
            // record 100.
            long xp = 0; 

            // The piggybank credit is the popped recipe's base time.
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.MONSTER_BREED, recipe.getBaseTime());
            if (xp < 100)
            {
                xp = 100;
            }
            player.addItem(PlayerState.InventoryType.Default, new InventoryEntity(
                GameServerState.XPID(),
                xp / 100));

            // The hatchery entry is queued at the command time with offer.getModTime().
            nursery.internalQueueRecipe(newRecipe, when, offer.getModTime());

            additionalMetricsData.add("xp", xp);
            additionalMetricsData.add("breeding_structure", breeder);
            additionalMetricsData.add("nursery", nursery);
            additionalMetricsData.add(MONSTER_ID_KEY, newRecipe.getRewards()[0]);
        }

    }
}
