/*
 * Client logout command: runs the shared logout processing, then on the front end pushes the
 * logging-out popup onto the front popup root.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
	internal class ClientGameLogout : GameLogout
	{
		public ClientGameLogout() {}

		public ClientGameLogout(ServerTime time) : base(time) {}


		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			if(GameServerStateBase.isForFrontEnd) {
				UIManager.Instance.PushMenu("menu_popup_logging_out", UIManager.Instance.frontPopupRoot);
			} 
		}
	}
}
