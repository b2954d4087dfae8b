/*
 * Serializes an admin command, code 3016, that holds a target user ID under USER_KEY, which
 * buildJson and fromJson handle after the base error field. checkValidity is overridden to return
 * SUCCESS for any player. internalProcess is empty, so applying the command to a player state
 * changes nothing.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminGetFriends : AdminCommand
    {
        public const int commandCode = 3016;
        public string userId;

        public AdminGetFriends(string userId, ServerTime when)
            : base(when)
        {
            this.userId = userId;
        }

        public AdminGetFriends()
        {

        }

        public override int commandType() { return commandCode; }

        public override string commandName() { return "admin_friend_get"; }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(USER_KEY, userId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            userId = json.getString(USER_KEY);
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            return ValidationCode.SUCCESS;
        }
    }
}
