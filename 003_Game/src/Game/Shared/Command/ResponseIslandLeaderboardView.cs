/*
 * Carries one island leaderboard as a nested JSON object under the "board" key. It charges and
 * rewards nothing, and internalProcess does nothing, so the data is only held in the public
 * leaderboard field.
 */
using System;
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class ResponseIslandLeaderboardView : ServerCommandResponse
    {
        public const int commandCode = 1712;
        protected const System.String LEADERBOARD_KEY = "board";
        public LeaderboardData leaderboard;

        public ResponseIslandLeaderboardView()
        {
            // Starts with an empty leaderboard so the field is not null before fromJson replaces
            // it.
            leaderboard = new LeaderboardData(string.Empty, 0);
        }

        public ResponseIslandLeaderboardView(ServerTime when, LeaderboardData leaderboard) :
            base(when)
        {
            this.leaderboard = leaderboard;
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "response_island_leaderboard_view";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(LEADERBOARD_KEY, leaderboard.toJson());
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            // The leaderboard is built with 0 as its first argument instead of a DATA_FORMAT_KEY
            // value read from the message, unlike the global leaderboard responses.
            leaderboard = new LeaderboardData(0, json.getJsonObject(LEADERBOARD_KEY));
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            return (null);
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
