/*
 * Serializes an admin command, code 3003, that carries a target user ID, a new player name and a
 * note. buildJson writes all three after the AdminCommand error field, and fromJson reads them
 * back under the same keys. checkValidity is inherited from AdminCommand, and internalProcess
 * changes nothing locally.
 */
using javax.json;

namespace Game.Shared.Command
{
  public class AdminChangeName : AdminCommand
  {
    public const int commandCode = 3003;

    protected string name;
    protected string note;
    protected string userId;

    /// <summary>
    /// The arguments run when, userId, name, note, so the time comes first here, unlike
    /// AdminAddNote, which takes it last.
    /// </summary>
    public AdminChangeName(ServerTime when, string userId, string name, string note) : base(when)
    {
      this.name = name;
      this.note = note;
      this.userId = userId;
    }

    public AdminChangeName()
        : base()
    {
    }

    public override int commandType() { return commandCode; }

    public override string commandName() { return "admin_change_name"; }

    public override JsonObjectBuilder buildJson()
    {
        JsonObjectBuilder commandData = base.buildJson();

        commandData.add(PLAYER_NAME_KEY, name);
        commandData.add(USER_KEY, userId);
        commandData.add("note", note);

        return commandData;
    }

    public override void fromJson(JsonObject json)
    {
        base.fromJson(json);
        this.name = json.getString(PLAYER_NAME_KEY);
        this.note = json.getString("note");
        userId = json.getString(USER_KEY);
    }

    public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
    {
    }
  }
}
