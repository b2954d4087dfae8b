namespace Game.Shared.Command
{
	/// <summary>
	/// Allows the application to log out of the game and re-enter the login state.
	/// This command exists only for metrics and it has no use on the server.
	/// </summary>
	public class GameLogout : UnauthenticatedServerCommand
	{
		/// <summary>
		/// Command code used on the wire to recreate this class; it must stay unique among
		/// commands.
		/// </summary>
		public const int commandCode = 5000;

		public GameLogout(ServerTime when)
			: base(when)
		{
		}

		public GameLogout()
			: base()
		{
		}

		public override int commandType()
		{
			return GameLogout.commandCode;
		}

		public override string commandName()
		{
			return "logout";
		}

		/// <summary>
		/// Serialize the command to JSON
		/// </summary>
		public override javax.json.JsonObjectBuilder buildJson()
		{
			// No fields of its own, so the JSON is just the base command's fields.
			return base.buildJson();
		}

		/// <summary>
		/// Deserialize the command from JSON
		/// </summary>
		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
		}

		/// <summary>
		/// Determines based on the player's current state if this
		/// command is valid.
		/// </summary>
		/// <param name="player">The user who is performing this action</param>
		/// <returns>
		/// The validation code for the command.  ValidationCode.SUCCESS
		/// is command was valid.
		/// </returns>
		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			// No state check; logging out is always accepted.
			return ServerCommand.ValidationCode.SUCCESS;
		}

		/// <summary>
		/// Internal processing of the command (before metrics are
		/// recorded).  This is where non-error code for the command
		/// should go
		/// </summary>
		/// <param name="player">The user who is performing this action</param>
		/// <param name="additionalMetricsData">
		/// metrics data to be updated by the command
		/// </param>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}
}
