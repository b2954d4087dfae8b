using System.Collections.Generic;

namespace Game.Shared.Command
{
	/// <summary>
	/// Allows the application to get verification of a receipt from the
	/// payment processing backend.  This is used only for specific
	/// platforms like Android (NOT iphone... iphone verification
	/// is communicated as a part of the game command response).
	/// </summary>
	public class GameVerifyPurchase : UnauthenticatedServerCommand
	{
		/// <summary>
		/// Command code used on the wire to recreate this class; it must stay unique among
		/// commands.
		/// </summary>
		public const int commandCode = 500;
		public string receipt;
		protected string platform;
		public GameMakePurchase purchaseCommand;
		protected const string PURCHASEID_KEY = "purchaseId";
		protected const string DEEPLINKED_KEY = "deeplinked";
		protected const string PURCHASE_COMMAND_KEY = "makePurchase";

		/// <summary>
		/// The time and offer id are taken from the wrapped purchase command, so purchaseCommand
		/// must not be null here.
		/// </summary>
		public GameVerifyPurchase(string receipt, GameMakePurchase purchaseCommand, string platform)
			: base(purchaseCommand.When)
		{
			this.receipt = receipt;
			this.purchaseCommand = purchaseCommand;
			this.platform = platform;
			this.offerId = purchaseCommand.OfferId;
		}

		public GameVerifyPurchase()
			: base()
		{
		}

		/// <summary>
		/// A receipt without its purchase command: nothing wraps it, so no offer id goes along.
		/// </summary>
		public GameVerifyPurchase(ServerTime when, string receipt, string platform)
			: base(when)
		{
			this.receipt = receipt;
			this.platform = platform;
		}

		public override int commandType()
		{
			return GameVerifyPurchase.commandCode;
		}

		public override string commandName()
		{
			return "verify_purchase";
		}

		/// <summary>
		/// Serialize the command to JSON
		/// </summary>
		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();

			objectBuilder.add(PURCHASE_VERIFY, this.receipt);
			if (purchaseCommand != null)
			{
                // The nested purchase is written as a whole command object, which fromJson
                // rebuilds through the command queue.
                objectBuilder.add(PURCHASE_COMMAND_KEY, this.purchaseCommand.toJson());
			}

			objectBuilder.add(PURCHASE_PLATFORM, this.platform);
			return objectBuilder;
		}

		/// <summary>
		/// Deserialize the command from JSON
		/// </summary>
		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);

			// receipt and platform are read without containsKey checks, so both keys must be
			// present in the JSON.
			this.receipt = json.getString(PURCHASE_VERIFY);
			if (json.containsKey(PURCHASE_COMMAND_KEY))
			{
				// The "as" cast yields null if the nested object is some other command type.
				this.purchaseCommand = ServerCommandQueue.internalCreateCommand(
					json.getJsonObject(PURCHASE_COMMAND_KEY)) as GameMakePurchase;
			}
			else
			{
				// Flat format without a nested command: rebuild the purchase from top-level keys,
				// with no user id.
				string purchaseId = null;
				if (json.containsKey(PURCHASEID_KEY))
				{
					purchaseId = json.getString(PURCHASEID_KEY);
				}

				bool deepLinked = false;
				if (json.containsKey(DEEPLINKED_KEY))
				{
					deepLinked = json.getBoolean(DEEPLINKED_KEY);
				}

				this.purchaseCommand = new GameMakePurchase(
					this.when, null, purchaseId, deepLinked);
			}

			this.platform = json.getString(PURCHASE_PLATFORM);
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
			GameServerState.debugPrintCommand("requesting purchase verification for receipt: {0} at time:{1}", 
				this.receipt, this.when.getLong());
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
			// A missing receipt or platform fails validation before processing runs.
			if (this.receipt == null || this.platform == null)
			{
				return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
			}
			return ServerCommand.ValidationCode.SUCCESS;
		}

		/// <summary>
		/// Always returns one target, the purchase id or an empty string when it is unknown.
		/// </summary>
		public override List<string> getTargetStrings()
		{
			List<string> ret = new List<string>();
			if (this.purchaseCommand != null && this.purchaseCommand.purchaseId != null)
			{
				ret.Add(this.purchaseCommand.purchaseId);
			}
			else
			{
				ret.Add(string.Empty);
			}

			return ret;
		}

		/// <summary>
		/// Two verify commands are equal when their receipts match, whatever their other fields;
		/// Equals throws if the other command's receipt is null.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is GameVerifyPurchase)
			{
				return ((GameVerifyPurchase)obj).receipt.Equals(this.receipt);
			}
			return base.Equals(obj);
		}
	}
}
