/*
 * Asks for another player's market, identified by the user string sent under USER_KEY. The only
 * rule is the market level requirement. The command has no reward, cost or state change of its
 * own.
 */
using System.Collections.Generic;

namespace Game.Shared.Command {
    /**
     * Purpose: Requests another player's market.
     * */
    public class GameMarketView : UnauthenticatedServerCommand {
        public const int commandCode = 310;

        /// <summary>
        /// Target user id exactly as the caller gives it; validation does not look at it, and
        /// fromJson reads it with getString.
        /// </summary>
        protected string user;

        public GameMarketView(ServerTime when, string user) : base(when) {
            this.user = user;
        }

        public GameMarketView() : base() { }

        #region Serializers

        public override int commandType() {
            return GameMarketView.commandCode;
        }

        public override string commandName() {
            return "market_view";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(USER_KEY, this.user);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.user = json.getString(USER_KEY);
        }

        #endregion

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }
            return ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player) {
            return null;
        }

        public override int diamondCost(PlayerState player) {
            return 0;
        }

        /// <summary>
        /// Empty, so the player state is left as it is.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            
        }

        #endregion
    }
}
