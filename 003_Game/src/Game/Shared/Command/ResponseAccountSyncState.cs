/*
 * A response command with code 2004 that can carry a full PlayerState as JSON under the base
 * PLAYER_STATE_KEY. The state is written only when present, and on read it is rebuilt only when
 * the key exists. Processing just prints a debug line and does not apply the state.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class ResponseAccountSyncState : ServerCommandResponse
	{
		public const int commandCode = 2004;

		protected PlayerState newSelf;

		public ResponseAccountSyncState() {}
		public ResponseAccountSyncState(PlayerState self, ServerTime time) : base(time)
		{
			this.newSelf = self;
		}

		// ---------------------------------------------------------------
		// Constants.

		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "response_account_sync";
		}

		// ---------------------------------------------------------------
		// JSON.

		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = base.buildJson();
			if (this.newSelf != null)
			{
				builder.add(PLAYER_STATE_KEY, this.newSelf.toJson());
			}
			return builder;
		}

		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			if (json.containsKey(PLAYER_STATE_KEY))
			{
				// Rebuilt with the server's current client version, not a version stored in the
				// JSON.
				this.newSelf = new PlayerState(GameServerState.Instance.getClientVersion(), json.getJsonObject(PLAYER_STATE_KEY));
			}
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("response sync state at time: {0}", this.when.getLong());
		}
	}
}
