/*
 * Requests a fresh copy of the player's mailbox. It carries only the base command fields, always
 * validates, costs and rewards nothing, and internalProcess only logs.
 */
namespace Game.Shared.Command
{
	public class GameMailRefresh : global::Game.Shared.Command.UnauthenticatedServerCommand
	{
		public const int commandCode = 319;

		public GameMailRefresh(global::Game.Shared.ServerTime when)
			: base(when)
		{
		}

		public GameMailRefresh()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "mail_refresh";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			// Nothing is added beyond the base JSON, and no fromJson override is needed since
			// there is no payload.
			javax.json.JsonObjectBuilder json = base.buildJson();
			return json;
		}

		protected override ValidationCode checkValidity(global::Game.PlayerState player)
		{
			return ValidationCode.SUCCESS;
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(global::Game.PlayerState player)
		{
			return null;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(global::Game.PlayerState player)
		{
			return null;
		}

		public override int diamondCost(global::Game.PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
		{
            GameServerState.debugPrintCommand("requesting mail refresh at time: {0}", when.getLong());
		}
	}
}
