using System.Collections.Generic;

namespace Game.Shared.Command
{
	/// <summary>
	/// Tracks when someone requests an in app purchase.  This command
	/// exists only for metrics and it has no effect on the server.
	/// </summary>
	public class GameMakePurchase : UnauthenticatedServerCommand
	{
		/// <summary>
		/// Command code used on the wire to recreate this class; it must stay unique among
		/// commands.
		/// </summary>
		public const int commandCode = 502;
		/// <summary>
		/// Key spelling differs from GameVerifyPurchase's "deeplinked", so the two flat formats are
		/// not interchangeable.
		/// </summary>
		protected const string PURCHASEID_KEY = "purchaseId";
		protected const string DEEPLINKED_KEY = "deepLinked";
		public string purchaseId { get; protected set; }
		public bool deepLinked { get; private set; }
		public string userId { get; private set; }

		public GameMakePurchase(ServerTime when, string userId, string purchaseId, bool deepLinked)
			: base(when)
		{
			this.userId = userId;
			this.purchaseId = purchaseId;
			this.deepLinked = deepLinked;
		}

		public GameMakePurchase()
			: base()
		{
		}

		public override int commandType()
		{
			return GameMakePurchase.commandCode;
		}

		public override string commandName()
		{
			return "make_purchase";
		}

		/// <summary>
		/// Serialize the command to JSON
		/// </summary>
		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();

			// A null purchaseId or userId is left out of the JSON rather than written as null.
			if (this.purchaseId != null)
			{
				objectBuilder.add(GameMakePurchase.PURCHASEID_KEY, this.purchaseId);
			}

			// deepLinked is always written, so a reader only falls back to false when the key is
			// absent.
			objectBuilder.add(GameMakePurchase.DEEPLINKED_KEY, this.deepLinked);

			if (this.userId != null)
			{
				// USER_KEY comes from the base class; a missing key leaves userId null after
				// fromJson.
				objectBuilder.add(USER_KEY, this.userId);
			}

			return objectBuilder;
		}

		/// <summary>
		/// Deserialize the command from JSON
		/// </summary>
		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);

			if (json.containsKey(GameMakePurchase.PURCHASEID_KEY))
			{
				this.purchaseId = json.getString(GameMakePurchase.PURCHASEID_KEY);
			}

			if (json.containsKey(GameMakePurchase.DEEPLINKED_KEY))
			{
				this.deepLinked = json.getBoolean(GameMakePurchase.DEEPLINKED_KEY);
			}

			if (json.containsKey(USER_KEY))
			{
				this.userId = json.getString(USER_KEY);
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

		/// <summary>
		/// Always returns exactly one target; a null purchaseId becomes an empty string so the list
		/// is never empty.
		/// </summary>
		public override System.Collections.Generic.List<string> getTargetStrings()
		{
			List<string> toReturn = new List<string>();
			if (this.purchaseId == null)
			{
				toReturn.Add(string.Empty);
			}
			else
			{
				toReturn.Add(this.purchaseId);
			}

			return toReturn;
		}
	}
}
