using System.Collections.Generic;

namespace Game.Shared.Command
{
	/// <summary>
	/// Creates a new player with the given id if not one
	/// already exists.
	/// </summary>
	public class GameCreatePlayer : UnauthenticatedServerCommand
	{
		/// <summary>
		/// Command code sent on the wire to pick this class when a command is rebuilt from JSON; it
		/// must stay unique among commands.
		/// </summary>
		public const int commandCode = 5002;

		public GameCreatePlayer(ServerTime when, Dictionary<string, string> identifiers)
			: base(when)
		{
			this.identifiers = identifiers;
		}

		public GameCreatePlayer()
			: base()
		{
		}

		public override int commandType()
		{
			return GameCreatePlayer.commandCode;
		}

		public override string commandName()
		{
			return "create_player";
		}

		/// <summary>
		/// Stays null unless set by the constructor or found in the JSON; buildJson then leaves the
		/// key out entirely.
		/// </summary>
		private Dictionary<string, string> identifiers { get; set; }

		private static readonly string IDENTIFIER_KEY = "identifiers";

		/// <summary>
		/// Serialize the command to JSON
		/// </summary>
		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();

			// A null map writes no "identifiers" key, so fromJson on the other side also leaves
			// the map null.
			if (this.identifiers != null)
			{
				javax.json.JsonObjectBuilder identifierBuilder = GameServerStateBase.getJsonFactory().createObjectBuilder();
				foreach (string key in this.identifiers.Keys)
				{
					identifierBuilder.add(key, this.identifiers[key]);
				}

				objectBuilder.add(GameCreatePlayer.IDENTIFIER_KEY, identifierBuilder);
			}

			return objectBuilder;
		}

		/// <summary>
		/// Deserialize the command from JSON
		/// </summary>
		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);

			if (json.containsKey(GameCreatePlayer.IDENTIFIER_KEY))
			{
				// A fresh map is built on each read, so identifiers from an earlier parse never
				// carry over.
				this.identifiers = new Dictionary<string, string>();
				javax.json.JsonObject idJson = json.getJsonObject(GameCreatePlayer.IDENTIFIER_KEY);
				foreach (string key in idJson.keySet())
				{
					// Dictionary.Add throws on a duplicate key, but a parsed JSON object yields
					// each key once.
					this.identifiers.Add(key, idJson.getString(key));
				}
			}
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
			// No state check is done; any player state passes.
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
