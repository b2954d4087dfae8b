/*
 * Requests orders for a boat. Validation accepts only an existing entity that
 * GameServerState.isBoat recognises and reports INCORRECT_OBJECT_TYPE for anything else, including
 * an unknown id. Processing only writes a debug line and changes no player state, and the command
 * carries no diamond cost.
 */
namespace Game.Shared.Command
{
    using Game.Shared;

    public class GameOrderRequestOrder : ServerEntityCommand
    {
        public const int commandCode = 0x582;

        public GameOrderRequestOrder(ServerTime when, int instanceId) : base(when, instanceId)
        {
        }

        public GameOrderRequestOrder()
        {
        }

        public override int commandType() => 
            0x582;

        public override string commandName() => 
            "order_request_orders";

        protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            Entity itemInstance = player.findItemInstance(this.instanceId);
            if (itemInstance == null)
            {
                return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
            }
            if (GameServerState.isBoat(itemInstance))
            {
                return ServerCommand.ValidationCode.SUCCESS;
            }
            return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
        }

        public override int diamondCost(PlayerState player) => 
            0;

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} request order at time: {1}", new object[] { this.instanceId, this.when.getLong() });
        }
    }
}
