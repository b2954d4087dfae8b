/*
 * Serializes an admin command, code 3012 and name "admin_edit_text", that wraps one MasterTextItem
 * together with an INSERT, UPDATE or DELETE action. The item is written through its toJson under
 * MASTER_TEXT_KEY when it is not null. The action is written as an integer under
 * MASTER_TEXT_COMMAND_KEY. fromJson rebuilds both.
 */
using javax.json;

namespace Game.Shared.Command
{
    public class AdminMasterText : AdminCommand
    {
        public enum Command : int
        {
            INSERT, UPDATE, DELETE
        }

        public const int commandCode = 3012;
        protected MasterTextSystem.MasterTextItem data;
        protected Command command;

        public AdminMasterText()
            : base()
        {
        }

        public AdminMasterText(MasterTextSystem.MasterTextItem data, Command command,
                              ServerTime when)
            : base(when)
        {
            this.data = data;
            this.command = command;
        }

        public override int commandType() { return commandCode; }

        public override string commandName() { return "admin_edit_text"; }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder commandData = base.buildJson();

            if (data != null)
                commandData.add(MASTER_TEXT_KEY, data.toJson());

            // The enum is cast to its ordinal, so INSERT is 0, UPDATE 1 and DELETE 2. Reordering
            // the enum changes what the other side decodes.
            commandData.add(MASTER_TEXT_COMMAND_KEY, (int)command);

            return commandData;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            // A fresh MasterTextItem is built from the nested object, replacing any item already
            // held.
            data = new MasterTextSystem.MasterTextItem(json.getJsonObject(MASTER_TEXT_KEY));
            command = (Command)json.getInt(MASTER_TEXT_COMMAND_KEY);
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
        }
    }
}
