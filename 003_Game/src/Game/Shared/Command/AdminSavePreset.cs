/*
 * Serializes an admin command, code 3005, that carries a user ID, a preset name and an optional
 * note. It shares its fields and JSON keys with AdminLoadPreset and differs only in its code and
 * command name. checkValidity is inherited from AdminCommand, and internalProcess leaves player
 * state unchanged.
 */
using javax.json;

namespace Game.Shared.Command
{
  public class AdminSavePreset : AdminCommand
  {
    public const int commandCode = 3005;

    protected string note;
    protected string userId;
    protected string presetName;

    public AdminSavePreset(string userId, string presetName, string note, ServerTime when) : base(when)
    {
      this.userId = userId;
      this.note = note;
      this.presetName = presetName;
    }

    public AdminSavePreset()
        : base()
    {
    }

    public override int commandType() { return commandCode; }

    public override string commandName() { return "admin_save_preset"; }

    public override JsonObjectBuilder buildJson()
    {
        JsonObjectBuilder commandData = base.buildJson();

        // A null note is skipped when building the JSON, while the user ID and preset name are
        // always added.
        if(note != null)
            commandData.add("note", note);

        commandData.add(USER_KEY, userId);
        commandData.add(PRESET_KEY, presetName);

        return commandData;
    }

    public override void fromJson(JsonObject json)
    {
        base.fromJson(json);
        this.note = json.getString("note");
        userId = json.getString(USER_KEY);
        presetName = json.getString(PRESET_KEY);
    }

    public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
    {
    }
  }
}
