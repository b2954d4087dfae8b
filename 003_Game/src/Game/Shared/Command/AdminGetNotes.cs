/*
 * Serializes an admin command, code 3024 and name "admin_get_notes", whose one field is a user ID
 * stored under USER_KEY. fromJson reads it back after the base fields. Validation returns SUCCESS
 * unconditionally, and internalProcess changes nothing.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminGetNotes : AdminCommand
    {
      public const int commandCode = 3024;

      public string userId;

      public AdminGetNotes(string userId, ServerTime when) : base(when)
      {
        this.userId = userId;
      }

      public AdminGetNotes(){}

      public override int commandType() {return commandCode;}

      public override string commandName() {return "admin_get_notes";}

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
