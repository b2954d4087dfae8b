/*
 * Admin mail request with no payload: the JSON constructor ignores its input and toJson emits an
 * empty object.
 */
using System;
using javax.json;
using Game.Shared;

namespace Game.Shared.Admin
{
    public class AdminRequestAdminMail
    {
        public const String ADMIN_REQUEST_ADMIN_MAIL = "admin_mail";

        public AdminRequestAdminMail()
        {
        }

        public AdminRequestAdminMail(JsonObject json)
        {
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            return json.build();
        }
    }
}
