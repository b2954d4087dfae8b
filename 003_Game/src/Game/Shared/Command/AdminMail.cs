/*
 * Serializes an admin command, code 3014, that wraps one AdminMailItem together with an INSERT,
 * UPDATE or DELETE action. The item is written through its toJson under ADMIN_MAIL_KEY, which also
 * serves as the command name. The action is written as its enum integer.
 */
using javax.json;

namespace Game.Shared.Command
{
  public class AdminMail : AdminCommand
  {
    public enum Command : int
    {
      INSERT, UPDATE, DELETE
    }

    public const int commandCode = 3014;
    protected AdminMailSystem.AdminMailItem data;
    protected Command command;

    public AdminMail()
        : base()
    {
    }

    public AdminMail(AdminMailSystem.AdminMailItem data, Command command,
                          ServerTime when)
        : base(when)
    {
      this.data = data;
      this.command = command;
    }

    public override int commandType() { return commandCode; }

    public override string commandName() { return ADMIN_MAIL_KEY; }

    public override JsonObjectBuilder buildJson()
    {
      JsonObjectBuilder commandData = base.buildJson();

      if(data != null)
        commandData.add(ADMIN_MAIL_KEY, data.toJson());

      // The action goes out as its ordinal (INSERT 0, UPDATE 1, DELETE 2), so reordering Command
      // changes the values sent.
      commandData.add(ADMIN_MAIL_COMMAND_KEY, (int)command);

      return commandData;
    }

    public override void fromJson(JsonObject json)
    {
      base.fromJson(json);
      // fromJson builds a new item from the ADMIN_MAIL_KEY object and casts the stored integer
      // back to Command.
      data = new AdminMailSystem.AdminMailItem(1, json.getJsonObject(ADMIN_MAIL_KEY));
      command = (Command)json.getInt(ADMIN_MAIL_COMMAND_KEY);
    }

    public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
    {
    }
  }
}
