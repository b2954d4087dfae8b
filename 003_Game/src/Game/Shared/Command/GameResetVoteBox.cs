/*
 * Resets the player's island votes at the command's time. The voter box's checkCanReset decides
 * from that time whether a reset is allowed, giving LIMIT_EXCEEDED otherwise, and internalProcess
 * passes the same time to reset.
 */
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameResetVoteBox : UnauthenticatedServerCommand
    {
        public const int commandCode = 1704;

        public GameResetVoteBox(ServerTime when) : base(when)
        {
        }

        public GameResetVoteBox()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "reset_votes";
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            if (!player.getVoterBox().checkCanReset(this.when))
            {
                return ValidationCode.LIMIT_EXCEEDED;
            }

            return ValidationCode.SUCCESS;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            // Uses this.when, the same time that checkCanReset judged.
            player.getVoterBox().reset(this.when);
        }
    }
}
