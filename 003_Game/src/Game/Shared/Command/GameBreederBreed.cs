/*
 * Starts breeding two of the player's monsters in the breeding ground structure. checkValidity
 * requires that structure, a crafting queue with a free slot, and two monsters at or above the
 * minimum breed level. internalProcess chooses the offspring type: from the breed recipe's loot
 * table with locked entries removed, or from its direct reward, or else from a random parent. It
 * then queues the fertilize recipe for that type on the breeder. getTargetEntityIDs lists the
 * breeder, the recipe and every possible offspring id for the active player.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    /// <summary>
    /// breed command class
    /// </summary>
    public class GameBreederBreed : ServerEntityCommandPair
    {
        /// <summary>
        /// Hides the base command code; commandType returns this value.
        /// </summary>
        public new const int commandCode = 1307;

        public GameBreederBreed(ServerTime when, int instanceId, int p1, int p2) : base(when, instanceId, p1, p2) { }
        public GameBreederBreed() { }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "breed_start";
        }

        /// <summary>
        /// verify that the command is valid for the current player
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>a response code</returns>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            // The two parent ids are the ent1 and ent2 fields inherited from
            // ServerEntityCommandPair.
            WorldEntity breeder = player.findItemInstance(instanceId);
            Entity p1 = player.findItemInstance(ent1);
            Entity p2 = player.findItemInstance(ent2);

            // A missing breeder instance is reported as an incorrect object type.
            if (breeder == null || breeder.getObjectType() != EntityType.STRUCTURE)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            // verify that the breeder is of the correct type
            Structure sBreeder = (Structure)breeder;
            if (sBreeder.getEntityDatabaseID() != GameServerState.Instance.getStaticData().getPlayerStaticState().getBreedingGround().getDatabaseID())
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            if (sBreeder.craftingQueue == null)
            {
                // Strictly not valid
                GameServerState.debugPrintErrorCommand("Breeder has no crafting queue: {0}", player.getUserGameId());
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }
            else if (GameServerState.Instance.getStaticDataVersion() > 6193 &&
                sBreeder.craftingQueue.internalQueuedItems().Count >= sBreeder.craftingQueue.getSlotCount())
            {
                CraftingQueuedItem headItem = null;
                if (sBreeder.craftingQueue.internalQueuedItems().Count > 0)
                {
                    // Could throw exceptions if queue is empty
                    headItem = sBreeder.craftingQueue.peek();
                }
                GameServerState.debugPrintErrorCommand("Breeder is full ({0}/{1}) => {2}: {3}",
                    sBreeder.craftingQueue.internalQueuedItems().Count, sBreeder.craftingQueue.getSlotCount(), (headItem == null ? 0 : headItem.recipeId),
                    player.getUserGameId());
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }

            // Ensure the ents can breed and are valid monsters
            if (p1 == null || !(p1 is Monster) ||
                p1.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().minBreedLevel)
            {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }
            if (p2 == null || !(p2 is Monster) ||
                p2.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().minBreedLevel)
            {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }

            return ValidationCode.SUCCESS;
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("structure #{0} breeding:{1} and {2} at time: {3}", instanceId, ent1, ent2, when.getLong());

            // Saving time off first, just in case any clients have the wrong time. 
            ServerTime time = when;

            Structure breeder = (Structure)player.findItemInstance(instanceId);
            Monster parent1 = (Monster)player.findItemInstance(ent1);
            Monster parent2 = (Monster)player.findItemInstance(ent2);

            // First use the breed recipe to determine result type
            RecipeStatic recipeFertilize = GameServerState.Instance.findBreedRecipe(breeder, parent1, parent2);
            EntityStatic resultEntity = null;
            if (recipeFertilize != null)
            {
                // Only the first reward of the breed recipe is used. Its id is first looked up as
                // a loot table, then used as a direct entity.
                var rewards = recipeFertilize.getRewards();
                if (rewards.Count > 0 && rewards[0] != null)
                {
                    LootTableStatic loot = GameServerState.Instance.getStaticData().lootTable(rewards[0].getDatabaseID());
                    if (loot != null)
                    {
                        // Check for locked loot and create a temporary clone if we find any.
                        List<LootItemStatic> lockedLoot = new List<LootItemStatic>();
                        foreach (LootItemStatic loi in loot.getLootItems())
                        {
                            if (loi != null && loi.getEntity() != null && loi.getEntity().getIsLocked(offer))
                            {
                                lockedLoot.Add(loi);
                            }
                        }
                        if (lockedLoot.Count > 0)
                        {
                            // Replace the loot with a temporary copy
                            loot = LootTableStatic.Create(0, loot.toJson());
                            foreach (LootItemStatic li in lockedLoot)
                            {
                                if (li != null)
                                {
                                    loot.getLootItems().Remove(li);
                                }
                            }
                        }

                        // Get the result from the RNG
                        EntityStatic loot1 = loot.getResultForTable(breeder.craftingQueue.getRNG());
                        if (loot1 != null)
                        {
                            resultEntity = loot1;
                        }
                    }
                    else if (rewards[0].getStaticData() != null)
                    {
                        resultEntity = rewards[0].getStaticData();
                        if (resultEntity != null && resultEntity.getIsLocked(offer))
                        {
                            // Unsupported. Clear the reward.
                            resultEntity = null;
                        }
                    }
                }
            }

            if (resultEntity == null)
            {
                // Pick one of the parents based on the RNG
                if (breeder.craftingQueue.getRNG().randf() < 0.5f)
                {
                    resultEntity = parent1.getStaticData();
                }
                else
                {
                    resultEntity = parent2.getStaticData();
                }
            }

            // The parents' static ids are stored on the breeder queue before the recipe is queued.
            breeder.craftingQueue.internalSetSpecializedData(new int[] { parent1.getEntityDatabaseID(),
                parent2.getEntityDatabaseID() });

            // Now actually queue the conceiving recipe
            var recipeFertilize2 = GameServerState.Instance.findFertilizeRecipe(((StructureStatic)breeder.getStaticData()).getRecipeBook(), resultEntity.getDatabaseID());
            // If the breeder's recipe book has no fertilize recipe for the result, nothing is
            // queued, but the metrics below are still recorded.
            if (recipeFertilize2 != null)
            {
                breeder.internalQueueRecipe(recipeFertilize2, time, offer.getModTime());
            }

            additionalMetricsData.add("parent_1", parent1);
            additionalMetricsData.add("parent_2", parent2);
            additionalMetricsData.add(CHILD_COMMAND_KEY, resultEntity);
        }

        /// <summary>
        /// Reads from the active player, not from a passed-in player. The order is: the breeder's
        /// static id (0 if missing), then the breed recipe id, then every loot table entity id
        /// (locked ones included), or the direct reward id.
        /// </summary>
        public override List<int> getTargetEntityIDs()
        {
            List<int> rv = new List<int>();
            WorldEntity breeder = GameServerState.Instance.getActivePlayer().findItemInstance(instanceId);
            if (breeder != null)
                rv.Add(breeder.getEntityDatabaseID());
            else
                rv.Add(0);

            PlayerState player = GameServerState.Instance.getActivePlayer();
            Structure entityBreeder = (Structure)player.findItemInstance(instanceId);
            Monster monster1 = (Monster)player.findItemInstance(ent1);
            Monster monster2 = (Monster)player.findItemInstance(ent2);
            RecipeStatic recipeFertilize = GameServerState.Instance.findBreedRecipe(entityBreeder, monster1, monster2);
            if (recipeFertilize != null)
            {
                rv.Add(recipeFertilize.getDatabaseID());
                var rewards = recipeFertilize.getRewards();
                if (rewards.Count > 0 && rewards[0] != null)
                {
                    LootTableStatic loot = GameServerState.Instance.getStaticData().lootTable(rewards[0].getDatabaseID());
                    if (loot != null)
                    {
                        foreach (LootItemStatic li in loot.getLootItems())
                        {
                            if (li != null && li.getEntity() != null)
                            {
                                rv.Add(li.getEntity().getDatabaseID());
                            }
                        }
                    }
                    else if (rewards[0].getStaticData() != null && rewards[0] != null)
                    {
                        // No loot table? Just directly log the reward ID
                        rv.Add(rewards[0].getStaticData().getDatabaseID());
                    }
                }
            }
            return rv;
        }
    }
}
