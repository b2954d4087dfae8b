/*
 * Server response carrying a full player market. fromJson rebuilds the market from the DATA_KEY
 * object. Processing installs it as the player's own market only when its owner's user id equals
 * the player's id. On the front end it is also recorded as the last viewed market, whoever the
 * owner is.
 */
using UnityEngine;

namespace Game.Shared.Command {
    public class ResponseMarketView : ServerCommandResponse {
        public const int commandCode = 311;

        public ResponseMarketView() : base() { }

        public ResponseMarketView(Market.PlayerMarket market, ServerTime when) : base(when) {
            this.market = market;
        }

        #region Serializers

        public override int commandType() {
            return ResponseMarketView.commandCode;
        }

        public override string commandName() {
            return "market_view_response";
        }

        /// <summary>
        /// Set only by the constructor or fromJson; the default constructor leaves it null, and
        /// both buildJson and internalProcess dereference it.
        /// </summary>
        public Market.PlayerMarket market { get; private set; }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(DATA_KEY, this.market.toJson(true));
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.market = new Market.PlayerMarket(-1, json.getJsonObject(DATA_KEY), true);
        }

        #endregion

        #region Server Reward

        public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override System.Collections.Generic.List<InventoryEntity> cost(PlayerState player) {
            return null;
        }

        public override int diamondCost(PlayerState player) {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            GameServerState.debugPrintCommand("market view response for player:{0} at time:{1}",
                this.market.owner.user, this.when.getLong());

            // So viewing another player's market never replaces the player's own market.
            if(this.market.owner.user == player.getUserId()) {
                player.setMarket(this.market);
            }

            // Runs for every owner, including the player's own market.
            if (GameServerState.isForFrontEnd) {
                GameServerState.Instance.internalSetLastViewedMarket(this.market);
            }
        }

        #endregion
    }
}
