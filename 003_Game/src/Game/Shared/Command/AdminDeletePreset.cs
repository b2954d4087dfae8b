/*
 * Serializes an admin command, code 3009, whose only field of its own is a preset name written
 * under PRESET_KEY, which fromJson reads back after the base fields. It carries no user ID, and
 * internalProcess changes nothing locally.
 */
using javax.json;

namespace Game.Shared.Command
{
  public class AdminDeletePreset : AdminCommand
  {
    public const int commandCode = 3009;

    protected string presetName;

    /// <summary>
    /// Takes the preset name first and the time last.
    /// </summary>
    public AdminDeletePreset(string presetName, ServerTime when) : base(when)
    {
      this.presetName = presetName;
    }

    public AdminDeletePreset()
        : base()
    {
    }

    public override int commandType() { return commandCode; }

    public override string commandName() { return "admin_delete_preset"; }

    public override JsonObjectBuilder buildJson()
    {
        JsonObjectBuilder commandData = base.buildJson();
       
        commandData.add(PRESET_KEY, presetName);
       
        return commandData;
    }

    public override void fromJson(JsonObject json)
    {
        base.fromJson(json);
        this.presetName = json.getString(PRESET_KEY);
    }

    public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
    {
    }
  }
}
