/*
 * Spends ad tokens, not diamonds, to shorten the current wait on a structure's crafting queue or a
 * monster's order. The token id and count arrive with the command. They must be recognized as an
 * ad coin, the count must be at least one, and the inventory must cover it. For structures, the
 * speedup is a fixed per-token time adjusted by the offer and clamped to what remains on the next
 * item. For monsters, the order timer is restarted at the command time. The metrics record the
 * entity and the single spent stack.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class GameStructureSpeedupAd : ServerEntityCommand
    {
        public const int commandCode = 1109;

        protected int dCost;
        /// <summary>
        /// Serialized under STATIC_ID_KEY.
        /// </summary>
        protected int tokenId;

        public GameStructureSpeedupAd(ServerTime when, int instanceId, int tokenId, int cost)
            : base(when, instanceId)
        {
            this.dCost = cost;
            this.tokenId = tokenId;
        }

        public GameStructureSpeedupAd()
            : base()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "structure_speedup_ad";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(COST_KEY, dCost);
            builder.add(STATIC_ID_KEY, tokenId);
            return builder;

        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            dCost = json.getInt(COST_KEY);
            tokenId = json.getInt(STATIC_ID_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            WorldEntity targetEnt = player.findItemInstance(instanceId);

            if (targetEnt == null)
                return ValidationCode.INCORRECT_OBJECT_TYPE;

            // The token and count pair must be recognized as an ad coin before the count is
            // checked.
            if (!GameServerStateBase.isAdCoin(new InventoryEntity(tokenId, dCost)))
                return ValidationCode.INCORRECT_OBJECT_TYPE;

            if (dCost < 1)
                return ValidationCode.INCORRECT_OBJECT_TYPE;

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

            // The check is against the token's own count, so the player needs dCost of tokenId,
            // not diamonds.
            if (player.getInventory().count(tokenId) < dCost)
                return ValidationCode.INSUFFICIENT_CURRENCY;

            return ValidationCode.SUCCESS;
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            // Always returns a single-entry list, which internalProcess relies on when it logs
            // valuables[0].
            return new List<InventoryEntity>() {new InventoryEntity(tokenId, dCost)};
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        /// <summary>
        /// Multiplies the offer-adjusted 1000 by adCoinTimer; if the offer leaves 1000 unchanged
        /// and adCoinTimer is 60, the result is 60000. The result does not depend on dCost.
        /// </summary>
        public long speedupTime()
        {
            long ts = (long)this.offer.applyModTimeUp(1000)*GameServerState.Instance.getStaticData().getPlayerStaticState().adCoinTimer;

            return ts;
        }

        /// <summary>
        /// Looks up the target through the global state instead of a player, and returns 0 for
        /// anything that is not a structure.
        /// </summary>
        public long speedupTimeClamped()
        {
            WorldEntity targetEnt = GameServerState.Instance.findItemInstance(this.instanceId);
            if (targetEnt is Structure)
            {
                Structure crafter = (Structure)targetEnt;
                return speedupTimeClamped(crafter);
            }
            return 0L;
        }

        long speedupTimeClamped(Structure crafter)
        {
            long remaining = crafter.craftingQueue.remainingTimeForNextItem(crafter.craftingQueue.getStartTime().elapsedTime(this.when));
            long value = this.speedupTime();

            // With 60000 available and 20000 left on the next item, only 20000 is applied.
            if (value > remaining)
            {
                value = remaining;
            }
            return value;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} adSpeed up for: {1} of {2} at time: {3}", this.instanceId, this.dCost, this.tokenId, this.when.getLong());
            ServerTime when = this.when;

            WorldEntity structure = player.findItemInstance(this.instanceId);
            List<InventoryEntity> valuables = cost(player);
            player.removeItems(PlayerStateBase.InventoryType.Default,valuables);
            // The piggy bank is credited with a flat 1, whatever number of tokens was spent.
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ENTITY_SPEEDUP_AD, 1);
            if (structure is Structure)
            {
                Structure crafter = (Structure)structure;
                // Notifications are cancelled before the queue is advanced, as in the diamond
                // speedup.
                crafter.craftingQueue.CancelNotifications(crafter);
                long value = speedupTimeClamped( crafter);
                crafter.craftingQueue.internalSpeedup(value );

                additionalMetricsData.add(RECIPE_ID_KEY, GameServerState.Instance.getStaticData().recipe(crafter.craftingQueue.peek().recipeId));
            }
            else if (structure is Monster)
            {
                Quest order = GameServerState.Instance.getOrder(structure); 
                order.timer.internalSetStartTime(this.when);
            }

            additionalMetricsData.add("ad_spedup_entity", structure);
            additionalMetricsData.add(COST_KEY, valuables[0]);
            additionalMetricsData.add(STATIC_ID_KEY, structure);
        }
    }
}
