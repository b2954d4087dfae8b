/*
 * Carries four leaderboards: all-time and monthly shipping, and all-time and monthly assist, each
 * a LeaderboardInstance nested under its own key. buildJson writes each board's toJson; fromJson
 * rebuilds each one from the message's DATA_FORMAT_KEY value and its own sub-object. Nothing is
 * charged or rewarded and internalProcess does nothing.
 */
using javax.json;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared.Command
{
    public class ResponseLeaderboardView : ServerCommandResponse
    {
        public const int commandCode = 1711;

        public LeaderboardInstance shippingLeaderboard;
        public LeaderboardInstance monthlyShippingLeaderboard;
        
        public LeaderboardInstance assistLeaderboard;
        public LeaderboardInstance monthlyAssistLeaderboard;

        /// <summary>
        /// All four boards are created empty so none is null before fromJson runs.
        /// </summary>
        public ResponseLeaderboardView()
        {
            shippingLeaderboard = new LeaderboardInstance();
            monthlyShippingLeaderboard = new LeaderboardInstance();
            assistLeaderboard = new LeaderboardInstance();
            monthlyAssistLeaderboard = new LeaderboardInstance();
        }

        /// <summary>
        /// The parameters come in the order shipping, assist, monthly shipping, monthly assist,
        /// which differs from the field order; callers pass them in parameter order.
        /// </summary>
        public ResponseLeaderboardView(LeaderboardInstance shipping, LeaderboardInstance assist, 
            LeaderboardInstance monthlyShipping, LeaderboardInstance monthlyAssist, 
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
            // The name string is shared with ResponseLeaderboardView_v2; commandCode 1711 versus
            // 1713 and the board type differ.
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

            // DATA_FORMAT_KEY is read once per board, so all four boards are built with the one
            // format value the message carries.
            shippingLeaderboard = new LeaderboardInstance(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(SHIPPING_LEADERBOARD_KEY));
            monthlyShippingLeaderboard = new LeaderboardInstance(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(SHIPPING_MONTHLY_LEADERBOARD_KEY));
            assistLeaderboard = new LeaderboardInstance(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(ASSIST_LEADERBOARD_KEY));
            monthlyAssistLeaderboard = new LeaderboardInstance(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(ASSIST_MONTHLY_LEADERBOARD_KEY));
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
            // EMPTY
        }
    }
}
