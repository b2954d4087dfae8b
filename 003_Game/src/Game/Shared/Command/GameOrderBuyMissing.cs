/*
 * Sells the goods still missing from an order for diamonds, so that a later order completion can
 * pass its inventory check. Validation finds the order through GameOrderComplete.getQuest,
 * requires its timer to be active at the command time, and requires the player to hold the diamond
 * price. Processing then swaps that price for exactly the current shortfall. The price, the
 * shortfall and the order lookup all come from GameOrderComplete's static helpers, so the charge
 * and the goods follow the same goal list.
 */
namespace Game.Shared.Command
{
    using Game.Shared;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Obsolete("User GameDiamondsBuyMissing instead.")]
    public class GameOrderBuyMissing : ServerEntityCommand
    {
        public const int commandCode = 0x57b;

        public GameOrderBuyMissing(ServerTime when, int instanceId) : base(when, instanceId)
        {
        }

        public GameOrderBuyMissing()
        {
        }

        public override int commandType() => 
            0x57b;

        public override string commandName() => 
            "order_buy_missing";

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} requirements being bought at time: {1}", new object[] { this.instanceId, this.when.getLong() });
            Quest quest = GameOrderComplete.getQuest(this, player);
            // The price and the shortfall list are both computed before any inventory change.
            // Adding the items first would shrink the shortfall to nothing, and the price with it.
            int diamonds = GameOrderComplete.offerDiamondCost(player, quest, this.offer);
            InventoryEntity item = new InventoryEntity(GameServerState.DiamondsID(), (long) diamonds);
            List<InventoryEntity> items = GameOrderComplete.missingOrderItems(player, quest);
            player.removeItem(PlayerState.InventoryType.Default, item);
            player.addItems(PlayerState.InventoryType.Default, items);
            // The diamond charge and the granted items are logged separately, next to the order
            // itself.
            additionalMetricsData.add(COST_KEY, item);
            additionalMetricsData.addItemList("items", items);
            additionalMetricsData.add("order", quest);
        }

        protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            Quest quest = GameOrderComplete.getQuest(this, player);
            if (quest == null)
            {
                return ServerCommand.ValidationCode.QUEST_INVALID;
            }
            if (!quest.timer.isActiveAt(this.when))
            {
                return ServerCommand.ValidationCode.QUEST_INACTIVE;
            }
            // This is the same price that processing later removes, including any offer reduction
            // applied through applyModDiamondDown.
            int diamonds = GameOrderComplete.offerDiamondCost(player, quest, this.offer);
            long owned = player.getInventory().count(GameServerState.DiamondsID());
            if (owned < diamonds)
            {
                return ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY;
            }
            return ServerCommand.ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            Quest quest = GameOrderComplete.getQuest(this, player);
            // The reward mirrors what processing grants: the shortfall at the time of the call,
            // passed through CloneInventoryList.
            return GameServerState.CloneInventoryList(GameOrderComplete.missingOrderItems(player, quest));
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            Quest quest = GameOrderComplete.getQuest(this, player);
            int count = GameOrderComplete.offerDiamondCost(player, quest, this.offer);
            // A zero price, for example when nothing is missing, yields null rather than an empty
            // list.
            if (count > 0)
            {
                List<InventoryEntity> list = new List<InventoryEntity>();
                InventoryEntity item = new InventoryEntity(GameServerState.DiamondsID(), (long) count);
                list.Add(item);
                return list;
            }
            return null;
        }

        /// <summary>
        /// Diamonds are charged as an inventory item through cost(), so no separate diamond cost is
        /// reported here.
        /// </summary>
        public override int diamondCost(PlayerState player) => 
            0;
    }
}
