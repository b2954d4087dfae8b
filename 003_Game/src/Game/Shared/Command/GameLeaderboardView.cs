/*
 * Requests the global leaderboards; it carries no payload beyond the base fields, and processing
 * changes no player state. It is allowed only once the player's level reaches the level of the
 * boat entry in the player static data.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameLeaderboardView : UnauthenticatedServerCommand
    {
        public const int commandCode = 1701;

        public GameLeaderboardView(ServerTime when) : base(when)
        {
        }

        public GameLeaderboardView()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "leaderboard_view";
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            // With a boat level of 7, a level 6 player gets INSUFFICIENT_LEVEL and a level 7
            // player passes.
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getBoat().getLevel())
            {
                return ValidationCode.INSUFFICIENT_LEVEL;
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
        }
    }
}
