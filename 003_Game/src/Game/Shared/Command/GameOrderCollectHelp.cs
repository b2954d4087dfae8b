/*
 * Collects an order that another player has helped with. Once the market marks the id as assisted,
 * the order's goals are settled without taking goods from this player, and the order's rewards are
 * applied to the requesting entity. It reuses GameOrderComplete.completeQuest with payCosts set to
 * false, together with GameOrderComplete.processRewards.
 */
namespace Game.Shared.Command
{
    using Game.Shared;
    using System.Collections.Generic;
    using UnityEngine;

    public class GameOrderCollectHelp : ServerEntityCommand
    {
        public const int commandCode = 0x57d;

        public GameOrderCollectHelp(ServerTime when, int instanceId) : base(when, instanceId)
        {
        }

        public GameOrderCollectHelp()
        {
        }

        public override int commandType() => 
            0x57d;

        public override string commandName() => 
            "order_collect_help";

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("collecting help from order #{0} at time: {1}", new object[] { this.instanceId, this.when.getLong() });
            Entity requester = null;
            Quest order = GameServerState.Instance.getOrder(this.instanceId);
            // A non-negative id names an entity, so the order is looked up again through that
            // entity. A negative id keeps the order found by the id and leaves the requester null.
            if (this.instanceId >= 0)
            {
                requester = player.findItemInstance(this.instanceId);
                order = GameServerState.Instance.getOrder(requester);
            }
            // With payCosts false, no piggybank credit is made and the returned goal items are not
            // removed here; they are only logged as the cost.
            List<InventoryEntity> items = GameOrderComplete.completeQuest(player, order, requester, false, this.when);
            List<InventoryEntity> rewards = order.getStaticQuest().rewards;
            // The reward items are not added to the inventory here; they only drive the
            // requester's side effects, such as monster XP or a structure level.
            GameOrderComplete.processRewards(player, rewards, requester, this.when);
            additionalMetricsData.add("order", order);
            additionalMetricsData.addItemList("rewards", rewards);
            additionalMetricsData.add("requester", requester);
            additionalMetricsData.addItemList(COST_KEY, items);
        }

        protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            if (!player.getMarket().isAssisted(this.instanceId))
            {
                return ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET;
            }
            Quest order = GameServerState.Instance.getOrder(this.instanceId);
            if (order == null)
            {
                return ServerCommand.ValidationCode.QUEST_INVALID;
            }
            // An order that is already done is refused, so the same help cannot be collected
            // twice.
            if (order.IsDone)
            {
                return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
            }
            return ServerCommand.ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player) => 
            null;

        public override List<InventoryEntity> cost(PlayerState player) => 
            null;

        public override int diamondCost(PlayerState player) => 
            0;
    }
}
