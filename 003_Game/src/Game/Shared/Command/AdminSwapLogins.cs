/*
 * Serializes an admin command, code 3034, that names two accounts and one of three actions:
 * RETRIEVE, LOCK or SWAP. The account IDs go under the private keys "account_1" and "account_2",
 * and the action goes as its enum integer under "swap_command". fromJson reads all three back.
 * checkValidity comes from AdminCommand, and internalProcess is empty.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminSwapLogins: AdminCommand
    {
      public const int commandCode = 3034;

      /// <summary>
      /// The actions travel as the integers 0, 1 and 2 in declaration order, so a new action must
      /// be appended to keep the existing values.
      /// </summary>
      public enum Command : int
      {
        RETRIEVE, LOCK, SWAP
      }

      private const string ACCOUNT_1_KEY = "account_1";
      private const string ACCOUNT_2_KEY = "account_2";
      private const string SWAP_LOGIN_COMMAND_KEY = "swap_command";

      protected string userGameId1;
      protected string userGameId2;
      protected Command command;

      public AdminSwapLogins(ServerTime when, string userGameId1, string userGameId2, Command command) : base(when)
      {
        this.userGameId1 = userGameId1;
        this.userGameId2 = userGameId2;
        this.command = command;
      }

      public AdminSwapLogins()
      {
      }

      public override int commandType() {return commandCode;}

      public override string commandName() {return "admin_swap_logins";}

      public override JsonObjectBuilder buildJson()
      {
        JsonObjectBuilder builder = base.buildJson();
        
        builder.add(ACCOUNT_1_KEY, userGameId1);
        builder.add(ACCOUNT_2_KEY, userGameId2);
        builder.add(SWAP_LOGIN_COMMAND_KEY, (int)command);
        
        return builder;
      }

      public override void fromJson(JsonObject json)
      {
        base.fromJson(json);
        this.userGameId1 = json.getString(ACCOUNT_1_KEY);
        this.userGameId2 = json.getString(ACCOUNT_2_KEY);
        this.command = (Command)json.getInt(SWAP_LOGIN_COMMAND_KEY);
      }

      public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
      {
      }
    }
}
