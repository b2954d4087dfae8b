/*
 * A server command with code 2003 that moves a player onto a newer static data version. The
 * constructor records the server's current static data version as the starting point next to the
 * target, and both travel through JSON. checkValidity passes only when the target is not below the
 * server's current version and the recorded start still equals it, so a command built before the
 * server's version changed fails. Processing hands the target and the server's client version to
 * the player's updateStaticDataVersion.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class AccountSyncState : UnauthenticatedServerCommand
	{
		public const int commandCode = 2003;

		protected const string NEW_STATIC_KEY = "newStatic";
		protected const string OLD_STATIC_KEY = "oldStatic";

		/// <summary>
		/// oldStaticVersion is set by the constructor to the current static data version, or by
		/// fromJson.
		/// </summary>
		protected int oldStaticVersion;
		protected int newStaticVersion;

		// Constructor.
		public AccountSyncState(ServerTime when, int newStatic) : base(when)
		{
			this.newStaticVersion = newStatic;
			this.oldStaticVersion = GameServerState.Instance.getStaticDataVersion();
		}

		public AccountSyncState() {}

		// ---------------------------------------------------------------
		// Constants.
		// ---------------------------------------------------------------

		public override int commandType()
		{
			return commandCode;
		}
		/// <summary>
		/// Returns the same name as AccountUpgradeStaticData, so only the command code tells the
		/// two apart.
		/// </summary>
		public override string commandName()
		{
			return "upgrade_static_data";
		}

		// ---------------------------------------------------------------
		// JSON.

		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = base.buildJson();
			builder.add(NEW_STATIC_KEY, newStaticVersion);
			builder.add(OLD_STATIC_KEY, oldStaticVersion);
			return builder;
		}

		// ---------------------------------------------------------------
		// Validation and processing.

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			// Can't upgrade to less than our static state version is.
			if (newStaticVersion < GameServerState.Instance.getStaticDataVersion())
			{
				// With the server at version 7, new 7 with old 7 passes and new 6 fails here,
				// while new 8 with old 6 fails at the next check.
				return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
			}

			// Must go from the expected version.
			if (oldStaticVersion != GameServerState.Instance.getStaticDataVersion())
			{
				return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
			}
			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			newStaticVersion = json.getInt(NEW_STATIC_KEY);
			oldStaticVersion = json.getInt(OLD_STATIC_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			specialInternalProcess(player, additionalMetricsData);
		}

		protected bool specialInternalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("syncing state with static data version {0} at time: {1}", newStaticVersion, this.when.getLong());
			// The returned flag reports whether the player changed, but internalProcess discards
			// it.
			bool changedState = player.updateStaticDataVersion(when, GameServerState.Instance.getClientVersion(), newStaticVersion);
			return changedState;
		}
	}
}
