/*
 * Client mail refresh response: after base processing it stores the received mailbox on the player
 * and, on the front end, triggers a mailbox update.
 */
using Game.Shared.Command;

namespace Game
{
	internal class ClientReponseMailRefresh : ResponseMailRefresh
	{
		public ClientReponseMailRefresh() : base()
		{
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			player.setMailBox(mailbox);

			if (Game.Shared.GameServerStateBase.isForFrontEnd) {
				GameServerState.Instance.triggerMailboxUpdate(false);
			}
		}
	}
}
