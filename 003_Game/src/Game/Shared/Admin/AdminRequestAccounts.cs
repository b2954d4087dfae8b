/*
 * Admin request for accounts with an optional search string. The string is read only when the
 * search key exists and written only when it is not null, so an absent search stays absent across
 * a round trip.
 */
using System;
using javax.json;
using Game.Shared;

namespace Game.Shared.Admin
{
    public class AdminRequestAccounts
    {
        public const String ADMIN_REQUEST_ACCOUNTS = "accounts";
        protected const String SEARCH_KEY = "search";

        public String searchValue;

        public AdminRequestAccounts()
        {
        }

        public AdminRequestAccounts(JsonObject json)
        {
            if (json.containsKey(SEARCH_KEY))
            {
                searchValue = json.getString(SEARCH_KEY);
            }
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            if (searchValue != null)
            {
                json.add(SEARCH_KEY, searchValue);
            }
            return json.build();
        }
    }
}
