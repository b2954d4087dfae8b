/*
 * Cancels the active order attached to a monster or a boat and replaces it. Validation needs the
 * entity, an order for it, and an order timer that is active at the command time; processing then
 * branches on the entity kind. A monster gets a newly generated order whose start is pushed back
 * by the monster order timer. A boat drops its order and re-enters the docking crafting recipe,
 * the same reset that GameOrderComplete.processRewards performs after a delivery.
 */
namespace Game.Shared.Command
{
    using Game.Shared;
    using System.Collections.Generic;
    using UnityEngine;

    public class GameOrderCancel : ServerEntityCommand
    {
        public const int commandCode = 0x57a;

        public GameOrderCancel(ServerTime when, int instanceId) : base(when, instanceId)
        {
        }

        public GameOrderCancel()
        {
        }

        public override int commandType() => 
            0x57a;

        public override string commandName() => 
            "order_cancel";

        protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            Entity itemInstance = player.findItemInstance(this.instanceId);
            if (itemInstance == null)
            {
                // An unknown instance id is reported as a wrong object type, not as a missing
                // order.
                return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
            }
            Quest order = GameServerState.Instance.getOrder(itemInstance);
            if (order != null)
            {
                if (!order.timer.isActiveAt(this.when))
                {
                    return ServerCommand.ValidationCode.QUEST_INACTIVE;
                }
                return ServerCommand.ValidationCode.SUCCESS;
            }
            return ServerCommand.ValidationCode.QUEST_INVALID;
        }

        public override int diamondCost(PlayerState player) => 
            0;

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} order canceling at time: {1}", new object[] { this.instanceId, this.when.getLong() });
            ServerTime when = this.when;
            Entity itemInstance = player.findItemInstance(this.instanceId);
            Quest order = GameServerState.Instance.getOrder(itemInstance);
            if (order != null)
            {
                if (itemInstance.getStaticData().getType() == EntityType.MONSTER)
                {
                    Monster monster = itemInstance as Monster;
                    GameServerState.Instance.getQuestManager().removeOrder(player, monster);
                    // The old order is removed before the replacement is created and registered,
                    // so the new one does not sit beside it.
                    SortedDictionary<int, Quest> dict = GameServerState.Instance.getQuestManager().createQuestOrder(player, monster, monster.getIslandDatabaseID());
                    GameServerState.Instance.registerDynamicQuests(player, dict);
                    // Example: with a monster order timer of 3600 and a cancel at time T, the new
                    // order's timer starts at T plus 3600 seconds.
                    ServerTime time = new ServerTime(when);
                    time.addSeconds(GameServerState.Instance.getStaticData().getPlayerStaticState().monsterOrderTimer);
                    // The order is fetched again through the monster because the one held in the
                    // local variable is the removed one.
                    GameServerState.Instance.getOrder(monster).timer.internalSetStartTime(time);
                    additionalMetricsData.add("type", MONSTER_ID_KEY);
                }
                else if (GameServerState.isBoat(itemInstance))
                {
                    Structure structure = itemInstance as Structure;
                    GameServerState.Instance.getQuestManager().removeBoatOrder(player, structure);
                    // The queue is cleared and then given the docking recipe, with the boat order
                    // timer starting at the command time. This puts the boat back into its docking
                    // wait.
                    structure.craftingQueue.internalClearQueue();
                    structure.craftingQueue.internalSetSpecializedData(new[] { 1 });
                    structure.craftingQueue.internalAddCustom(GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking(), GameServerState.Instance.getStaticData().getPlayerStaticState().boatOrderTimer, this.when, 1.0);
                    additionalMetricsData.add("type", "boat");
                }
                // The order is logged for every entity kind that has one, including kinds that
                // neither branch handles and that therefore keep their order unchanged.
                additionalMetricsData.add("order", order);
            }
        }
    }
}
