/*
 * Client logout response: after base processing it only sets GameServerState's requiresLogout flag
 * rather than logging out here.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
	internal class ClientResponseGameLogout : ResponseGameLogout
	{
		public ClientResponseGameLogout() : base()
		{
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			GameServerState.Instance.requiresLogout = true;
		}
	}
}
