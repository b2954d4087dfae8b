/*
 * Client response to a new bonus board: runs the shared processing with the board progress, then
 * on the front end signals that the star chart board changed.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
	internal class ClientResponseBonusNewBoard : ResponseBonusNewBoard
	{
		public ClientResponseBonusNewBoard() : base()
		{
		}

		public ClientResponseBonusNewBoard(ServerTime when, SpinnerBoardProgress board) : base(when, board)
		{
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			if(Game.Shared.GameServerStateBase.isForFrontEnd) {
				GameServerState.Instance.triggerStarChartBoardUpdated();
			}
		}
	}
}
