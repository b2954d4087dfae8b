/*
 * Admin form of GameEntityMove, code 3036. It reuses the base move fields (instance, island, grid,
 * x, y, flip) and adds a target player ID under USER_KEY. checkValidity looks the instance up in
 * the given player state and rejects missing items, island mismatches and some structures before
 * deferring to GameServerState.canMoveItem. internalProcess then moves the item in that state and
 * records it in the metrics. It derives from GameEntityMove rather than AdminCommand, so it has no
 * error field.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminGameEntityMove : GameEntityMove
    {
        public const int commandCode = 3036;

        protected string playerId;

        public AdminGameEntityMove(string playerId, ServerTime when, int instanceId, int islandId,
                              int gridId, int x, int y, bool flip)
          : base(when, instanceId, islandId, gridId, x, y, flip)
        {
            this.playerId = playerId;
        }

        public AdminGameEntityMove() : base()
        {
        }

        public override int commandType() { return commandCode; }

        public override string commandName() { return "admin_entity_move"; }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder commandData = base.buildJson();

            commandData.add(USER_KEY, playerId);

            return commandData;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            playerId = json.getString(USER_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            WorldEntity item = player.findItemInstance(instanceId);

            if (item == null)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            // The item's current island must equal islandId, so a move stays within one island.
            if (item.getIslandDatabaseID() != islandId)
            {
                return ValidationCode.INVALID_ISLAND;
            }

            // A structure that is hidden from the store is rejected unless its static data is the
            // breeding ground, the hatchery or the vault. Visible structures and all other types
            // go on to canMoveItem.
            if (item.getStaticData().getType() == EntityType.STRUCTURE &&
              item.getStaticData().getStoreVisible() == false &&
              item.getStaticData() != GameServerState.Instance.getStaticData().getPlayerStaticState().getBreedingGround() &&
              item.getStaticData() != GameServerState.Instance.getStaticData().getPlayerStaticState().getHatchery() &&
              item.getStaticData() != GameServerState.Instance.getStaticData().getPlayerStaticState().getVault())
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            return GameServerState.Instance.canMoveItem(item, islandId, gridId, x, y, flip);
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} moving to: {1} grid: {2} @{3},{4} at time:{5}",
              this.instanceId, this.islandId, this.gridId, this.x, this.y, this.when.getLong());

            // This is the same lookup checkValidity uses, and there a missing instance yields
            // INCORRECT_OBJECT_TYPE.
            WorldEntity entity = player.findItemInstance(instanceId);

            /* Move our item locally first */
            player.moveItem(entity, islandId, gridId, x, y, flip);
            additionalMetricsData.add(INSTANCE_ID_KEY, entity);
        }
    }
}
