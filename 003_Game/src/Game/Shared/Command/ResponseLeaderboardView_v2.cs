/*
 * Carries the same four leaderboards as ResponseLeaderboardView, under the same JSON keys, but as
 * LeaderboardData objects. Unlike that class, internalProcess acts on arrival: it hands all four
 * boards to GameServerState as the last viewed leaderboards and records the command's time as the
 * last leaderboard refresh. Nothing is charged or rewarded.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class ResponseLeaderboardView_v2 : ServerCommandResponse
    {
        public const int commandCode = 1713;

        public LeaderboardData shippingLeaderboard;
        public LeaderboardData monthlyShippingLeaderboard;
        
        public LeaderboardData assistLeaderboard;
        public LeaderboardData monthlyAssistLeaderboard;

        /// <summary>
        /// Each board starts as an empty LeaderboardData so none is null before fromJson replaces
        /// it.
        /// </summary>
        public ResponseLeaderboardView_v2()
        {
            shippingLeaderboard = new LeaderboardData(string.Empty, 0);
            monthlyShippingLeaderboard = new LeaderboardData(string.Empty, 0);
            assistLeaderboard = new LeaderboardData(string.Empty, 0);
            monthlyAssistLeaderboard = new LeaderboardData(string.Empty, 0);
        }

        /// <summary>
        /// Parameter order is shipping, assist, monthly shipping, monthly assist; internalProcess
        /// passes the boards to GameServerState in this same order.
        /// </summary>
        public ResponseLeaderboardView_v2(LeaderboardData shipping, LeaderboardData assist, 
            LeaderboardData monthlyShipping, LeaderboardData monthlyAssist, 
            ServerTime when) : base(when)
        {
            this.shippingLeaderboard = shipping;
            this.monthlyShippingLeaderboard = monthlyShipping;
            this.assistLeaderboard = assist;
            this.monthlyAssistLeaderboard = monthlyAssist;
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            // The name matches ResponseLeaderboardView; only commandCode 1713 against its 1711 and
            // the board type tell them apart here.
            return "leaderboard_view_response";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(SHIPPING_LEADERBOARD_KEY, shippingLeaderboard.toJson());
            builder.add(SHIPPING_MONTHLY_LEADERBOARD_KEY, monthlyShippingLeaderboard.toJson());
            builder.add(ASSIST_LEADERBOARD_KEY, assistLeaderboard.toJson());
            builder.add(ASSIST_MONTHLY_LEADERBOARD_KEY, monthlyAssistLeaderboard.toJson());
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            // Each board gets the message's DATA_FORMAT_KEY value plus its own sub-object, so all
            // four share one format.
            shippingLeaderboard = new LeaderboardData(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(SHIPPING_LEADERBOARD_KEY));
            monthlyShippingLeaderboard = new LeaderboardData(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(SHIPPING_MONTHLY_LEADERBOARD_KEY));
            assistLeaderboard = new LeaderboardData(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(ASSIST_LEADERBOARD_KEY));
            monthlyAssistLeaderboard = new LeaderboardData(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(ASSIST_MONTHLY_LEADERBOARD_KEY));
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            return null;
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("leaderboard view response at time:{0}", this.when.getLong());
            // Boards are stored before the refresh time, which comes from this response's when
            // rather than from the current clock.
            GameServerState.Instance.internalSetLastViewedLeaderboards(this.shippingLeaderboard, this.assistLeaderboard,
                this.monthlyShippingLeaderboard, this.monthlyAssistLeaderboard);
            GameServerState.Instance.internalSetLastLeaderboardRefresh(this.when);
        }
    }
}
