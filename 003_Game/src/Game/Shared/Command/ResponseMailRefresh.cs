/*
 * Carries a snapshot of the player's mailbox. buildJson writes mailbox.toJson under DATA_KEY, and
 * fromJson rebuilds a Mailbox from that object. internalProcess logs it and stores it through
 * internalSetLastViewedMailList.
 */
namespace Game.Shared.Command
{

	/// <summary>
	/// Returns the player's mailbox!
	/// </summary>
	public class ResponseMailRefresh : global::Game.Shared.Command.ServerCommandResponse
	{
		public const int commandCode = 320;

		/// <summary>
		/// Set by the constructor or by fromJson; buildJson calls toJson on it directly.
		/// </summary>
		protected MailSystem.Mailbox mailbox;

		public ResponseMailRefresh(MailSystem.Mailbox mailbox, global::Game.Shared.ServerTime when)
			: base(when)
		{
			this.mailbox = mailbox;
		}

		public ResponseMailRefresh()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "mail_refresh_response";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder json = base.buildJson();
			json.add(DATA_KEY, mailbox.toJson());
			return json;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			// The Mailbox is rebuilt from the DATA_KEY object, with -1 as its first argument, the
			// same as in ResponseMailView.
			mailbox = new MailSystem.Mailbox(-1, json.getJsonObject(DATA_KEY));
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(global::Game.PlayerState player)
		{
			return null;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(global::Game.PlayerState player)
		{
			return null;
		}

		public override int diamondCost(global::Game.PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("mail refresh response for player: {0} at time: {1}", mailbox, when.getLong());
			// Storing the mailbox here is the only state change this response makes.
			GameServerState.Instance.internalSetLastViewedMailList(mailbox);
		}
	}
}
