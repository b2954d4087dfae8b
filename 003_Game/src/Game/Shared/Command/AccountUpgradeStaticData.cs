/*
 * A server command with code 2001 that records a step from one static data version to a newer one.
 * The caller supplies both numbers, and they travel through JSON. checkValidity accepts the step
 * only when the old version is strictly below the new one and the new version equals the server's
 * current static data version. Processing only prints a debug line and leaves the player
 * unchanged.
 */
using javax.json;

namespace Game.Shared.Command
{
	public class AccountUpgradeStaticData : UnauthenticatedServerCommand
	{
		public const int commandCode = 2001;

		protected const string NEW_STATIC_KEY = "newStatic";
		protected const string OLD_STATIC_KEY = "oldStatic";

		protected int oldStaticVersion;
		protected int newStaticVersion;

		// Constructor.
		public AccountUpgradeStaticData(ServerTime when, int oldStatic, int newStatic) : base(when)
		{
			this.newStaticVersion = newStatic;
			this.oldStaticVersion = oldStatic;
		}

		public AccountUpgradeStaticData() {}

		// ---------------------------------------------------------------
		// Constants.
		// ---------------------------------------------------------------

		public override int commandType()
		{
			return commandCode;
		}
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
			// Must move to a newer version.
			if (this.oldStaticVersion >= this.newStaticVersion)
			{
				return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
			}

			// Must end on the version we expect.
			if (newStaticVersion != GameServerState.Instance.getStaticDataVersion())
			{
				return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
			}
			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			// Both keys are required, since getInt throws if either is absent.
			this.newStaticVersion = json.getInt(NEW_STATIC_KEY);
			this.oldStaticVersion = json.getInt(OLD_STATIC_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("upgrading static data from {0} to {1} at time: {2}", this.oldStaticVersion, this.newStaticVersion, this.when.getLong());
		}
	}
}
