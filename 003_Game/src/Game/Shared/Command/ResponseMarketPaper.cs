/*
 * Server response carrying a market newspaper. The paper is serialized for the active player's
 * client version and rebuilt from JSON on receipt. Processing may store it as the last viewed
 * paper on the front end, and it unconditionally stamps player.latestPaper with this response's
 * time, the mark that GameMarketPaper's cooldown measures from.
 */
using UnityEngine;

namespace Game.Shared.Command {
    public class ResponseMarketPaper : ServerCommandResponse {
        public const int commandCode = 313;

        public ResponseMarketPaper() : base() {
        }

        public ResponseMarketPaper(Market.NewsPaper paper, ServerTime when) : base(when) {
            this.paper = paper;
        }

        #region Serializers

        public override int commandType() {
            return ResponseMarketPaper.commandCode;
        }

        public override string commandName() {
            return "market_paper_view_response";
        }

        public Market.NewsPaper paper { get; private set; }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            // Reads the client version through GameServerState's active player, so buildJson
            // depends on an active player being available.
            json.add(DATA_KEY, paper.toJson(GameServerState.Instance.getActivePlayer().getInfo().getClientVersion(), true));
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.paper = new Market.NewsPaper(-1, json.getJsonObject(DATA_KEY), true);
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
            GameServerState.debugPrintCommand("newspaper view response: itemCount={0} at time: {1}", this.paper.ads.Count, this.when.getLong());
            // An empty paper is stored only when none is stored yet, so a paper with ads is not
            // overwritten by a later empty one.
            if (this.paper.ads.Count > 0 || GameServerState.Instance.getLastViewedPaper() == null) {
                if (GameServerState.isForFrontEnd) {
                    GameServerState.Instance.internalSetLastViewedPaper(this.paper);
                }
            }
            // Set even when the paper is empty or was not stored.
            player.latestPaper = this.when;
        }

        #endregion
    }
}
