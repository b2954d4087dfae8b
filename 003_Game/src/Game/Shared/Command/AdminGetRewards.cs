/*
 * Serializes an admin command, code 3018, sent under the name "admin_load_rewards", that carries a
 * user ID under USER_KEY. checkValidity returns SUCCESS for any player state, and internalProcess
 * does nothing, so the command only moves data.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
  public class AdminGetRewards : AdminCommand
{
  public const int commandCode = 3018;

  public string userId;

  public AdminGetRewards(string userId, ServerTime when) : base(when)
  {
    this.userId = userId;
  }

  public AdminGetRewards(){}

  public override int commandType() {return commandCode;}

  public override string commandName() {return "admin_load_rewards";}

  public override JsonObjectBuilder buildJson()
  {
    JsonObjectBuilder builder = base.buildJson();
    builder.add(USER_KEY, this.userId);
    return builder;
  }

  public override void fromJson(JsonObject json)
  {
    base.fromJson(json);
    this.userId = json.getString(USER_KEY);
  }

  public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
  {
  }

  protected override ValidationCode checkValidity(PlayerState player) {
    return ValidationCode.SUCCESS;
  }
}
}
