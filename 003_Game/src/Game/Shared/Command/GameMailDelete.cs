/*
 * Asks to delete a mail by id. checkValidity refuses only when that mail still has uncollected
 * attachments, and it costs nothing, rewards nothing and leaves local state untouched in
 * internalProcess.
 */
namespace Game.Shared.Command
{
	public class GameMailDelete : global::Game.Shared.Command.UnauthenticatedServerCommand
	{
		public const int commandCode = 317;

		protected string mailId;

		public GameMailDelete(global::Game.Shared.ServerTime when, string mailId)
			: base(when)
		{
			this.mailId = mailId;
		}

		public GameMailDelete()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "mail_delete";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder json = base.buildJson();
			json.add("mail", mailId);
			return json;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			mailId = json.getString("mail");
		}

		protected override ValidationCode checkValidity(global::Game.PlayerState player)
		{
			// An id missing from the mailbox is not an error: for example, a mail that was already
			// removed validates as SUCCESS.
			if(player.mailbox.containsMailWithID(mailId) && !player.mailbox[mailId].allAttachmentsCollected())
				return ValidationCode.MAIL_NOT_EMPTY;

			return ValidationCode.SUCCESS;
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
		}
	}
}
