/*
 * Two JSON carriers for authentication: AuthSession holds a user ID, and AuthError holds a numeric
 * error code with a message. Each has a constructor from JSON and a toJson that writes the same
 * keys back.
 */
using System;
using Game;
using Game.Shared;
using javax.json;

namespace Game.Shared
{
    public class AuthSession
    {
        protected const String USER_ID_KEY = "user";
        public String userId;

        public AuthSession( String user )
        {
            userId = user;
        }

        public AuthSession( JsonObject json )
        {
            // The user key is read without a containsKey check.
            userId = json.getString( USER_ID_KEY );
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            json.add( USER_ID_KEY, userId );
            return json.build();
        }
    }

    public class AuthError
    {
        protected const String ERROR_ID_KEY = "error";
        protected const String MESSAGE_KEY = "message";

        public const Int32 UNKNOWN_ERROR = 1;
        public const Int32 INVALID_INSTALL_KEY = 2;
        public const Int32 INVALID_ACCOUNT = 3;
        public const Int32 INVALID_FRIEND_CODE = 5;
        public const Int32 MISSING_REQUIRED_DATA = 7;
        public const Int32 ACCOUNT_NOT_FOUND = 8;
        public const Int32 ACCOUNT_TEMP_LOCK = 10;
        public const Int32 TOKEN_EXPIRED = 11;
        public const Int32 INVALID_TOKEN = 12;
        public const Int32 INVALID_CLIENT_VERSION = 13;
        public const Int32 ACCOUNT_BANNED = 14;
        public const Int32 ACCOUNT_CREATED_BUT_AVAILABLE_YET= 15;
        public const int ACCOUNT_LOGGED_ON_OTHER_DEVICE = 16;
        public const int DISPLAY_ERROR_MESSAGE = 17;

        public const int INVALID_DLC_VERSION = 101;
        public const int INCOMPATIBLE_VERSION = 102;

        public Int32 errorId;
        public String message;

        /// <summary>
        /// Leaves errorId at 0, which is none of the listed codes, and message null until they are
        /// set.
        /// </summary>
        public AuthError()
        {
        }

        public AuthError( JsonObject json )
        {
            // Both the error and message keys are read unconditionally, unlike the optional-key
            // readers in the admin request classes.
            errorId = json.getInt( ERROR_ID_KEY );
            message = json.getString( MESSAGE_KEY );
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            // Both fields are always written, so a default-constructed error serializes with
            // errorId 0.
            json.add( ERROR_ID_KEY, errorId );
            json.add( MESSAGE_KEY, message );
            return json.build();
        }
    }
}
