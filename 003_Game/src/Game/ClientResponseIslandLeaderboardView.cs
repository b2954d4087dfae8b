/*
 * Client island leaderboard response: base processing runs first, and then, only on the front end,
 * the received leaderboard data is passed to GameServerState's island leaderboard trigger.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
    public class ClientResponseIslandLeaderboardView : ResponseIslandLeaderboardView
    {
        public ClientResponseIslandLeaderboardView(ServerTime when, LeaderboardData leaderboard) : base(when, leaderboard)
        {
        }

        public ClientResponseIslandLeaderboardView() : base()
        {
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);

			if(Game.Shared.GameServerStateBase.isForFrontEnd)
			{
				GameServerState.Instance.triggerIslandLeaderboardResponseReceived(leaderboard);
			}
        }


    }
}
