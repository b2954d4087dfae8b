/*
 * Serializes an admin command, code 3000, that carries a single user ID. Unlike AdminGetFriends
 * and similar commands, it stores that ID under FRIEND_CODE_KEY rather than USER_KEY.
 * checkValidity is inherited, and internalProcess changes nothing.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminVisit : AdminCommand
    {
      public const int commandCode = 3000;

      protected string userId;

      /// <summary>
      /// Takes the time first, then the user ID.
      /// </summary>
      public AdminVisit(ServerTime when, string userId) : base(when)
      {
        this.userId = userId;
      }

      public AdminVisit()
      {

      }

      public override int commandType() {return commandCode;}

      public override string commandName() {return "admin_visit";}

      public override JsonObjectBuilder buildJson()
      {
        JsonObjectBuilder builder = base.buildJson();
        builder.add(FRIEND_CODE_KEY, this.userId);
        return builder;
      }

      public override void fromJson(JsonObject json)
      {
        base.fromJson(json);
        this.userId = json.getString(FRIEND_CODE_KEY);
      }
      public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
      {
      }
    }
}
