namespace Game.Shared.Command
{
	public class GameMailRefresh : global::Game.Shared.Command.UnauthenticatedServerCommand
	{
		public const int commandCode = 319;

		public GameMailRefresh(global::Game.Shared.Command.ServerTime when)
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
			javax.json.JsonObjectBuilder json = base.buildJson();
			return json;
		}

		protected override ValidationCode checkValidity(global::PlayerState player)
		{
			return ValidationCode.SUCCESS;
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(global::PlayerState player)
		{
			return null;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(global::PlayerState player)
		{
			return null;
		}

		public override int diamondCost(global::PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(global::PlayerState player, MetricsData additionalMetricsData)
		{
            GameServerState.debugPrintCommand("requesting mail refresh at time: {0}", when.getLong());
		}
	}
}
