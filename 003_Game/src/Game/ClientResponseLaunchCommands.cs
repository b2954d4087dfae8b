/*
 * Client response carrying a queue of server commands: after base processing, front-end clients
 * hand the whole response to GameServerState as server-forced commands.
 */
using Game.Shared.Command;
using Game.Shared;

namespace Game
{
	public class ClientResponseLaunchCommands : ResponseLaunchCommands
	{
		public ClientResponseLaunchCommands(ServerTime when, ServerCommandQueue commands) : base(when, commands)
		{
		}
		public ClientResponseLaunchCommands() : base()
		{
		}
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);

			if(GameServerStateBase.isForFrontEnd)
			{
				GameServerState.Instance.addServerForcedCommands(this);
			}
		}
	}
}
