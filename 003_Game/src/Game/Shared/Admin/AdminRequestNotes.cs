/*
 * Admin request for one user's notes. The user ID is read only when its key exists and written
 * only when it is not null, so a request without a user round-trips as an empty object.
 */
using System;
using javax.json;
using Game.Shared;

namespace Game.Shared.Admin {
    public class AdminRequestNotes {
        public const String ADMIN_REQUEST_PLAYER_NOTES = "notes";
        protected const String USERID_KEY = "user";

        public String userId;

        public AdminRequestNotes() {
        }

        public AdminRequestNotes(JsonObject json) {
            if (json.containsKey(USERID_KEY)) {
                userId = json.getString(USERID_KEY);
            }
        }

        public JsonObject toJson() {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            if (userId != null) {
                json.add(USERID_KEY, userId);
            }
            return json.build();
        }
    }
}
