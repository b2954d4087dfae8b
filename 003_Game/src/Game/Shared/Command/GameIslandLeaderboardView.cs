/*
 * Requests an island leaderboard, optionally for one island. An islandId of -1 means no island:
 * buildJson then omits the key and fromJson restores -1 when the key is absent. Validation always
 * succeeds and processing changes no state.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameIslandLeaderboardView : UnauthenticatedServerCommand
    {
        public const int commandCode = 1703;
        protected int islandId = -1;

		public GameIslandLeaderboardView(ServerTime when, int islandId) : base(when)
        {
            this.islandId = islandId;
        }

        public GameIslandLeaderboardView(ServerTime when) : base(when)
        {
            this.islandId = -1; // don't send the key
        }

        public GameIslandLeaderboardView()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "island_leaderboard_view";
        }

		public override javax.json.JsonObjectBuilder buildJson()
        {
			javax.json.JsonObjectBuilder builder = base.buildJson();
            // Any negative ID is left out, so after a round trip a value such as -3 comes back as
            // -1, while 5 is written and read back as 5.
            if (islandId >= 0)
            {
                builder.add(ISLAND_ID_KEY, islandId);
            }
            return builder;
        }

        public override void fromJson(javax.json.JsonObject json)
        {
            base.fromJson(json);
            // A missing key is read as -1 instead of calling getInt on an absent field.
            if (json.containsKey(ISLAND_ID_KEY)) 
            {
                islandId = json.getInt(ISLAND_ID_KEY);
            }
            else
            {
                islandId = -1;
            }
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            return ValidationCode.SUCCESS;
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
        }
    }
}
