/*
 * A logout reply that adds no fields of its own. Serialization passes straight through to
 * ServerCommandResponse and processing does nothing, so the command carries only the base fields
 * such as the time.
 */
namespace Game.Shared.Command
{
	public class ResponseGameLogout : ServerCommandResponse
	{
		public const int commandCode = 5001;

		public ResponseGameLogout()
		{
		}

		public ResponseGameLogout(ServerTime when) : base(when)
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "logout_response";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder builder = base.buildJson();
			return builder;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}
}
