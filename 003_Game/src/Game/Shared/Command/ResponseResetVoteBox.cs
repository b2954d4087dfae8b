/*
 * Carries a ServerTime under the "nextReset" key and, when processed, passes it to the player's
 * voter box with setNextReset. Nothing is charged or rewarded.
 */
using System;
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class ResponseResetVoteBox : ServerCommandResponse
    {
        public const int commandCode = 1730;
        protected const System.String NEXTRESET_KEY = "nextReset";

        public ServerTime day;

        public ResponseResetVoteBox()
        {
        }

        /// <summary>
        /// The next reset time starts equal to the response's own time.
        /// </summary>
        public ResponseResetVoteBox(ServerTime when) : base(when)
        {
            day = when;
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "response_reset_votes";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            // Writes the command type under COMMAND_KEY on top of whatever the base builder adds.
            builder.add(COMMAND_KEY, commandType());
            day.SaveToJson(NEXTRESET_KEY, builder);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            // A message without nextReset falls back to the time read by base.fromJson, which is
            // why base.fromJson runs first.
            if (json.containsKey(NEXTRESET_KEY))
            {
                day = new ServerTime(NEXTRESET_KEY, json);
            }
            else
            {
                day = when;
            }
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
            player.getVoterBox().setNextReset(this.day);
        }
    }
}
