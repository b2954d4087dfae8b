/*
 * Requests the market newspaper. It sends nothing beyond the base fields and changes nothing
 * itself. Apart from the market level, its only gate is a cooldown on player.latestPaper, which
 * ResponseMarketPaper sets to its own time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared.Command {
    public class GameMarketPaper : UnauthenticatedServerCommand {
        public const int commandCode = 312;

        public GameMarketPaper(ServerTime when) : base(when) {
        }

        public GameMarketPaper() : base() {
        }

        #region Serializers

        public override int commandType() {
            return GameMarketPaper.commandCode;
        }

        public override string commandName() {
            return "market_paper_view";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
        }

        #endregion

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }
            // isValid is tested first so a player who has never received a paper is not blocked.
            // Otherwise, a request within paperValidityDuration seconds of the last paper returns
            // TIMER_DELAYED; for example, 100 s after it with a 300 s duration.
            if(player.latestPaper.isValid() && player.latestPaper.elapsedSeconds(this.when) < GameServerState.Instance.getStaticData().getPlayerStaticState().paperValidityDuration) {
                return ValidationCode.TIMER_DELAYED;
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

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
        }

        #endregion
    }
}
