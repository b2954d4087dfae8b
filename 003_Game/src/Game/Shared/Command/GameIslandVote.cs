/*
 * Casts a vote identified by a user ID and an island ID, both carried in the JSON. The player's
 * voter box decides through canVote whether the vote is allowed, answering LIMIT_EXCEEDED when it
 * is not, and internalProcess records the same pair with addVote. Nothing is charged or rewarded.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameIslandVote : UnauthenticatedServerCommand
    {
        public const int commandCode = 1702;
        protected string userId;
        protected int islandId;

        public GameIslandVote(ServerTime when, string userId, int islandId) : base(when)
        {
            this.userId = userId;
            this.islandId = islandId;
        }

        public GameIslandVote()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "island_vote";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(USER_KEY, userId);
            builder.add(ISLAND_ID_KEY, islandId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            userId = json.getString(USER_KEY);
            islandId = json.getInt(ISLAND_ID_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            // The user and island pair tested here is the same one addVote later records, so
            // canVote judges exactly the vote that would be added.
            if (!player.getVoterBox().canVote(this.userId, this.islandId))
            {
                return ValidationCode.LIMIT_EXCEEDED;
            }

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
            // No check is repeated here; the vote goes straight into the voter box.
            player.getVoterBox().addVote(this.userId, this.islandId);
        }
    }
}
