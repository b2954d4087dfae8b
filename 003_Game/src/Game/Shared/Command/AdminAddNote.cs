/*
 * Serializes an admin command, code 3004, that carries a target user ID and a note as JSON.
 * buildJson adds both after the AdminCommand error field, and fromJson reads them back under the
 * same keys. checkValidity comes from AdminCommand, and internalProcess leaves the player state
 * untouched.
 */
using javax.json;

namespace Game.Shared.Command
{
  public class AdminAddNote : AdminCommand
  {
    public const int commandCode = 3004;

    protected string userId;
    protected string note;

    public AdminAddNote()
        : base()
    {
    }

    public AdminAddNote(string userId, string note, ServerTime when) : base(when)
    {
      this.userId = userId;
      this.note = note;
    }

    public override int commandType() { return commandCode; }

    public override string commandName() { return "admin_add_note"; }

    public override JsonObjectBuilder buildJson()
    {
        JsonObjectBuilder commandData = base.buildJson();

        // A null note is left out of the JSON rather than written, while the user ID is written in
        // every case.
        if(note != null)
            commandData.add("note", note);

        commandData.add(USER_KEY, userId);

        return commandData;
    }

    public override void fromJson(JsonObject json)
    {
        base.fromJson(json);
        this.note = json.getString("note");
        userId = json.getString(USER_KEY);
    }

    public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
    {
    }
  }
}
