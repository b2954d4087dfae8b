/*
 * One friend's profile as exchanged in JSON. It holds user id, friend code, optional external
 * account ids, display name, image and message, level, favorite and banned flags, and creation and
 * last-login timestamps. The JSON constructor requires user, friend_code, level and is_favorite,
 * and takes the other keys only when present. toJson(builder) appends every field to a caller's
 * builder so it can be combined with other keys; the parameterless toJson builds a standalone
 * object. Only the favorite flag can change after construction.
 */
using javax.json;

namespace Game.Shared
{
    public class FriendBase
    {
		protected const string USER_ID_KEY = "user";
		protected const string FRIEND_CODE_KEY = "friend_code";
		protected const string FACEBOOK_ID_KEY = "facebook_id";
		protected const string GAMECENTER_ID_KEY = "gamecenter_id";
		protected const string DISPLAY_NAME_KEY = "display_name";
		protected const string DISPLAY_IMAGE_KEY = "display_image";
		protected const string DISPLAY_MESSAGE_KEY = "display_message";
		protected const string LEVEL_KEY = "level";
        protected const string IS_FAVORITE_KEY = "is_favorite";
        protected const string IS_BANNED_KEY = "is_banned";
        protected const string DATE_CREATED = "date_created";
        protected const string LAST_LOGIN = "last_login";

        /// <summary>
        /// An optional string whose key is absent keeps its empty string. Because that isn't null,
        /// toJson still writes the key, with an empty value.
        /// </summary>
        protected string userId = string.Empty;
        protected string friendCode = string.Empty;
        protected string facebookId = string.Empty;
        protected string gamecenterId = string.Empty;
        protected string displayName = string.Empty;
        protected string displayImage = string.Empty;
        protected string displayMessage = string.Empty;
        /// <summary>
        /// Stays 1 only with the parameterless constructor; the JSON constructor always overwrites
        /// it.
        /// </summary>
        protected int level = 1;
        protected bool isFavorite;
        /// <summary>
        /// Both timestamps stay 0 when their keys are absent. They are written back as 0, which
        /// makes them indistinguishable from an explicit 0.
        /// </summary>
        protected long lastLogin;
        protected long dateCreated;
        protected bool isBanned;

        #region Constructors
        public FriendBase()
        {
        }

        /// <summary>
        /// Timestamps go through getJsonNumber().longValue() so values beyond int range are kept.
        /// </summary>
        public FriendBase(JsonObject json)
        {
            this.userId = json.getString(USER_ID_KEY);
            this.friendCode = json.getString(FRIEND_CODE_KEY);

            if (json.containsKey(FACEBOOK_ID_KEY))
                this.facebookId = json.getString(FACEBOOK_ID_KEY);
            if (json.containsKey(GAMECENTER_ID_KEY))
                this.gamecenterId = json.getString(GAMECENTER_ID_KEY);
            if (json.containsKey(DISPLAY_NAME_KEY))
                this.displayName = json.getString(DISPLAY_NAME_KEY);
            if (json.containsKey(DISPLAY_IMAGE_KEY))
                this.displayImage = json.getString(DISPLAY_IMAGE_KEY);
            if (json.containsKey(DISPLAY_MESSAGE_KEY))
                this.displayMessage = json.getString(DISPLAY_MESSAGE_KEY);

            if (json.containsKey(DATE_CREATED))
                dateCreated = json.getJsonNumber(DATE_CREATED).longValue();
            if (json.containsKey(LAST_LOGIN))
                lastLogin = json.getJsonNumber(LAST_LOGIN).longValue();

            this.level = json.getInt(LEVEL_KEY);
            this.isFavorite = json.getBoolean(IS_FAVORITE_KEY);
            // An absent is_banned leaves false.
            if (json.containsKey(IS_BANNED_KEY))
                this.isBanned = json.getBoolean(IS_BANNED_KEY);
        }
        #endregion

        /// <summary>
        /// Mutates and returns the passed builder. is_banned, date_created and last_login are
        /// always written, so a round trip adds them with default values even if the input lacked
        /// them.
        /// </summary>
        public JsonObjectBuilder toJson(JsonObjectBuilder json)
        {
            json.add(USER_ID_KEY, userId);
            json.add(FRIEND_CODE_KEY, friendCode);

            if (facebookId != null)
                json.add(FACEBOOK_ID_KEY, facebookId);
            if (gamecenterId != null)
                json.add(GAMECENTER_ID_KEY, gamecenterId);
            if (displayName != null)
                json.add(DISPLAY_NAME_KEY, displayName);
            if (displayImage != null)
                json.add(DISPLAY_IMAGE_KEY, displayImage);
            if (displayMessage != null)
                json.add(DISPLAY_MESSAGE_KEY, displayMessage);

            json.add(LEVEL_KEY, level);
            json.add(IS_FAVORITE_KEY, isFavorite);
            json.add(DATE_CREATED, dateCreated);
            json.add(LAST_LOGIN, lastLogin);
            json.add(IS_BANNED_KEY, isBanned);

            return json;
        }

        /// <summary>
        /// Builds a fresh builder from the shared JSON factory and finishes it after the fields are
        /// added.
        /// </summary>
        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            return toJson(json).build();
        }

        public string getUserId()
        {
            return userId;
        }

        public string getFriendCode()
        {
            return friendCode;
        }
        public string getFacebookId()
        {
            return facebookId;
        }

        public string getGameCenterId()
        {
            return gamecenterId;
        }

        public string getDisplayName()
        {
            return displayName;
        }

        public string getDisplayImage()
        {
            return displayImage;
        }

        public string getDisplayMessage()
        {
            return displayMessage;
        }

        public int getLevel()
        {
            return level;
        }

        public bool getIsFavorite()
        {
            return isFavorite;
        }

        /// <summary>
        /// The only setter, so favorite status is the one field a caller can change after
        /// construction.
        /// </summary>
        public void setIsFavorite(bool isFav)
        {
            isFavorite = isFav;
        }

        public long getDateCreated()
        {
            return dateCreated;
        }

        public long getLastLogin()
        {
            return lastLogin;
        }

        public bool getIsBanned()
        {
            return isBanned;
        }
	}
}
