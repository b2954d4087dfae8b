/*
 * Spends diamonds to finish the current wait on either a structure's crafting queue or a monster's
 * order. The price comes from offerDiamondCost, which applies the command's offer to
 * dumbDiamondCost. checkValidity, cost and internalProcess each call it again, so all three see
 * the same price only while the entity's timing state and the command time are unchanged.
 * Processing removes the diamonds and feeds the piggy bank. It then either advances the crafting
 * queue by its remaining time or restarts the order timer at the command time.
 */
using javax.json;
using UnityEngine;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class GameStructureSpeedup : ServerEntityCommand
    {
        public const int commandCode = 1104;

        /// <summary>
        /// This value is written to JSON and logged, but the amount actually charged is recomputed
        /// from offerDiamondCost.
        /// </summary>
        protected int dCost;

        public GameStructureSpeedup(ServerTime when, int instanceId, int offerId, int cost)
            : base(when, instanceId)
        {
            this.dCost = cost;
        }

        public GameStructureSpeedup()
            : base()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "structure_speedup";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(COST_KEY, dCost);
            return builder;

        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            dCost = json.getInt(COST_KEY);
        }

        /// <summary>
        /// The method is static and takes the command as a parameter, so any ServerEntityCommand
        /// can be priced with its own offer, instance and time.
        /// </summary>
        public static int offerDiamondCost(PlayerState player, ServerEntityCommand this2)
        {
            return this2.offer.applyModDiamondDown(dumbDiamondCost( player, this2));
        }

        /// <summary>
        /// Returns one plus one for each full 900000 units of time. A structure with 2000000
        /// remaining costs 1 + 2 = 3, and one with 1 remaining costs 1. An entity of any other
        /// type, or a time that is not positive, costs 0.
        /// </summary>
        protected static int dumbDiamondCost(PlayerState player, ServerEntityCommand this2)
        {
            WorldEntity structure = player.findItemInstance(this2.instanceId);
            if (structure is Structure)
            {
                Structure crafter = (Structure)structure;
                long elapsed = crafter.craftingQueue.getStartTime().elapsedTime(this2.When);
                long remaining = crafter.craftingQueue.remainingTimeForNextItem(elapsed);

                long cpd = 900000L;
                if (remaining > 0)
                {
                    return 1 + (int)(remaining/cpd);
                }
            }
            else if (structure is Monster)
            {
                Quest order = GameServerState.Instance.getOrder(structure);
                // For monsters the price grows with the elapsedTime value between the command time
                // and the order timer's start, not with a remaining time.
                long elapsed = this2.When.elapsedTime(order.timer.startTime());

                long cpd = 900000L;
                if (elapsed > 0)
                {
                    return 1 + (int)(elapsed / cpd);
                }
            }

            return 0;
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            WorldEntity targetEnt = player.findItemInstance(instanceId);

            if (targetEnt == null)
                return ValidationCode.INCORRECT_OBJECT_TYPE;

            // Only structures with a queued item and monsters with an active order can be sped up;
            // every other type is rejected before any price is computed.
            if (targetEnt.getStaticData().getType() == EntityType.STRUCTURE)
            {
                Structure crafter = targetEnt as Structure;
                if (crafter.craftingQueue == null || crafter.craftingQueue.peek() == null)
                    return ValidationCode.NO_ITEMS_FOUND;
            }
            else if (targetEnt.getStaticData().getType() == EntityType.MONSTER)
            {
                if (GameServerState.Instance.getOrder(targetEnt) == null)
                {
                    return ValidationCode.NO_ITEMS_FOUND;
                }
            }
            else
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            if (player.getInventory().count(GameServerStateBase.DiamondsID()) < offerDiamondCost( player, this))
                return ValidationCode.INSUFFICIENT_CURRENCY;

            return ValidationCode.SUCCESS;
        }

        /// <summary>
        /// Returns null rather than an empty list when the price is zero, so callers must handle
        /// null.
        /// </summary>
        public override List<InventoryEntity> cost(PlayerState player)
        {
            int cost = offerDiamondCost(player, this);
            if (cost > 0)
            {
                return new List<InventoryEntity>() { new InventoryEntity(GameServerStateBase.DiamondsID(), cost) };
            }
            else
            {
                return null;
            }
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} speeding up for: {1} at time: {2}", this.instanceId, this.dCost, this.when.getLong());
            ServerTime when = this.when;

            WorldEntity structure = player.findItemInstance(this.instanceId);
            // The price is taken from the live state at processing time, and that same count is
            // removed and credited to the piggy bank.
            InventoryEntity coins = new InventoryEntity(GameServerStateBase.DiamondsID(), offerDiamondCost(player, this));
            player.removeItem(PlayerStateBase.InventoryType.Default, coins);
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ENTITY_SPEEDUP, coins.getCount());
            if (structure is Structure)
            {
                Structure crafter = (Structure)structure;
                // Notifications for the current item are cancelled before the queue is advanced by
                // exactly its remaining time.
                crafter.craftingQueue.CancelNotifications(crafter);
                crafter.craftingQueue.internalSpeedup(crafter.craftingQueue.remainingTimeForNextItem(crafter.craftingQueue.getStartTime().elapsedTime(when)));
                if (GameServerStateBase.isBoat(crafter))
                {
                }
                else
                {
                    // Boats skip the recipe metric; other structures log the recipe of the item
                    // now at the head of the queue.
                    additionalMetricsData.add(RECIPE_ID_KEY, GameServerState.Instance.getStaticData().recipe(crafter.craftingQueue.peek().recipeId));
                }
            }
            else if (structure is Monster)
            {
                Quest order = GameServerState.Instance.getOrder(structure); 
                // Monsters are handled by restarting their order timer at the command time.
                order.timer.internalSetStartTime(this.when);
            }

            additionalMetricsData.add("spedup_entity", structure);
            additionalMetricsData.add(COST_KEY, coins);
            additionalMetricsData.add(STATIC_ID_KEY, structure);
        }
    }
}
