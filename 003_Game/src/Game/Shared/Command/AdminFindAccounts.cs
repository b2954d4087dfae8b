/*
 * Serializes an admin command, code 3022, that carries one search string under ADMIN_ACCOUNTS_KEY.
 * Unlike the AdminCommand base, it overrides checkValidity to return SUCCESS for any player state.
 * internalProcess is empty, so processing it changes no local state.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command
{
    public class AdminFindAccounts : AdminCommand
    {
        public const int commandCode = 3022;
        /// <summary>
        /// searchValue is public, while most sibling commands keep their fields protected.
        /// </summary>
        public string searchValue;

        public AdminFindAccounts(string searchValue, ServerTime when)
            : base(when)
        {
            this.searchValue = searchValue;
        }

        public AdminFindAccounts()
        {

        }

        public override int commandType() { return commandCode; }

        public override string commandName() { return "admin_get_accounts"; }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(ADMIN_ACCOUNTS_KEY, searchValue);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            searchValue = json.getString(ADMIN_ACCOUNTS_KEY);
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
