//--------------------------------------------------------------------------------
// ResponseAccountCreated.cs
//--------------------------------------------------------------------------------

using javax.json;

namespace Game.Shared
{
    /// <summary>
    /// Response with code 13 that reports a created account through its creation date, user id and
    /// user game id.
    /// </summary>
    public class ResponseAccountCreated : ResponseData
    {
        public const int responseCode = 13;


        // keys produced in toJson()
        public const string RESPONSE_DATE_CREATE_KEY = "date_created";
        public const string RESPONSE_USER_ID_KEY = "user_id";
        public const string RESPONSE_USER_GAME_ID_KEY = "user_game_id";

        ///////////////////////////////////////////////////////////////
        // data members

        public long dateCreated;
        public string userId;
        public string userGameId;

        ///////////////////////////////////////////////////////////////
        // methods

        public override int responseType()
        {
            return responseCode;
        }

        public override void fromJson(JsonObject json)
        {
            // All three fields are read only when date_created is present; otherwise they keep
            // their current values (0 and null on a new object). When it is present, user_id and
            // user_game_id are read without a check of their own.
            if (json.containsKey(RESPONSE_DATE_CREATE_KEY))
            {
                // Read through getJsonNumber and longValue, so values past the int range keep
                // their full long value.
                dateCreated = json.getJsonNumber(RESPONSE_DATE_CREATE_KEY).longValue();
                userId = json.getString(RESPONSE_USER_ID_KEY);
                userGameId = json.getString(RESPONSE_USER_GAME_ID_KEY);
            }
        }

        public override JsonObjectBuilder toJson()
        {
            JsonObjectBuilder result = base.toJson();

            // toJson always writes all three keys, so its output carries date_created and fromJson
            // reads every field back.
            result.add(RESPONSE_DATE_CREATE_KEY, dateCreated);
            result.add(RESPONSE_USER_ID_KEY, userId);
            result.add(RESPONSE_USER_GAME_ID_KEY, userGameId);

            return result;
        }

    }   // class ResponseAccountCreated
}
