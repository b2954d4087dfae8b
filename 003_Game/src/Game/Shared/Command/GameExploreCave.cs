/*
 * Sends a monster into a cave structure, both named by instance IDs held in the
 * ServerEntityCommandPair base: instanceId for the cave, ent1 for the monster. checkValidity finds
 * the rarity recipe with findCaveRecipe and requires a free crafting slot, the recipe in the
 * cave's recipe book, enough player level and an unlocked recipe. internalProcess looks the recipe
 * up again, pairs it with a gene recipe chosen from the monster's first gene, stores both recipe
 * IDs and the monster instance ID as the queue's specialized data and queues the rarity recipe. No
 * items or diamonds change hands.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using javax.json;
using Object = System.Object;

namespace Game.Shared.Command
{
    public class GameExploreCave : ServerEntityCommandPair
    {
        public const int commandCode = 1308;

        /// <summary>
        /// p1 becomes the monster instance ID (ent1); the third base argument is passed as 0.
        /// </summary>
        public GameExploreCave(ServerTime when, int instanceId, int p1) : base(when, instanceId, p1, 0)
        {
        }

        public GameExploreCave()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "cave_explore";
        }


        protected override ValidationCode checkValidity(PlayerState player)
        {
            Entity ent = player.findItemInstance(instanceId);
            if (ent == null)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }


            // The entity counts as a cave only when its database ID equals the cave entry of the
            // player static data; any other structure is rejected as INCORRECT_OBJECT_TYPE.
            if (ent.getEntityDatabaseID() != GameServerState.Instance.getStaticData().getPlayerStaticState().getCave().getDatabaseID())
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            Structure cave = (Structure)ent;

            Entity monster1 = player.findItemInstance(ent1);
            if ((monster1 == null) || !(monster1 is Monster))
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            RecipeStatic recipe = GameServerState.Instance.findCaveRecipe(cave, monster1);
            
            
            CraftingQueue q = cave.craftingQueue;
            if (q == null)
            {
                return ValidationCode.NO_CRAFTING_QUEUE;
            }

            // A slot is free only while the queued count is below getSlotCount: with 2 slots and 2
            // items queued this returns INSUFFICIENT_CRAFTING_SLOTS.
            if (q.internalQueuedItems().Count >= q.getSlotCount())
            {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }

            // and do we have the recipe?
            if (!((StructureStatic)cave.getStaticData()).getRecipeBook().containsRecipe(recipe))
            {
                return ValidationCode.RECIPE_NOT_FOUND;
            }

            if (recipe.getLevel() > player.getLevel())
            {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }

            if (GameServerState.Instance.recipeLocked(recipe))
            {
                return ValidationCode.RECIPE_NOT_FOUND;
            }


            return ValidationCode.SUCCESS;
        }


        public override IList<InventoryEntity> reward(PlayerState player)
        {
            return (null);
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            return null;
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("structure #{0} exploring cave with: {1} at time: {2}", instanceId, ent1, when.getLong());
            ServerTime useTime = when;

            // get ahold of the structure
            Structure structure = (Structure)player.findItemInstance(instanceId);

            // get a handle on the monster found
            Entity monsterFound = player.findItemInstance(ent1);

            // find the rarity recipeOffer
            RecipeStatic recipeOffer = GameServerState.Instance.findCaveRecipe(structure, monsterFound);
            RecipeStatic geneRecipe = null;
            
            if (recipeOffer != null)
            {
                // find the gene recipe
                int geneID = (monsterFound.getStaticData() as MonsterStatic).getGenes()[0].getDatabaseID();
                // Scans the cave's whole recipe book for a recipe whose first requirement has the
                // gene's database ID; the loop does not stop at a match, so the last matching
                // recipe wins.
                foreach (RecipeStaticDbRef r in (structure.getStaticData() as StructureStatic).getRecipeBook().getRecipes())
                {
                    if (r.Object.getRequirements()[0].getDatabaseID() == geneID)
                    {
                        geneRecipe = r.Object;
                    }
                }


                // queue up the recipeOffer
                if (geneRecipe != null)
                {
                    // Specialized data is set before the recipe is queued, laid out as [rarity
                    // recipe ID, gene recipe ID, monster instance ID]; without a gene recipe
                    // nothing is queued.
                    structure.craftingQueue.internalSetSpecializedData(new int[] {recipeOffer.getDatabaseID(), geneRecipe.getDatabaseID(), monsterFound.getInstanceId()});
                    structure.internalQueueRecipe(recipeOffer, useTime, offer.getModTime());
                }

                // The quest event fires whenever a rarity recipe was found, even if no gene recipe
                // matched and nothing was queued.
                GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent(QuestEventName.MONSTER_ENTER_CAVE, monsterFound.getEntityDatabaseID()));
            }



            additionalMetricsData.add(MONSTER_ID_KEY, (Monster)monsterFound);
            additionalMetricsData.add("rarity_recipe", recipeOffer);
            additionalMetricsData.add("gene_recipe", geneRecipe);
        }

    }
}
