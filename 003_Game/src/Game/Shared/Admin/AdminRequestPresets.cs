/*
 * Preset request with no payload: the JSON constructor ignores its input and toJson returns an
 * empty object.
 */
using System;
using javax.json;
using Game.Shared;

namespace Game.Shared.Admin
{
    public class AdminRequestPresets
    {
        public const String ADMIN_REQUEST_PRESETS = "presets";

        public AdminRequestPresets()
        {
        }

        public AdminRequestPresets(JsonObject json)
        {
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            return json.build();
        }
    }
}
