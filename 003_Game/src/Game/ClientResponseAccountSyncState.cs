/*
 * Client account sync response that skips the base processing and hands the new player state
 * straight to GameServerState's sync handler.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
	internal class ClientResponseAccountSyncState : ResponseAccountSyncState
	{
		public ClientResponseAccountSyncState() : base()
		{
		}

		public ClientResponseAccountSyncState(PlayerState self, ServerTime when) : base(self,when)
		{
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.Instance.internalHandleSyncState(this.newSelf);
		}
	}
}
