/*
 * Holds a player's profile, session position and ticket counts, and converts them to and from
 * javax.json objects. The JSON constructor fills the fields from a stored object and keeps the
 * field defaults for optional keys that are absent. Three writers produce widening views: a basic
 * subset, a visitor view written into a caller's builder, and a full form that adds the batch
 * time, game id, session device and current response. The full form picks the session device
 * layout by client version, and the constructor reads either layout back. loadPreset overwrites
 * only the level and session position of an existing instance, and one static builder factory
 * serves all the writers.
 */
using System;
using javax.json;

namespace Game.Shared
{
    public class PlayerInfoBase : java.io.Serializable
    {
        /// <summary>
        /// Version tag for Java-style serialization of this class.
        /// </summary>
        private const long serialVersionUID = 1L;

        // Keys for the player's info JSON
        public const string USER_ID_KEY = "user";
        protected const string FRIEND_CODE_KEY = "friend_code";
        protected const string FACEBOOK_ID_KEY = "facebook_id";
        protected const string USERGAME_ID_KEY = "user_game_id";
        protected const string GAMECENTER_ID_KEY = "gamecenter_id";
        protected const string DISPLAY_NAME_KEY = "display_name";
        protected const string DISPLAY_IMAGE_KEY = "display_image";
        protected const string DISPLAY_MESSAGE_KEY = "display_message";
        protected const string LEVEL_KEY = "level";
        protected const string ADMIN_MAIL_ID_KEY = "admin_mail_id";
        protected const string LOADED_SESSION_INDEX_KEY = "loadedSession";
        protected const string LOADED_SEQUENCE_INDEX_KEY = "loadedSequence";
        protected const string CURRENT_RESPONSE_KEY = "current_response";
        protected const string SESSION_DEVICE_KEY = "session_device";
        protected const string DATE_CREATED_KEY = "date_created";
        protected const string LAST_LOGIN_KEY = "last_login";
        protected const string LAST_BATCH_KEY = "last_batch";
        protected const string LAST_SAVE_KEY = "last_save";
        protected const string TUTORIAL_COMPLETE_KEY = "tutorial_complete";
        protected const string STATIC_DATA_VERSION_KEY = "static_data_version";
        protected const string CLIENT_VERSION_KEY = "client_version";
        protected const string AIRSHIP_SHIPPING_TICKET_KEY = "airshipShippingTickets";
        protected const string AIRSHIP_ASSIST_TICKET_KEY = "airshipAssistTickets";
        protected const string SHIPPING_MONTHLY_TICKET_KEY = "shippingMonthlyTickets";
        protected const string ASSIST_MONTHLY_TICKET_KEY = "assistMonthlyTickets";

        /// <summary>
        /// Empty rather than null, so toBasicJson and toVisitorJson can add it without a null
        /// check, as they do for friendCode.
        /// </summary>
        protected string userId = string.Empty;
        protected string friendCode = string.Empty;
        protected string facebookId;
        protected string userGameId = string.Empty;
        protected string gamecenterId;
        protected string displayName;
        protected string displayImage;
        protected string displayMessage;
        /// <summary>
        /// Default used by the parameterless constructor. The JSON constructor always replaces it
        /// from the required level key.
        /// </summary>
        protected int level = 1;
        protected bool tutorialComplete = false;
        /// <summary>
        /// Kept when the JSON has no admin mail key.
        /// </summary>
        protected string adminMailId = "0";

        // Current session
        public int loadedSessionIndex;
        public int loadedSequenceIndex;
        public string currentResponse;

        /// <summary>
        /// Stays null when no device key was read, and toJson then writes no device entry.
        /// </summary>
        public AuthDevice sessionDevice = null;

        protected long dateCreated = 0;
        protected long lastLogin = 0;
        protected long lastBatch = 0;
        protected long lastSave = 0;

        protected long airshipShippingTickets = 0;
        protected long airshipAssistTickets = 0;
        protected long monthlyShippingTickets = 0;
        protected long monthlyAssistTickets = 0;
        protected int staticDataVersion = 0;
        protected int clientVersion = 0;


        /// <summary>
        /// Shared by every instance and returned by GetJsonFactory, so builders made elsewhere come
        /// from the same factory.
        /// </summary>
        private static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

        /// <summary>
        /// Lets subclasses start from the field defaults without any JSON.
        /// </summary>
        protected PlayerInfoBase()
        {
        }

        /// <summary>
        /// The user id, friend code and level keys are read without a containsKey check, so the
        /// JSON must hold all three. Every other key is optional.
        /// </summary>
        public PlayerInfoBase(int dataFormat, JsonObject json)
        {
            if (userId == string.Empty ||
                userId == json.getString(USER_ID_KEY))
            {
                userId = json.getString(USER_ID_KEY);
                friendCode = json.getString(FRIEND_CODE_KEY);
                // An absent key sets userGameId and dateCreated back to their empty values
                // explicitly, not just by leaving the initializer's value in place.
                if (json.containsKey(USERGAME_ID_KEY))
                {
                    userGameId = json.getString(USERGAME_ID_KEY);
                }
                else
                {
                    userGameId = string.Empty;
                }
                if (json.containsKey(DATE_CREATED_KEY))
                {
                    dateCreated = json.getJsonNumber(DATE_CREATED_KEY).longValue();
                }
                else
                {
                    dateCreated = 0;
                }
                // The optional string keys below leave the field null when absent, which makes the
                // writers omit them.
                if (json.containsKey(FACEBOOK_ID_KEY))
                {
                    facebookId = json.getString(FACEBOOK_ID_KEY);
                }
                if (json.containsKey(GAMECENTER_ID_KEY))
                {
                    gamecenterId = json.getString(GAMECENTER_ID_KEY);
                }
                if (json.containsKey(DISPLAY_NAME_KEY))
                {
                    displayName = json.getString(DISPLAY_NAME_KEY);
                }
                if (json.containsKey(DISPLAY_IMAGE_KEY))
                {
                    displayImage = json.getString(DISPLAY_IMAGE_KEY);
                }
                if (json.containsKey(DISPLAY_MESSAGE_KEY))
                {
                    displayMessage = json.getString(DISPLAY_MESSAGE_KEY);
                }

                level = json.getInt(LEVEL_KEY);

                if (json.containsKey(LOADED_SESSION_INDEX_KEY))
                {
                    loadedSessionIndex = json.getInt(LOADED_SESSION_INDEX_KEY);
                }

                if (json.containsKey(LOADED_SEQUENCE_INDEX_KEY))
                {
                    loadedSequenceIndex = json.getInt(LOADED_SEQUENCE_INDEX_KEY);
                }

                // toJson stores the device as a nested object when clientVersion >= 10035 and as
                // JSON text otherwise. The first attempt reads the object form; if that throws,
                // the value is taken as a string and parsed. For example, data saved at client
                // version 10034 holds a string and takes the catch path.
                if (json.containsKey(SESSION_DEVICE_KEY))
                {
                    try
                    {
                        sessionDevice = new AuthDevice(json.getJsonObject(SESSION_DEVICE_KEY));
                    }
                    catch
                    {
                        string jsonString = json.getString(SESSION_DEVICE_KEY);
                        JsonReader jsonReader = JsonReader.createReader(jsonString);
                        sessionDevice = new AuthDevice(jsonReader.readObject());
                    }
                }

                // "[]" is the same placeholder toJson writes when the response is left out, so a
                // missing key and an excluded response read back alike.
                if (json.containsKey(CURRENT_RESPONSE_KEY))
                {
                    currentResponse = json.getString(CURRENT_RESPONSE_KEY);
                }
                else
                {
                    currentResponse = "[]";
                }

                // below init after session
                if (json.containsKey(TUTORIAL_COMPLETE_KEY))
                {
                    tutorialComplete = json.getBoolean(TUTORIAL_COMPLETE_KEY);
                }

                if (json.containsKey(ADMIN_MAIL_ID_KEY))
                {
                    adminMailId = json.getString(ADMIN_MAIL_ID_KEY);
                }

                // Timestamps, counters and versions are read as JSON numbers. An absent key keeps
                // the field's initializer value of 0.
                if (json.containsKey(LAST_LOGIN_KEY))
                {
                    lastLogin = json.getJsonNumber(LAST_LOGIN_KEY).longValue();
                }

                if (json.containsKey(LAST_BATCH_KEY))
                {
                    lastBatch = json.getJsonNumber(LAST_BATCH_KEY).longValue();
                }

                if (json.containsKey(LAST_SAVE_KEY))
                {
                    lastSave = json.getJsonNumber(LAST_SAVE_KEY).longValue();
                }

                if (json.containsKey(STATIC_DATA_VERSION_KEY))
                {
                    staticDataVersion = json.getJsonNumber(STATIC_DATA_VERSION_KEY).intValue();
                }

                if (json.containsKey(CLIENT_VERSION_KEY))
                {
                    clientVersion = json.getJsonNumber(CLIENT_VERSION_KEY).intValue();
                }

                if (json.containsKey(AIRSHIP_SHIPPING_TICKET_KEY))
                {
                    airshipShippingTickets = json.getJsonNumber(AIRSHIP_SHIPPING_TICKET_KEY).longValue();
                }

                if (json.containsKey(AIRSHIP_ASSIST_TICKET_KEY))
                {
                    airshipAssistTickets = json.getJsonNumber(AIRSHIP_ASSIST_TICKET_KEY).longValue();
                }

                if (json.containsKey(SHIPPING_MONTHLY_TICKET_KEY))
                {
                    monthlyShippingTickets = json.getJsonNumber(SHIPPING_MONTHLY_TICKET_KEY).longValue();
                }

                if (json.containsKey(ASSIST_MONTHLY_TICKET_KEY))
                {
                    monthlyAssistTickets = json.getJsonNumber(ASSIST_MONTHLY_TICKET_KEY).longValue();
                }
            }
            else
            {
                // 이전 유저 정보를 읽어들인 경우 레벨 정보만 업데이트
                level = json.getInt(LEVEL_KEY);
            }
        }

        /// <summary>
        /// Gives other code the shared factory used by the writers in this class.
        /// </summary>
        public static JsonBuilderFactory GetJsonFactory()
        {
            return JsonFactory;
        }

        /// <summary>
        /// Builds a new object with identity, display fields, level and the four ticket counts.
        /// Null display fields are left out, so readers must treat those keys as optional. Dates,
        /// session state and versions are not included.
        /// </summary>
        public JsonObject toBasicJson()
        {
            JsonObjectBuilder json = JsonFactory.createObjectBuilder();
            json.add(USER_ID_KEY, userId);
            json.add(FRIEND_CODE_KEY, friendCode);
            if (displayName != null) json.add(DISPLAY_NAME_KEY, displayName);
            if (displayImage != null) json.add(DISPLAY_IMAGE_KEY, displayImage);
            if (displayMessage != null) json.add(DISPLAY_MESSAGE_KEY, displayMessage);
            json.add(LEVEL_KEY, level);
            json.add(AIRSHIP_SHIPPING_TICKET_KEY, airshipShippingTickets);
            json.add(AIRSHIP_ASSIST_TICKET_KEY, airshipAssistTickets);
            json.add(SHIPPING_MONTHLY_TICKET_KEY, monthlyShippingTickets);
            json.add(ASSIST_MONTHLY_TICKET_KEY, monthlyAssistTickets);
            return json.build();
        }

        /// <summary>
        /// Adds to the caller's builder and returns that same builder, so calls can be chained or
        /// another writer can build on it. Null social ids and display fields are omitted. Every
        /// other field here is written, including 0 values, but the last batch time, game id,
        /// session device and current response are not.
        /// </summary>
        public JsonObjectBuilder toVisitorJson(JsonObjectBuilder json)
        {
            json.add(USER_ID_KEY, userId);
            json.add(FRIEND_CODE_KEY, friendCode);
            json.add(DATE_CREATED_KEY, dateCreated);
            if (facebookId != null) json.add(FACEBOOK_ID_KEY, facebookId);
            if (gamecenterId != null) json.add(GAMECENTER_ID_KEY, gamecenterId);
            if (displayName != null) json.add(DISPLAY_NAME_KEY, displayName);
            if (displayImage != null) json.add(DISPLAY_IMAGE_KEY, displayImage);
            if (displayMessage != null) json.add(DISPLAY_MESSAGE_KEY, displayMessage);
            json.add(LEVEL_KEY, level);
            json.add(LOADED_SESSION_INDEX_KEY, loadedSessionIndex);
            json.add(LOADED_SEQUENCE_INDEX_KEY, loadedSequenceIndex);
            json.add(TUTORIAL_COMPLETE_KEY, tutorialComplete);
            json.add(ADMIN_MAIL_ID_KEY, adminMailId);
            json.add(LAST_LOGIN_KEY, lastLogin);
            json.add(LAST_SAVE_KEY, lastSave);
            json.add(STATIC_DATA_VERSION_KEY, staticDataVersion);
            json.add(CLIENT_VERSION_KEY, clientVersion);
            json.add(AIRSHIP_SHIPPING_TICKET_KEY, airshipShippingTickets);
            json.add(AIRSHIP_ASSIST_TICKET_KEY, airshipAssistTickets);
            json.add(SHIPPING_MONTHLY_TICKET_KEY, monthlyShippingTickets);
            json.add(ASSIST_MONTHLY_TICKET_KEY, monthlyAssistTickets);
            return json;
        }

        /// <summary>
        /// Extends the visitor view with the fields the visitor view leaves out. Its output carries
        /// every key the JSON constructor reads, so passing the built object back to that
        /// constructor restores those fields.
        /// </summary>
        public JsonObjectBuilder toJson(JsonObjectBuilder json, bool includeResponse)
        {
            toVisitorJson(json);
            json.add(LAST_BATCH_KEY, lastBatch);
            json.add(USERGAME_ID_KEY, userGameId);
            if (sessionDevice != null)
            {
                // 10035 is the client version at which the device switches from a JSON text string
                // to a nested object. At 10035 or above, sessionDevice.toJson() is added as an
                // object; below it, the object's toString() text is added.
                if (getClientVersion() >= 10035)
                {
                    json.add(SESSION_DEVICE_KEY, sessionDevice.toJson());
                }
                else
                {
                    json.add(SESSION_DEVICE_KEY, sessionDevice.toJson().toString());
                }
            }
            // The response key is always written: with the stored response only when one exists
            // and includeResponse is true, and with "[]" in every other case, such as a null
            // response or includeResponse false.
            if (currentResponse != null && includeResponse == true)
            {
                json.add(CURRENT_RESPONSE_KEY, currentResponse);
            }
            else
            {
                json.add(CURRENT_RESPONSE_KEY, "[]");
            }

            return json;
        }

        /// <summary>
        /// Convenience form that starts a new builder from the shared factory and returns the
        /// finished object.
        /// </summary>
        public JsonObject toJson(bool includeResponse)
        {
            return toJson(JsonFactory.createObjectBuilder(), includeResponse).build();
        }
        /// <summary>
        /// Overwrites the level and session position of an existing player from a preset object,
        /// leaving identity, tickets and timestamps as they are. The level key is required. Missing
        /// index keys keep the current indices, but a missing response key resets currentResponse
        /// to "[]".
        /// </summary>
        public void loadPreset(JsonObject json)
        {
            level = json.getInt(LEVEL_KEY);

            if (json.containsKey(LOADED_SESSION_INDEX_KEY))
            {
                loadedSessionIndex = json.getInt(LOADED_SESSION_INDEX_KEY);
            }
            if (json.containsKey(LOADED_SEQUENCE_INDEX_KEY))
            {
                loadedSequenceIndex = json.getInt(LOADED_SEQUENCE_INDEX_KEY);
            }
            if (json.containsKey(CURRENT_RESPONSE_KEY))
            {
                currentResponse = json.getString(CURRENT_RESPONSE_KEY);
            }
            else
            {
                currentResponse = "[]";
            }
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

        public string getUserGameId()
        {
            return userGameId;
        }

        public string getGameCenterId()
        {
            return gamecenterId;
        }

        /// <summary>
        /// The ids are settable here, but only toVisitorJson and toJson write the Game Center and
        /// Facebook ids; toBasicJson omits them.
        /// </summary>
        public void setGameCenterId(string id)
        {
            gamecenterId = id;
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

        public bool getTutorialComplete()
        {
            return tutorialComplete;
        }

        public int getLevel()
        {
            return level;
        }

        public void setLevel(int l)
        {
            level = l;
        }

        /// <summary>
        /// Changes the identity written by every writer. userGameId has no setter in this class and
        /// comes only from the JSON constructor.
        /// </summary>
        public void setUserId(string id)
        {
            userId = id;
        }

        public void setDisplayName(string name)
        {
            displayName = name;
        }

        public void setFacebookId(string id)
        {
            facebookId = id;
        }

        public void setDisplayMessage(string message)
        {
            displayMessage = message;
        }

        public void setDisplayImage(string image)
        {
            displayImage = image;
        }

        public void setTutorialComplete(bool complete)
        {
            tutorialComplete = complete;
        }

        /// <summary>
        /// The ticket setters store the value as given, with no range check, so negative counts are
        /// written out unchanged.
        /// </summary>
        public void setAirshipShippingTickets(long value)
        {
            airshipShippingTickets = value;
        }

        public void setAirshipAssistTickets(long value)
        {
            airshipAssistTickets = value;
        }

        public void setMonthlyShippingTickets(long value)
        {
            monthlyShippingTickets = value;
        }

        public void setMonthlyAssistTickets(long value)
        {
            monthlyAssistTickets = value;
        }

        public long getDateCreated()
        {
            return dateCreated;
        }

        /// <summary>
        /// This class assigns lastLogin and lastSave only in the JSON constructor. toVisitorJson
        /// and toJson write them back, toBasicJson does not.
        /// </summary>
        public long getLastLogin()
        {
            return lastLogin;
        }

        public long getLastBatch()
        {
            return lastBatch;
        }

        /// <summary>
        /// The last batch time is written only by the full toJson form, not by the visitor or basic
        /// views.
        /// </summary>
        public void setLastBatch(long batchTime)
        {
            lastBatch = batchTime;
        }

        public long getLastSave()
        {
            return lastSave;
        }

        /// <summary>
        /// Returns the value just assigned, so the caller can set and use it in one expression.
        /// </summary>
        public int setStaticDataVersion(int staticDataVersion)
        {
            return this.staticDataVersion = staticDataVersion;
        }

        /// <summary>
        /// Besides being stored, this value decides the session device layout that toJson writes.
        /// </summary>
        public int setClientVersion(int clientVersion)
        {
            return this.clientVersion = clientVersion;
        }

        public int getStaticDataVersion()
        {
            return staticDataVersion;
        }

        public int getClientVersion()
        {
            return clientVersion;
        }

        public long getAirshipShippingTickets()
        {
            return airshipShippingTickets;
        }

        public long getAirshipAssistTickets()
        {
            return airshipAssistTickets;
        }

        public long getMonthlyShippingTickets()
        {
            return monthlyShippingTickets;
        }

        public long getMonthlyAssistTickets()
        {
            return monthlyAssistTickets;
        }
    }
}
