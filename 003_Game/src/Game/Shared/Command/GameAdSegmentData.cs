/*
 * A server command with code 4000 that carries no fields of its own. It always validates, has no
 * reward, cost or diamond cost, and its processing only prints a debug line. Its JSON is whatever
 * the base class builds.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class GameAdSegmentData : UnauthenticatedServerCommand
	{
		public const int commandCode = 4000;

		// Constructor.
		public GameAdSegmentData(ServerTime when) : base(when) {}
		public GameAdSegmentData() {}

		// ---------------------------------------------------------------
		// Constants.

		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "segment_data_refresh";
		}

		// ---------------------------------------------------------------
		// JSON.

		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = base.buildJson();
			return builder;
		}

		/// <summary>
		/// Does not call base.fromJson, so no base fields are restored from the JSON, although
		/// buildJson includes them.
		/// </summary>
		public override void fromJson(JsonObject json)
		{

		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player)
		{
			return null;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(PlayerState player)
		{
			return null;
		}

		public override int diamondCost(PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("we got the command to return segment data");
		}
	}
}
