/*
 * Reports that the player viewed a mail, sending the mail id under the "mail" key. It always
 * validates, has no reward or cost, and internalProcess does nothing, so the command changes no
 * local state.
 */
namespace Game.Shared.Command
{
    public class GameMailView : global::Game.Shared.Command.UnauthenticatedServerCommand
    {
        public const int commandCode = 314;

        /// <summary>
        /// Id of the viewed mail; it is only serialized and never looked up in the mailbox.
        /// </summary>
        protected string viewedMail;
        
        public GameMailView(global::Game.Shared.ServerTime when, string viewedMail)
            : base(when)
        {
            this.viewedMail = viewedMail;
        }

        public GameMailView()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "mail_view";
        }

        public override javax.json.JsonObjectBuilder buildJson()
        {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add("mail", viewedMail);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json)
        {
            base.fromJson(json);
            viewedMail = json.getString("mail");
        }

        protected override ValidationCode checkValidity(global::Game.PlayerState player)
        {
            // No check is made that the mail exists, so any id, even one not in the mailbox,
            // validates.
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
           //This command is empty, nothing to do.
        }
    }
}
