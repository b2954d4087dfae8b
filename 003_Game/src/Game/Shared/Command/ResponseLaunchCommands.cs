using javax.json;

namespace Game.Shared.Command {
	public class ResponseLaunchCommands : ServerCommandResponse {
		public const int commandCode = 1125;
		public const int MODE_SKIP_INVALIDS = 0;  // (default behavior) skip commands that are invalid
		public const int MODE_CUT_SHORT = 1;  // stop processing all commands at first invalid command
		public const int MODE_IGNORE_VALIDITY = 2;  // troubleshooting modes
		public ServerCommandQueue commands;
		public int mode;

		public ResponseLaunchCommands(ServerTime when, ServerCommandQueue commands) : base(when) {
			this.commands = commands;
		}

		public ResponseLaunchCommands() : base() {
			// set commands in fromJson
		}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "launch_commands_response";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(COMMANDS_BATCH_KEY, commands.toJson());
			// The mode key is written only when it differs from the default, so a missing key
			// reads back as MODE_SKIP_INVALIDS.
			if (mode != MODE_SKIP_INVALIDS) { json.add(COMMANDS_MODE_KEY, mode); }
			return json;
		}

		public override void fromJson(javax.json.JsonObject json) {
			base.fromJson(json);
			// only overwrite if there are commands
			if (json.containsKey(COMMANDS_BATCH_KEY)) { commands = new ServerCommandQueue(json.getJsonObject(COMMANDS_BATCH_KEY)); }
			if (json.containsKey(COMMANDS_MODE_KEY)) mode = json.getInt(COMMANDS_MODE_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			// Logging reads commands.commandCount(), so commands must be set before processing.
			GameServerState.debugPrintCommand("responseLaunchCommands {0} commands in mode {1} at time: {2}", commands.commandCount(), mode, when.getLong());
		}
	}  // public class ResponseLaunchCommands
}  // namespace Game.Shared.Command
