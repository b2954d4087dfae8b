/*
 * A server command with code 336 that carries three strings, placement, network and event name,
 * through JSON. It always validates, and its processing does nothing.
 */
using javax.json;


namespace Game.Shared.Command
{
	public class GameCheckForRewards : UnauthenticatedServerCommand
	{
		const string PLACEMENT_KEY = "placement";
		const string NETWORK_KEY = "network";
		const string EVENT_KEY = "event";

		public const int commandCode = 336;

		public GameCheckForRewards(string placement, string network, string eventName, ServerTime when) : base(when)
		{
			this.placement = placement;
			this.network = network;
			this.eventName = eventName;
		}

		public GameCheckForRewards() {}

		// ---------------------------------------------------------------

		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "check_ad_rewards";
		}

		/// <summary>
		/// Public setters let callers change these after construction, and the parameterless
		/// constructor leaves them null.
		/// </summary>
		public string placement { get; set; }
		public string network { get; set;}
		public string eventName { get; set; }

		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = base.buildJson();
			// Adds all three values with no presence check, and fromJson reads them back with
			// getString, which throws if a key is absent.
			builder.add(PLACEMENT_KEY, placement);
			builder.add(NETWORK_KEY, network);
			builder.add (EVENT_KEY, eventName);
			return builder;
		}

		public override void fromJson(JsonObject json)
		{
			base.fromJson(json);
			// These are read in a different order than they are written, which does not matter
			// because each key is looked up by name.
			this.network = json.getString(NETWORK_KEY);
			this.placement = json.getString (PLACEMENT_KEY);
			this.eventName = json.getString (EVENT_KEY);
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}

}
