namespace Game.Shared.Command
{
	public class GameMailDelete : global::Game.Shared.Command.UnauthenticatedServerCommand
	{
		public const int commandCode = 317;

		protected string mailId;

		public GameMailDelete(global::Game.Shared.Command.ServerTime when, string mailId)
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

		protected override ValidationCode checkValidity(global::PlayerState player)
		{
			if(player.mailbox.containsMailWithID(mailId) && !player.mailbox[mailId].allAttachmentsCollected())
				return ValidationCode.MAIL_NOT_EMPTY;

			return ValidationCode.SUCCESS;
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(global::PlayerState player)
		{
			return null;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(global::PlayerState player)
		{
			return null;
		}

		public override int diamondCost(global::PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(global::PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}
}
