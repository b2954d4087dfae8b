/*
 * Keeps a local store of login credentials and the game accounts they belong to, reads and writes
 * it, and provides the URL building and response checks used when talking to an auth server.
 * initialize records the prefix and game id, registers the accounts file system, and loads the
 * store. Loading tries the accounts file first, then secure storage, and then the legacy account
 * info from GameServerState. It saves the result back to both the file and secure storage. Each
 * LoginMethodInfo has an integer id, UserGameInfo.loginIds points at those ids, and
 * selectedLoginMethod names the current one or holds -1. The nested LoginMethod subclasses report,
 * per login type, whether credentials are ready and what the player id and password are.
 */
using System;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Localization;
using Game;
using UnityCommon;
using UnityCommon.Util;
using HTTP;

/// <summary>
/// The store lives as instance state on the singleton, so nested login method classes such as
/// AnonymousLoginMethod reach it through OldSOLVEDEXAuth.Instance and need initialize to have run
/// first.
/// </summary>
public class OldSOLVEDEXAuth : UnityCommon.Singleton.SingletonBehaviour<OldSOLVEDEXAuth>
{
    // Recommended reattempt count to bring up error screen (if reattempts failed)
    public const int REATTEMPTS_BEFORE_TIMEOUT = 3;

    // Metric reporter for analytics
    public delegate void SendMetric(string eventName, params string[] kvp);
    /// <summary>
    /// May be null; each call site in loadCredentials checks it before invoking, so metrics are
    /// simply dropped when no reporter is attached.
    /// </summary>
    public SendMetric SendMetricEvent;

    // Request management
    private List<SOLVEDEXWebRequest> requests;

    // Auth parameters
    private int gameId;
    /// <summary>
    /// Assigned in initialize only after the stored credentials have been loaded and saved once.
    /// </summary>
    protected string authAddress = string.Empty;
    /// <summary>
    /// Sent to the server as the auth_version query parameter when GenerateURLWithParams includes
    /// device info.
    /// </summary>
    private const string AUTH_VERSION = "2.0.0";

    // Stored in the Persistent data storage
    private string accountPrefix;
    /// <summary>
    /// Name of the virtual file system registered in setupFileSystem; loadCredentials and
    /// saveCrentials read and write ACCOUNTS_FILE through it.
    /// </summary>
    private const string ACCOUNTS_FS = "accounts";
    private const string ACCOUNTS_FILE = "account";
    /// <summary>
    /// The prefix only affects the secure storage key, not the file name. For example, prefix "abc"
    /// gives "abc_account", while a null or empty prefix gives plain "account".
    /// </summary>
    private string ACCOUNTS_KEY {
        get { return string.IsNullOrEmpty(accountPrefix)?ACCOUNTS_FILE:string.Format("{0}_{1}", accountPrefix, ACCOUNTS_FILE);}
    }

    // Used for JSON storage
    protected const string LOGIN_METHODS_KEY = "loginMethods";
    /// <summary>
    /// These keys name the top-level fields of the accounts JSON that saveCrentials writes and
    /// loadCredentials reads back, so changing one orphans data already saved under the old key.
    /// </summary>
    protected const string USER_GAME_IDS_KEY = "userGameIds";
    protected const string SELECTED_LOGIN_METHOD_KEY = "selectedLoginMethod";
    protected const string LAST_USED_EMAIL_KEY = "lastUsedEmail";

    // Saved auth data
    private List<LoginMethodInfo> loginMethods; // All Login methods used
    /// <summary>
    /// Each entry links to login records by id through its loginIds list, not by holding the
    /// records themselves.
    /// </summary>
    private List<UserGameInfo> userGameIds; // All UserGameIds used
    /// <summary>
    /// Holds a LoginMethodInfo id, or -1 for no selection; initialize sets -1 before loading so a
    /// store with no saved selection starts with none.
    /// </summary>
    private int selectedLoginMethod; // The login method used to login
    private string lastUsedEmail = string.Empty; // the last email login used so the login screen can prepopulate the email entry field

    #region Enums
    /// <summary>
    /// The local file stores members of this enum by name through ToString, for example
    /// "GAME_CENTER", so renaming a member changes what is written and what saved data must
    /// contain.
    /// </summary>
    public enum LoginTypeEnum
    {
        UNKNOWN,
        ANONYMOUS,
        GAME_CENTER,
        GOOGLE_PLAY,
        AMAZON,
        EMAIL
    };
    
    /// <summary>
    /// Codes up to 27 are read from the numeric "error" field of a server reply by
    /// AuthResponse.addError. AUTH_HTTP_ERROR is set locally by handleError when no usable reply
    /// arrived, and UNKNOWN_ERROR is the fallback for a null reply or an unmapped number.
    /// </summary>
    public enum AuthError
    {
        AUTH_ERROR_USERNAME                 = (1),
        AUTH_ERROR_PASSWORD                 = (2),
        AUTH_ERROR_INVALID_TYPE             = (3),
        AUTH_ERROR_MISSING_DATA             = (4),
        AUTH_ERROR_LOGIN_FAILED             = (5),
        ERROR_BAD_USERNAME_MATCH            = (6),
        ERROR_BAD_PASSWORD_MATCH            = (7),
        ERROR_LOGIN_ALREADY_EXISTS          = (8),
        ERROR_BAD_EMAIL_ADDRESS             = (9),
        AUTH_ACCOUNT_UNVERIFIED             = (10),
        ERROR_GAME_SERVER_NOT_FOUND         = (11),
        EMAIL_ADDRESS_NOT_FOUND             = (12),
        CONNECTION_ERROR                    = (13),
        SERVER_MESSAGE                      = (14),
        BIND_ERROR_LOGIN_ALREADY_BOUND      = (15),
        BIND_ERROR_TYPE_ALREADY_BOUND       = (16),
        AUTH_ERROR_FACEBOOK_AUTH_FAILED     = (17),
        FRIEND_ALREADY_EXISTS               = (18),
        FRIEND_ACCOUNT_NOT_FOUND            = (19),
        GENERAL_ERROR                       = (20),
        CLIENT_MIN_VERSION_ERROR            = (21),
        ERROR_EMAIL_BOUNCE                  = (22),
        ERROR_EMAIL_MAX_FAILS               = (23),
        AUTH_ERROR_GAMECENTER_AUTH_FAILED   = (24),
        BIND_ERROR_GAME_CONFLICT            = (25),
        AUTH_ERROR_GOOGLEPLAY_AUTH_FAILED   = (26),
        AUTH_ERROR_AMAZON_AUTH_FAILED       = (27),

        AUTH_HTTP_ERROR                     = (500),
        UNKNOWN_ERROR                       = (999),

        OK                                  = (2000),
        LOGIN_METHOD_DISABLED               = (2001),
        LOGIN_METHOD_DOESNT_EXIST           = (2002),
        LOGIN_METHOD_NOT_AUTHENTICATED      = (2003),
        LOGIN_METHOD_NO_ACCOUNTS            = (2004)
    };
    
    /// <summary>
    /// The explicit 5 leaves 4 without a member and shifts the rest: CREATE_GOOGLEPLAY is 6,
    /// CREATE_AMAZON 7, CREATE_EMAIL 8, REQUEST_EMAIL 9 and NUM_TYPES 10.
    /// </summary>
    public enum RequestType
    {
        CREATE_ANON,
        TOKEN,
        CREATE_GAMECENTER,
        BIND_LOGIN,
        EXISTING_ACCOUNTS = 5,
        CREATE_GOOGLEPLAY,
	    CREATE_AMAZON,
        CREATE_EMAIL,
        REQUEST_EMAIL,
        NUM_TYPES
    }
    #endregion Enums

    #region Static Classes and Functions
    /// <summary>
    /// Short type strings used in legacy account data and in the auth client JSON, with conversions
    /// to and from LoginTypeEnum.
    /// </summary>
    public static class LoginType
    {
        public const string ANONYMOUS = "anon";
        public const string GAME_CENTER = "gc";
        public const string GOOGLE_PLAY = "gp";
        public const string AMAZON = "amazon";
        public const string EMAIL = "email";

        /// <summary>
        /// Uses the culture-aware string CompareTo, so only an equal string matches. For example,
        /// "gp" gives GOOGLE_PLAY and "Gp" gives UNKNOWN, and a null argument throws before any
        /// comparison.
        /// </summary>
        public static LoginTypeEnum ConvertToLoginTypeEnum(string loginType)
        {
            if (loginType.CompareTo(ANONYMOUS) == 0)
            {
                return LoginTypeEnum.ANONYMOUS;
            }
            else if (loginType.CompareTo(GAME_CENTER) == 0)
            {
                return LoginTypeEnum.GAME_CENTER;
            }
            else if (loginType.CompareTo(GOOGLE_PLAY) == 0)
            {
                return LoginTypeEnum.GOOGLE_PLAY;
            }
            else if (loginType.CompareTo(AMAZON) == 0)
            {
                return LoginTypeEnum.AMAZON;
            }
            else if (loginType.CompareTo(EMAIL) == 0)
            {
                return LoginTypeEnum.EMAIL;
            }
            return LoginTypeEnum.UNKNOWN;
        }

        /// <summary>
        /// UNKNOWN and any other unlisted value become "Unknown", which ConvertToLoginTypeEnum maps
        /// back to UNKNOWN because it matches none of the constants.
        /// </summary>
        public static string ConvertLoginTypeEnumToLoginType(LoginTypeEnum loginType)
        {
            switch (loginType)
            {
                case LoginTypeEnum.ANONYMOUS:
                    return ANONYMOUS;
                case LoginTypeEnum.GAME_CENTER:
                    return GAME_CENTER;
                case LoginTypeEnum.GOOGLE_PLAY:
                    return GOOGLE_PLAY;
                case LoginTypeEnum.AMAZON:
                    return AMAZON;
                case LoginTypeEnum.EMAIL:
                    return EMAIL;
            }
            return "Unknown";
        }
    }

    /// <summary>
    /// Only the EMAIL case uses username and password; the other types take their credentials from
    /// elsewhere, and UNKNOWN yields null, which callers must handle.
    /// </summary>
    public static LoginMethod GetLoginMethod(OldSOLVEDEXAuth.LoginTypeEnum loginType, string username = null, string password = null)
    {
        switch(loginType)
        {
            case LoginTypeEnum.ANONYMOUS:
                return new AnonymousLoginMethod();
            case LoginTypeEnum.GAME_CENTER:
                return new GameCenterLoginMethod();
            case LoginTypeEnum.GOOGLE_PLAY:
                return new GooglePlayLoginMethod();
            case LoginTypeEnum.AMAZON:
                return new AmazonLoginMethod();
            case LoginTypeEnum.EMAIL:
                return new EmailLoginMethod(username, password);
        }
        return null;
    }
    #endregion Static Classes and Functions

    #region Response Objects
    /// <summary>
    /// Built by handleError and handed to the caller's callback. The data field is null for
    /// transport failures and holds the decoded server JSON when the server rejected the request.
    /// </summary>
    public class AuthResponse
    {
        public AuthError error;
        public string errorMessage;
        public IWebRequest request;
        public RequestType requestType;
        public Hashtable data;

        public AuthResponse(RequestType requestType, IWebRequest request, Hashtable data)
        {
            this.requestType = requestType;
            this.request = request;
            this.data = data;
        }

        /// <summary>
        /// A non-null reply takes its code from "error" and its text from "message", with
        /// UNKNOWN_ERROR passed as the fallback for numbers that have no member. A missing "error"
        /// key converts to 0 through Convert.ToInt32, and a null reply yields UNKNOWN_ERROR with a
        /// fixed message.
        /// </summary>
        public void addError(Hashtable data)
        {
            if (data != null)
            {
                error = Utils.GetEnumFromInt<AuthError>(Convert.ToInt32(data["error"]), AuthError.UNKNOWN_ERROR);
                errorMessage = (string)data["message"];
            }
            else
            {
                error = AuthError.UNKNOWN_ERROR;
                errorMessage = "Unknown error";
            }
        }
    }
    #endregion Response Objects

    #region LoginMethodInfo
    /// <summary>
    /// One stored credential, such as the anonymous account's generated username and password or an
    /// email login. Game accounts refer to it through its id.
    /// </summary>
    public class LoginMethodInfo
    {
        protected const string ID_KEY = "id";
        protected const string TYPE_KEY = "type";
        protected const string USERNAME_KEY = "username";
        protected const string PASSWORD_KEY = "password";

        public int id;
        public LoginTypeEnum type;
        public string username;
        public string password;

        /// <summary>
        /// The private parameterless constructor exists so FromJsonObject can fill the fields one
        /// by one.
        /// </summary>
        private LoginMethodInfo() { }
        public LoginMethodInfo(int id, LoginTypeEnum type, string username, string password)
        {
            this.id = id;
            this.type = type;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Writes the type as the enum name, for example "EMAIL", whereas toAuthClientJsonObject
        /// writes the short form "email" for the same record.
        /// </summary>
        public Hashtable toJsonObject()
        {
            Hashtable json = new Hashtable();
            json[ID_KEY] = id;
            json[TYPE_KEY] = type.ToString();
            json[USERNAME_KEY] = username;
            json[PASSWORD_KEY] = password;
            return json;
        }

        /// <summary>
        /// A missing id becomes 0 through Convert.ToInt32(null), and a missing username or password
        /// stays null. Null usernames later break the Equals calls in the lookup methods.
        /// </summary>
        public static LoginMethodInfo FromJsonObject(Hashtable json)
        {
            LoginMethodInfo loginMethodInfo = new LoginMethodInfo();
            loginMethodInfo.id = Convert.ToInt32(json[ID_KEY]);
            loginMethodInfo.type = Utils.GetEnumFromString<LoginTypeEnum>((string)json[TYPE_KEY]);
            loginMethodInfo.username = (string)json[USERNAME_KEY];
            loginMethodInfo.password = (string)json[PASSWORD_KEY];
            return loginMethodInfo;
        }

        // Used as a format that the Auth Client can read
        public Hashtable toAuthClientJsonObject()
        {
            Hashtable json = new Hashtable();
            json[ID_KEY] = id;
            json[USERNAME_KEY] = username;
            json[PASSWORD_KEY] = password;
            json[TYPE_KEY] = LoginType.ConvertLoginTypeEnumToLoginType(type);
            return json;
        }
    }
    #endregion LoginMethodInfo
    #region UserGameInfo
    /// <summary>
    /// One game account on the server: its id, its session token, the ids of the login records
    /// bound to it, and the last device snapshot stored with it.
    /// </summary>
    public class UserGameInfo
    {
        protected const string USER_GAME_ID_KEY = "userGameId";
        protected const string TOKEN_KEY = "token";
        protected const string LOGIN_IDS_KEY = "loginIds";
        protected const string DEVICE_INFO_KEY = "deviceInfo";

        public string userGameId;
        public string token;
        public List<int> loginIds;
        public DeviceInfo deviceInfo;

        private UserGameInfo() { }
        public UserGameInfo(string userGameId, string token)
        {
            this.userGameId = userGameId;
            this.token = token;
        }

        /// <summary>
        /// Creates the list on first use and ignores repeats, so adding id 3 twice leaves a single
        /// 3.
        /// </summary>
        public void addLoginId(int loginId)
        {
            if (loginIds == null)
            {
                loginIds = new List<int>();
            }
            if (!loginIds.Contains(loginId))
            {
                loginIds.Add(loginId);
            }
        }

        /// <summary>
        /// A null loginIds list is written as an empty array, and the deviceInfo key is left out
        /// entirely when there is no snapshot.
        /// </summary>
        public Hashtable toJsonObject()
        {
            Hashtable json = new Hashtable();
            json[USER_GAME_ID_KEY] = userGameId;
            json[TOKEN_KEY] = token;
            ArrayList loginArray = new ArrayList();
            for (int i = 0; loginIds != null && i < loginIds.Count; i++)
            {
                loginArray.Add(loginIds[i]);
            }
            json[LOGIN_IDS_KEY] = loginArray;

            if (deviceInfo != null)
            {
                json[DEVICE_INFO_KEY] = deviceInfo.toJsonObject();
            }

            return json;
        }

        /// <summary>
        /// The loginIds key must hold an array, because its Count is read without a null check,
        /// while deviceInfo is optional and only parsed when present.
        /// </summary>
        public static UserGameInfo FromJsonObject(Hashtable json)
        {
            UserGameInfo userGameInfo = new UserGameInfo();
            userGameInfo.userGameId = (string)json[USER_GAME_ID_KEY];
            userGameInfo.token = (string)json[TOKEN_KEY];
            userGameInfo.loginIds = new List<int>();
            ArrayList loginArray = (ArrayList)json[LOGIN_IDS_KEY];
            for (int i = 0; i < loginArray.Count; i++)
            {
                userGameInfo.loginIds.Add(Convert.ToInt32(loginArray[i]));
            }
            if (json.ContainsKey(DEVICE_INFO_KEY))
            {
                userGameInfo.deviceInfo = DeviceInfo.FromJsonObject((Hashtable)json[DEVICE_INFO_KEY]);
            }
            return userGameInfo;
        }

        // Used as a format that the Auth Client can read
        public Hashtable toAuthClientJsonObject()
        {
            Hashtable json = new Hashtable();
            json["acountId"] = "UNKNOWN";
            ArrayList gameIdArray = new ArrayList();
            gameIdArray.Add(userGameId);
            json[USER_GAME_IDS_KEY] = gameIdArray;
            ArrayList loginArray = new ArrayList();
            for (int i = 0; loginIds != null && i < loginIds.Count; i++)
            {
                loginArray.Add(loginIds[i]);
            }
            json[LOGIN_IDS_KEY] = loginArray;

            if (deviceInfo != null)
            {
                json[DEVICE_INFO_KEY] = deviceInfo.toJsonObject();
            }
            return json;
        }
    }
    #endregion UserGameInfo

    #region DeviceInfo
    /// <summary>
    /// Snapshot of device id, advertising id and OS version that needDeviceInfoUpdate compares with
    /// the current values reported by Device.
    /// </summary>
    public class DeviceInfo
    {
        protected const string DEVICE_ID_KEY = "deviceId";
        protected const string ADVERTISING_ID_KEY = "advertisingId";
        protected const string OS_VERSION_KEY = "osVersion";

        public string deviceId;
        public string advertisingId;
        public string osVersion;

        private DeviceInfo() { }
        public DeviceInfo(string deviceId, string advertisingId, string osVersion)
        {
            this.deviceId = deviceId;
            this.advertisingId = advertisingId;
            this.osVersion = osVersion;
        }

        public Hashtable toJsonObject()
        {
            Hashtable json = new Hashtable();
            json[DEVICE_ID_KEY] = deviceId;
            json[ADVERTISING_ID_KEY] = advertisingId;
            json[OS_VERSION_KEY] = osVersion;
            return json;
        }

        /// <summary>
        /// Each field is read only if its key exists, so absent keys leave that field null.
        /// </summary>
        public static DeviceInfo FromJsonObject(Hashtable json)
        {
            DeviceInfo deviceInfo = new DeviceInfo();
            if (json.ContainsKey(DEVICE_ID_KEY))
            {
                deviceInfo.deviceId = (string)json[DEVICE_ID_KEY];
            }
            if (json.ContainsKey(ADVERTISING_ID_KEY))
            {
                deviceInfo.advertisingId = (string)json[ADVERTISING_ID_KEY];
            }
            if (json.ContainsKey(OS_VERSION_KEY))
            {
                deviceInfo.osVersion = (string)json[OS_VERSION_KEY];
            }
            return deviceInfo;
        }
    }
    #endregion DeviceInfo

    #region Default login methods

    /// <summary>
    /// Created on first read of DefaultLoginMethod and then shared by every caller for the life of
    /// the process.
    /// </summary>
    private static LoginMethod defaultLoginMethod = null;

    public static LoginMethod DefaultLoginMethod
    {
        get
        {
            if (defaultLoginMethod == null)
            {
                defaultLoginMethod = new GooglePlayLoginMethod();
            }
            return defaultLoginMethod;
        }
    }

    /// <summary>
    /// Every status check returns false and the credential calls do nothing, so a flow that asks
    /// isEnabled or hasAuthCredentials never proceeds with this type.
    /// </summary>
    public class AmazonLoginMethod : LoginMethod
    {
        public AmazonLoginMethod() { }

        public override string getAuthFailedString()
        {
            return "SOLVEDEX_AUTH_ERROR_AMAZON";
        }

        public override bool isEnabled()
        {
            return false;
        }

        public override bool isVerified()
        {
            return false;
        }

        public override bool hasRecievedAuthResponse()
        {
            return false;
        }

        public override bool hasAuthCredentials()
        {
            return false;
        }

        public override bool isWaitingForAuthCredentials()
        {
            return false;
        }

        public override void requestAuthCredentials()
        {
        }

        public override void clearAuthCredentials()
        {
        }

        public override string playerId()
        {
            return string.Empty;
        }

        public override string password()
        {
            return string.Empty;
        }

        public override string type()
        {
            return OldSOLVEDEXAuth.LoginType.AMAZON;
        }

        public override OldSOLVEDEXAuth.LoginTypeEnum loginType()
        {
            return LoginType();
        }

        public static OldSOLVEDEXAuth.LoginTypeEnum LoginType()
        {
            return OldSOLVEDEXAuth.LoginTypeEnum.AMAZON;
        }

        public override void verify(bool askForCredentials)
        {
            // Do nothing
        }
    }

    /// <summary>
    /// Needs no external sign-in, so every readiness check passes. The username and password come
    /// from the first stored ANONYMOUS record.
    /// </summary>
    public class AnonymousLoginMethod : LoginMethod
    {
        public AnonymousLoginMethod() { }

        public override bool isEnabled()
        {
            return true;
        }

        public override bool isVerified()
        {
            return true;
        }

        public override bool hasRecievedAuthResponse()
        {
            return true;
        }

        public override bool hasAuthCredentials()
        {
            return true; // no credentials for anon
        }

        public override bool isWaitingForAuthCredentials()
        {
            return false;
        }

        public override void requestAuthCredentials()
        {
        }

        public override void clearAuthCredentials()
        {
        }

        public override string playerId()
        {
            // Reads through the singleton, so it needs initialize to have loaded loginMethods. It
            // returns null when no anonymous record is stored yet.
            LoginMethodInfo loginMethod = OldSOLVEDEXAuth.Instance.getAnonymousLogin();
            return loginMethod == null ? null : loginMethod.username;
        }

        public override string password()
        {
            LoginMethodInfo loginMethod = OldSOLVEDEXAuth.Instance.getAnonymousLogin();
            return loginMethod == null ? null : loginMethod.password;
        }

        public override string type()
        {
            return OldSOLVEDEXAuth.LoginType.ANONYMOUS;
        }

        public override OldSOLVEDEXAuth.LoginTypeEnum loginType()
        {
            return LoginType();
        }

        public static OldSOLVEDEXAuth.LoginTypeEnum LoginType()
        {
            return OldSOLVEDEXAuth.LoginTypeEnum.ANONYMOUS;
        }

        public override void verify(bool askForCredentials)
        {
            // Do nothing
        }
    }

    /// <summary>
    /// Reports itself as not enabled through isEnabled, yet passes the other checks and returns
    /// exactly the email and password given to its constructor.
    /// </summary>
    public class EmailLoginMethod : LoginMethod
    {
        protected string email_;
        protected string password_;

        public EmailLoginMethod(string email, string password)
        {
            email_ = email;
            password_ = password;
        }

        public override bool isEnabled()
        {
            return false;
        }

        public override bool isVerified()
        {
            return true;
        }

        public override bool hasRecievedAuthResponse()
        {
            return true;
        }

        public override bool hasAuthCredentials()
        {
            return true;
        }

        public override bool isWaitingForAuthCredentials()
        {
            return false;
        }

        public override void requestAuthCredentials()
        {
        }

        public override void clearAuthCredentials()
        {
        }

        public override string playerId()
        {
            return email_;
        }

        public override string password()
        {
            return password_;
        }

        public override string type()
        {
            return OldSOLVEDEXAuth.LoginType.EMAIL;
        }

        public override OldSOLVEDEXAuth.LoginTypeEnum loginType()
        {
            return LoginType();
        }

        public static OldSOLVEDEXAuth.LoginTypeEnum LoginType()
        {
            return OldSOLVEDEXAuth.LoginTypeEnum.EMAIL;
        }

        public override void verify(bool askForCredentials)
        {
            // Do nothing
        }
    }

    /// <summary>
    /// Each check and credential call forwards to GCManager, so readiness tracks that object's
    /// state, and clearAuthCredentials resets its stored signature to null.
    /// </summary>
    public class GameCenterLoginMethod : LoginMethod
    {
        public GameCenterLoginMethod() { }

        public override string getAuthFailedString()
        {
            return "SOLVEDEX_AUTH_ERROR_GAMECENTER";
        }

        public override bool isEnabled()
        {
            return GCManager.GameCenterEnabled();
        }

        public override bool isVerified()
        {
            return GCManager.isAuthenticated();
        }

        public override bool hasRecievedAuthResponse()
        {
            return GCManager.hasRecievedGameCenterAuthResponse();
        }

        public override bool hasAuthCredentials()
        {
            return GCManager.hasGameCenterSignature();
        }

        public override bool isWaitingForAuthCredentials()
        {
            return GCManager.isWaitingForSignature();
        }

        public override void requestAuthCredentials()
        {
            GCManager.requestSignature();
        }

        public override void clearAuthCredentials()
        {
            GCManager.setGameCenterSignature(null);
        }

        public override string playerId()
        {
            return GCManager.playerIdentifier();
        }

        /// <summary>
        /// The password is the JSON built by GetGameCenterPassword from the signature dictionary
        /// and the bundle id. The signature must therefore be present, which hasAuthCredentials
        /// reports.
        /// </summary>
        public override string password()
        {
            Dictionary<string, string> gcSignatureData = GCManager.GameCenterSignature();

            return GetGameCenterPassword(GCManager.BundleId(), gcSignatureData, GCManager.playerIdentifier());
        }

        public override string type()
        {
            return OldSOLVEDEXAuth.LoginType.GAME_CENTER;
        }

        public override OldSOLVEDEXAuth.LoginTypeEnum loginType()
        {
            return LoginType();
        }

        public static OldSOLVEDEXAuth.LoginTypeEnum LoginType()
        {
            return OldSOLVEDEXAuth.LoginTypeEnum.GAME_CENTER;
        }

        public override void verify(bool askForCredentials)
        {
            GCManager.forceLogin(askForCredentials);
        }
    }

    /// <summary>
    /// Reports enabled, but every credential check returns false and the credential accessors
    /// return empty strings, so this class never supplies credentials itself.
    /// </summary>
    public class GooglePlayLoginMethod : LoginMethod
    {
        public GooglePlayLoginMethod() { }

        public override string getAuthFailedString()
        {
            return "SOLVEDEX_AUTH_ERROR_GOOGLEPLAY";
        }

        public override bool isEnabled()
        {
            // GPG is always enabled because a user can continue to use GPG login even when not connected to auth
            return true;
        }

        public override bool isVerified()
        {
            return false; // GPG manager no longer checks login state until we login on auth
        }

        public override bool hasRecievedAuthResponse()
        {
            return false; // GPG manager no longer checks login state until we login on auth
        }

        public override bool hasAuthCredentials()
        {
            return false; // hashAuth is handled in the GPG class.  
                          // If we try to call it from here,
                          // we change the state of the GPG.
        }

        public override bool isWaitingForAuthCredentials()
        {
            return false;
        }

        public override void requestAuthCredentials()
        {
            // hasAuthCredentials() returns false,
            //   so authentication flow shouldn't get this far. 
        }

        public override void clearAuthCredentials()
        {
            // hasAuthCredentials() returns false,
            //   so authentication flow shouldn't get this far. 
        }

        public override string playerId()
        {
            // hasAuthCredentials() returns false,
            //   so authentication flow shouldn't get this far. 
            return string.Empty;
        }

        public override string password()
        {
            // hasAuthCredentials() returns false,
            //   so authentication flow shouldn't get this far. 
            return string.Empty; ;
        }

        public override string type()
        {
            return OldSOLVEDEXAuth.LoginType.GOOGLE_PLAY;
        }

        public override OldSOLVEDEXAuth.LoginTypeEnum loginType()
        {
            return LoginType();
        }

        public static OldSOLVEDEXAuth.LoginTypeEnum LoginType()
        {
            return OldSOLVEDEXAuth.LoginTypeEnum.GOOGLE_PLAY;
        }

        public override void verify(bool askForCredentials)
        {
        }

        /// <summary>
        /// Replaces the base logout with an empty body, so logging out through this method does
        /// nothing here.
        /// </summary>
        public override void logout()
        {
        }
    }
    #endregion Default login methods

    #region LoginMethod
    // Login Method class
    public abstract class LoginMethod
    {
        protected LoginMethod() { }

        /// <summary>
        /// The contract each login type fills: availability and verification checks, a credential
        /// request that may be pending, the player id and password to send, and the type in both
        /// string and enum form.
        /// </summary>
        public abstract bool isEnabled();
        public abstract bool isVerified();
        public abstract bool hasRecievedAuthResponse();
        public abstract bool hasAuthCredentials();
        public abstract bool isWaitingForAuthCredentials();
        public abstract void requestAuthCredentials();
        public abstract void clearAuthCredentials();
        public abstract string playerId();
        public abstract string password();
        public abstract string type();
        public abstract LoginTypeEnum loginType();
        public abstract void verify(bool askForCredentials);

        /// <summary>
        /// Scans every type in every loaded assembly for a concrete LoginMethod subclass, tries the
        /// parameterless constructor, and returns the first instance whose loginType equals
        /// info.type. A type without that constructor, such as EmailLoginMethod, throws there, and
        /// the catch retries with info.username and info.password. If nothing matches, the result
        /// is null.
        /// </summary>
        public static LoginMethod GetLoginMethod(LoginMethodInfo info)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                Type[] types = assembly.GetTypes();
                foreach (Type class_ in types)
                {
                    if (class_.IsSubclassOf(typeof(LoginMethod)) && !class_.IsAbstract)
                    {
                        try
                        {
                            LoginMethod loginMethod = System.Activator.CreateInstance(class_) as LoginMethod;
                            if (loginMethod.loginType() == info.type)
                            {
                                return loginMethod;
                            }
                        }
                        catch
                        {
                            LoginMethod loginMethod = System.Activator.CreateInstance(class_, new object[] { info.username, info.password }) as LoginMethod;
                            if (loginMethod.loginType() == info.type)
                            {
                                return loginMethod;
                            }
                        }
                    }
                }
            }
            return null;
        }

        // The specific error message that should appear in the login error dialog
        public virtual string getAuthFailedString()
        {
            return "SOLVEDEX_AUTH_ERROR";
        }

        public virtual void logout()
        {
        }
    }
    #endregion LoginMethod

    #region LastLoggedIn
    /// <summary>
    /// Pairs the login record used with the game account it reached, so the isLoggedIn checks can
    /// compare either side.
    /// </summary>
    public class LastLoggedIn
    {
        public LoginMethodInfo login;
        public UserGameInfo user;

        public LastLoggedIn(LoginMethodInfo login, UserGameInfo user)
        {
            this.login = login;
            this.user = user;
        }
    }
    #endregion LastLoggedIn

    #region GetLoginInfo
    /// <summary>
    /// Returns a new list each call, skipping null entries. Before initialize has loaded the store
    /// it returns an empty list.
    /// </summary>
    public System.Collections.Generic.List<string> getUserGameIds()
    {
        System.Collections.Generic.List<string> userGameIds = new System.Collections.Generic.List<string>();
        if (this.userGameIds != null)
        {
            foreach (UserGameInfo userGame in this.userGameIds)
            {
                if (userGame != null)
                {
                    userGameIds.Add(userGame.userGameId);
                }
            }
        }

        return userGameIds;
    }
    #endregion GetLoginInfo

    #region Google Play Automatic Logout

    private void GooglePlayAuthChange()
    {
        // No longer check googleplaygames
    }

    #endregion Google Play Automatic Logout

    #region Last Logged In Tracking
    /// <summary>
    /// Nothing in this class assigns it, so it stays null, and every login check is false, until
    /// other code sets it.
    /// </summary>
    public LastLoggedIn lastLoggedIn { get; set; }

    public bool IsLoggedIn
    {
        get
        {
            // Being logged in requires a non-empty token on the stored user, not just a
            // LastLoggedIn object, and assumes user itself is non-null once one is set.
            return lastLoggedIn != null && !string.IsNullOrEmpty(lastLoggedIn.user.token);
        }
    }

    public bool isLoggedIn(UserGameInfo user)
    {
        // Compares game accounts by userGameId only, so two UserGameInfo objects with the same id
        // count as the same account.
        return lastLoggedIn != null && lastLoggedIn.user.userGameId.Equals(user.userGameId);
    }

    public bool isLoggedIn(LoginMethodInfo login)
    {
        // A login matches on type and username, ignoring id and password. For example, an EMAIL
        // record with the same address but a changed password still counts as logged in.
        return lastLoggedIn != null && lastLoggedIn.login.type == login.type && lastLoggedIn.login.username.Equals(login.username);
    }
    #endregion Last Logged In Tracking

    /*************************
     SOLVEDEX AUTH INITIALIZATION
     *************************/
    public void OnAppFocus()
    {
    }

    /// <summary>
    /// The order matters: setupFileSystem must register the accounts file system before
    /// loadCredentials reads through it. loadCredentials already saves once at its end, and the
    /// store is saved again here after authAddress is set.
    /// </summary>
    public void initialize(string prefix, int gameId, string authAddress)
    {
        this.selectedLoginMethod = -1;

        // Save params for future use
        this.accountPrefix = prefix;
        this.gameId = gameId;

        // Add FS for loading and saving features
        this.setupFileSystem();

        // Load local data storage
        this.loadCredentials();

        // Save off the auth server
        this.authAddress = authAddress;

        // Save credentials
        this.saveCrentials();
    }

    #region Local_Data_Storage

    /// <summary>
    /// Fixed at true, so secure storage is always read as a fallback during load and always written
    /// during save.
    /// </summary>
    public static bool secureStorageEnabled
    {
        get { return true; }
    }

    /// <summary>
    /// Tries three sources in turn: the accounts file, then secure storage only if the file gave
    /// nothing, then legacy account info only if both failed. Whatever was found is written back to
    /// both file and secure storage.
    /// </summary>
    private void loadCredentials()
    {
        // Empty list for new installs
        this.loginMethods = new List<LoginMethodInfo>();
        this.userGameIds = new List<UserGameInfo>();
        // Unreadable, missing or non-object content all end up as null here through
        // StringToJsonObject, and null is what triggers the fallbacks below.
        Hashtable jsonAccounts = StringToJsonObject(VFS.LoadStringFromFile(ACCOUNTS_FS, string.Empty, ACCOUNTS_FILE));

        // Report if we are unable to load the file
        if (jsonAccounts == null && this.SendMetricEvent != null)
        {
            this.SendMetricEvent("file_load_fail", "filename", ACCOUNTS_FILE);
        }

        // Try loading from getting from secure storage
        if (secureStorageEnabled && jsonAccounts == null && SecureStorage.hasProperties(ACCOUNTS_KEY))
        {
            Dictionary<string, string> accountInfo = SecureStorage.getProperties(ACCOUNTS_KEY);
            if (accountInfo != null && accountInfo.ContainsKey(ACCOUNTS_FILE))
            {
                // The secure store holds the same JSON string that saveCrentials writes, under the
                // ACCOUNTS_FILE entry of the ACCOUNTS_KEY property set.
                jsonAccounts = (Hashtable)JsonSerializer.Decode(accountInfo[ACCOUNTS_FILE]);
            }
            // Report if this is out first time loading with this key in the store
            else if (this.SendMetricEvent != null)
            {
                this.SendMetricEvent("account_info_fail",
                    "key", ACCOUNTS_KEY,
                    "type", "new");
            }
        }

        // Pull from file or secure storage successfull
        if (jsonAccounts != null)
        {
            // Load login methods
            ArrayList loginArray = (ArrayList)jsonAccounts[LOGIN_METHODS_KEY];
            // Both loginMethods and userGameIds arrays must be present in the JSON, since each is
            // cast and counted without a null check.
            for (int i = 0; i < loginArray.Count; i++)
            {
                this.loginMethods.Add(LoginMethodInfo.FromJsonObject((Hashtable)loginArray[i]));
            }

            // Load userGameIds
            ArrayList userGameArray = (ArrayList)jsonAccounts[USER_GAME_IDS_KEY];
            for (int i = 0; i < userGameArray.Count; i++)
            {
                this.userGameIds.Add(UserGameInfo.FromJsonObject((Hashtable)userGameArray[i]));
            }

            // Load selected login method
            this.selectedLoginMethod = Convert.ToInt32(jsonAccounts[SELECTED_LOGIN_METHOD_KEY]);

            // Load last used email
            if (jsonAccounts.ContainsKey(LAST_USED_EMAIL_KEY))
            {
                this.lastUsedEmail = jsonAccounts[LAST_USED_EMAIL_KEY] as string;
            }
        }
        // No accounts found, check PersistentData from website
        else
        {
            // Rebuilds the store from legacy account data, giving each login the current list
            // count as its id. Ids therefore run 0, 1, 2 and match list positions: two accounts
            // with two logins and one login get ids 0 and 1, then 2.
            AccountInfo accountInfo = GameServerState.LoadAccountInfo(null);
            if (accountInfo != null)
            {
                string lastSelectedUserGameId = null;
                LoginTypeEnum lastSelectedLoginType = LoginTypeEnum.UNKNOWN;
                // A selection is restored only when the current legacy account has a non-empty
                // userGameId, and only for logins of its last-used type on that same account.
                if (accountInfo.currentAccount != null)
                {
                    lastSelectedUserGameId = accountInfo.currentAccount.getUserGameId();
                    if (!string.IsNullOrEmpty(lastSelectedUserGameId))
                    {
                        lastSelectedLoginType = LoginType.ConvertToLoginTypeEnum(accountInfo.currentAccount.lastLogin.type);
                    }
                    else
                    {
                        lastSelectedUserGameId = null;
                    }
                }
                for (int accountIndex = 0; accountIndex < accountInfo.accountList.Count; accountIndex++)
                {
                    AuthAccount authAccount = accountInfo.accountList[accountIndex];
                    UserGameInfo userGameInfo = new UserGameInfo(authAccount.getUserGameId(), authAccount.token);
                    for (int i = 0; i < authAccount.loginList.Count; i++)
                    {
                        SOLVEDEXAuthLogin login = authAccount.loginList[i];
                        LoginTypeEnum loginTypeEnum = LoginType.ConvertToLoginTypeEnum(login.type);
                        LoginMethodInfo loginMethodInfo = new LoginMethodInfo(this.loginMethods.Count, loginTypeEnum, login.username, login.password);
                        this.loginMethods.Add(loginMethodInfo);
                        userGameInfo.addLoginId(loginMethodInfo.id);
                        if (lastSelectedUserGameId != null && lastSelectedUserGameId.Equals(userGameInfo.userGameId) && lastSelectedLoginType == loginTypeEnum)
                        {
                            // If that account has several logins of the matching type, the loop
                            // keeps overwriting, so the last one wins.
                            this.selectedLoginMethod = loginMethodInfo.id;
                        }
                    }
                    this.userGameIds.Add(userGameInfo);
                }
            }
        }

        // Save credentials
        this.saveCrentials();
    }

    /// <summary>
    /// Serializes the whole store into one JSON string and writes it to the accounts file and, when
    /// enabled, to secure storage, so both copies always hold the same content. It needs the lists
    /// created by loadCredentials.
    /// </summary>
    private void saveCrentials()
    {
        // Save the string to a JSON object
        Hashtable jsonAccounts = new Hashtable();
        ArrayList loginArray = new ArrayList();
        for (int i = 0; i < this.loginMethods.Count; i++)
        {
            loginArray.Add(this.loginMethods[i].toJsonObject());
        }
        jsonAccounts[LOGIN_METHODS_KEY] = loginArray;

        ArrayList gameArray = new ArrayList();
        for (int i = 0; i < this.userGameIds.Count; i++)
        {
            gameArray.Add(this.userGameIds[i].toJsonObject());
        }
        jsonAccounts[USER_GAME_IDS_KEY] = gameArray;

        jsonAccounts[SELECTED_LOGIN_METHOD_KEY] = this.selectedLoginMethod;

        // A null email is stored as an empty string, so the saved field is never null.
        jsonAccounts[LAST_USED_EMAIL_KEY] = string.IsNullOrEmpty(this.lastUsedEmail) ? string.Empty : this.lastUsedEmail;

        string saveStr = JsonToStringObject(jsonAccounts);
        VFS.SaveStringToFile(ACCOUNTS_FS, string.Empty, ACCOUNTS_FILE, saveStr);

        // Store in secure storage as well
        if (secureStorageEnabled)
        {
            Dictionary<string, string> store = new Dictionary<string, string>();
            store[ACCOUNTS_FILE] = saveStr;

            // Save account data
            SecureStorage.setProperties(ACCOUNTS_KEY, store);
        }
    }

    /// <summary>
    /// Returns a Hashtable only for a JSON object; null input and other shapes such as a top-level
    /// array give null, which callers treat like a missing file.
    /// </summary>
    private static Hashtable StringToJsonObject(string data)
    {
        if (data != null)
        {
            object jsonObj = JsonSerializer.Decode(data);
            if (jsonObj is Hashtable)
            {
                return jsonObj as Hashtable;
            }
        }
        return null;
    }

    private static string JsonToStringObject(Hashtable json)
    {
        if (json != null)
        {
            return JsonSerializer.Encode(json);
        }
        return null;
    }
    #endregion Local_Data_Storage

    /// <summary>
    /// Reuses an existing accounts file system or registers a new one. It then adds two raw drivers
    /// for the save paths that Utils.GetSavePath returns with its last flag true and false,
    /// checking contains before each add.
    /// </summary>
    private void setupFileSystem()
    {
        // ACCOUNTS_FS is a non-empty constant, so this branch always runs.
        if (!string.IsNullOrEmpty(ACCOUNTS_FS))
        {
            FileSystem fileSystem = VFS.GetFileSystem(ACCOUNTS_FS, true);
            if (fileSystem == null)
            {
                fileSystem = new FileSystem();
                VFS.AddFileSystem(ACCOUNTS_FS, fileSystem);
            }

            string path = string.Empty; // Used to override the default path
            IFileSystemDriver driver = new RawFileSystemDriver(Utils.GetSavePath(path, true, true));
            if (!fileSystem.contains(driver))
            {
                fileSystem.addDriver(driver);
            }
            driver = new RawFileSystemDriver(Utils.GetSavePath(path, true, false));
            if (!fileSystem.contains(driver))
            {
                fileSystem.addDriver(driver);
            }
        }
    }

    #region Get Individual Account Information
    /// <summary>
    /// Looks the selection up by id rather than by list position, and returns null for -1 or for an
    /// id with no record.
    /// </summary>
    public LoginMethodInfo getSelectedLoginMethod()
    {
        return (this.loginMethods != null && this.selectedLoginMethod >= 0)
                   ? this.loginMethods.Find(x => x.id == this.selectedLoginMethod) : null;
    }

    public string getLastUsedEmail()
    {
        return string.IsNullOrEmpty(this.lastUsedEmail) ? string.Empty : this.lastUsedEmail;
    }
    /// <summary>
    /// Persists immediately, so the email survives a restart even if the login attempt that follows
    /// fails.
    /// </summary>
    public void setLastUsedEmail(string lastUsedEmail)
    {
        this.lastUsedEmail = lastUsedEmail;
        this.saveCrentials();
    }

    /// <summary>
    /// A null login clears the selection. A login matched on id, username and type stores the list
    /// position it was found at, which getSelectedLoginMethod reads back as an id. These agree when
    /// ids equal positions, as the legacy load assigns them. The store is saved in every case.
    /// </summary>
    public void setSelectedLoginMethod(LoginMethodInfo login)
    {
        if (login == null)
        {
            this.selectedLoginMethod = -1;
        }
        else
        {
            int index = this.loginMethods.FindIndex(x => x.id == login.id  && x.username.Equals(login.username) && x.type == login.type);
            if (index >= 0)
            {
                this.selectedLoginMethod = index;

                // When logging in with a new email, record it (incase if login failed, you don't have to type it agian)
                if (login.type == LoginTypeEnum.EMAIL)
                {
                    this.lastUsedEmail = login.username;
                }
            }
            else
            {
                this.selectedLoginMethod = -1;
            }
        }
        this.saveCrentials();
    }

    /// <summary>
    /// Matches on the method's playerId and type and returns the first hit; stored records with a
    /// null username throw in Equals.
    /// </summary>
    public LoginMethodInfo getLoginMethodInfo(LoginMethod method)
    {
        return this.loginMethods.Find(x => x.username.Equals(method.playerId()) && x.type == method.loginType());
    }

    /// <summary>
    /// Uses each stored login id directly as an index into loginMethods, so it relies on ids
    /// matching list positions. An unknown userGameId yields an empty list.
    /// </summary>
    public List<LoginMethodInfo> getLoginMethodInfos(string userGameId)
    {
        List<LoginMethodInfo> login = new List<LoginMethodInfo>();
        UserGameInfo info = getUserGameInfo(userGameId);
        if (info != null)
        {
            foreach (int id in info.loginIds)
            {
                login.Add(this.loginMethods[id]);
            }
        }
        return login;
    }

    public UserGameInfo getUserGameInfo(string userGameId)
    {
        // Returns the first account whose id equals the argument, or null; a stored account with a
        // null userGameId throws in Equals.
        return this.userGameIds.Find(x => x.userGameId.Equals(userGameId));
    }

	public UserGameInfo getUserGameInfo(LoginMethod method)
	{
		LoginMethodInfo info = getLoginMethodInfo(method);
		return info == null ? null : getUserGameInfo (info);
	}

    /// <summary>
    /// Matches by username and type rather than by id, following each account's loginIds into
    /// loginMethods by position. It returns the first account that contains such a login, and a
    /// null login returns null at once.
    /// </summary>
    public UserGameInfo getUserGameInfo(LoginMethodInfo login)
    {
        for (int i = 0; login != null && i < this.userGameIds.Count; i++)
        {
            UserGameInfo info = this.userGameIds[i];
            for (int j = 0; info.loginIds != null && j < info.loginIds.Count; j++)
            {
                LoginMethodInfo compareLogin = this.loginMethods[info.loginIds[j]];
                if (compareLogin.username.Equals(login.username) && compareLogin.type == login.type)
                {
                    return info;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Combines the id lookup of the selection with the account lookup. It returns null when
    /// nothing is selected, the id has no record, or no account contains that login.
    /// </summary>
    public string getSelectedUserGameID()
    {
        if (this.loginMethods != null && this.selectedLoginMethod >= 0)
        {
            LoginMethodInfo login = this.loginMethods.Find(x => x.id == this.selectedLoginMethod);
            if (login != null)
            {
	            UserGameInfo userGame = getUserGameInfo(login);
	            return userGame == null ? null : userGame.userGameId;
            }
        }
        return null;
    }

    public LoginMethodInfo getAnonymousLogin()
    {
        // Returns the first anonymous record, so if several exist only the earliest in the list is
        // used.
        return this.loginMethods.Find(x => x.type == LoginTypeEnum.ANONYMOUS);
    }

    public LoginMethodInfo getEmailLogin(string email)
    {
        return this.loginMethods.Find(x => x.type == LoginTypeEnum.EMAIL && x.username.CompareTo(email) == 0);
    }

    public bool hasLoginMethod(LoginTypeEnum loginType)
    {
        return this.loginMethods.Find(x => x.type == loginType) != null;
    }

    public bool hasLogin()
    {
        // True once any login record is stored, whether or not it is linked to a game account.
        return this.loginMethods.Count > 0;
    }
    #endregion Get Individual Account Information

    #region Request_Generators
    public bool HasAccountInfo
    {
        // Counts stored game accounts only; login records without an account don't make this true.
        get { return this.userGameIds != null && this.userGameIds.Count > 0; }
    }

    private static void AddParam(Dictionary<string, string> parameters, string name, string value)
    {
    }

    /// <summary>
    /// Builds a query string from the URL and parameters. With includeDeviceInfo, a fixed set of
    /// device and client fields is added first, and a caller value with the same key overwrites it.
    /// Each key and value is escaped with Uri.EscapeDataString, which throws on null. The first
    /// pair gets "?" and the rest "&amp;": "/token" with {a: "b c"} and no device info gives
    /// "/token?a=b%20c".
    /// </summary>
    private static string GenerateURLWithParams(string url, bool includeDeviceInfo, Dictionary<string, string> parameters)
    {
        Dictionary<string, string> controlledParams;
        if (includeDeviceInfo)
        {
            controlledParams = new Dictionary<string, string>() {
                {"device_id", Device.getAuthDeviceId()},
                {"advertiser_id", Device.getDeviceAdId()},
                {"auth_version", AUTH_VERSION},
                {"client_version", ClientVersion.GetClientVersionString()},
                {"device_model", Device.getDeviceModel()},
                {"device_vendor", Device.getDeviceVendor()},
                {"os_version", Device.getDeviceOS()},
                {"platform", Device.getDeviceType()},
                {"lang", Localization.QUANEROLocalizationGlobal.Instance.manager.CurrentLanguageString},
                {"gpg_version", "2"}
            };
        }
        else
        {
            controlledParams = new Dictionary<string, string>();
        }

        // Merge the parameters with the controlled params and add the "?" or "&"
        foreach (KeyValuePair<string, string> item in parameters)
        {
            controlledParams[item.Key] = item.Value;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append(url);
        bool isFirst = true;
        foreach (KeyValuePair<string, string> item in controlledParams)
        {
            if (isFirst)
            {
                isFirst = false;
                builder.Append("?");
            }
            else
            {
                builder.Append("&");
            }

            builder.Append(Uri.EscapeDataString(item.Key));
            builder.Append("=");
            builder.Append(Uri.EscapeDataString(item.Value));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Returns the decoded reply only when the request succeeded; otherwise it reports through
    /// additionalAction and returns null. No response, an exception, a status other than 200, or an
    /// empty body counts as a transport failure with null data. A decoded reply must carry a
    /// boolean "ok", and false produces an AuthResponse filled by addError.
    /// </summary>
    private Hashtable handleError(RequestType requestType, IWebRequest request, Action<AuthResponse> additionalAction)
    {
        if (request.response == null || request.exception != null || request.response.status != 200 || request.response.Bytes == null || (request.response.Bytes != null && request.response.Bytes.Length == 0))
        {
            // Failed to even make connection, include error message
            if (additionalAction != null) additionalAction(new AuthResponse(requestType, request, null) { error = AuthError.AUTH_HTTP_ERROR });
            return null;
        }
        Hashtable jsonData = JsonSerializer.Decode(request.response.Bytes) as Hashtable;
        // The cast requires "ok" to be a boolean; a missing key makes the unboxing cast throw.
        bool success = jsonData != null && (bool)jsonData["ok"];
        if (!success)
        {
            // Auth got back, but didn't like the data, include message
            if (additionalAction != null)
            {
                AuthResponse resp = new AuthResponse(requestType, request, jsonData);
                resp.addError(jsonData);
                additionalAction(resp);
            }
            return null;
        }

        return jsonData;
    }

    /// <summary>
    /// Byte layout, in order: the UTF-8 player id, the UTF-8 bundle id, the timestamp as 8
    /// big-endian bytes, then the base64-decoded salt. With a 4-byte salt, ids "p" and "b" give 1 +
    /// 1 + 8 + 4 = 14 bytes.
    /// </summary>
    private byte[] ConcatSignature(string playerId, string bundleId, UInt64 timestamp, string salt)
    {
        List<byte> signature = new List<byte>();
        signature.AddRange(UTF8Encoding.UTF8.GetBytes(playerId));
        signature.AddRange(UTF8Encoding.UTF8.GetBytes(bundleId));
        signature.AddRange(ToBigEndian(timestamp));
        signature.AddRange(Convert.FromBase64String(salt));

        return signature.ToArray();
    }

    /// <summary>
    /// Writes the lowest byte into the last slot and shifts right each round. For example, 0x0102
    /// becomes 00 00 00 00 00 00 01 02.
    /// </summary>
    private static byte[] ToBigEndian(UInt64 value)
    {
        byte[] bytes = new byte[8];
        for (int i = 0; i < 8; i++)
        {
            bytes[7 - i] = (byte)(value & 0xFF);
            value >>= 8;
        }
        return bytes;
    }

    /// <summary>
    /// Returns false only when the stored login reaches an account whose device snapshot equals the
    /// current device id, advertising id and OS version. A missing login, account or snapshot gives
    /// true, and a snapshot field that is null throws on CompareTo.
    /// </summary>
    private bool needDeviceInfoUpdate(string username, string loginType)
    {
        LoginMethodInfo login = this.loginMethods.Find(x => x.username.CompareTo(username) == 0 && x.type == LoginType.ConvertToLoginTypeEnum(loginType));
        if (login != null)
        {
            UserGameInfo userGameInfo = getUserGameInfo(login);
            if (userGameInfo != null)
            {
                DeviceInfo deviceInfo = userGameInfo.deviceInfo;
                if (deviceInfo != null && deviceInfo.deviceId.CompareTo(Device.getAuthDeviceId()) == 0 && deviceInfo.advertisingId.CompareTo(Device.getDeviceAdId()) == 0 && deviceInfo.osVersion.CompareTo(Device.getDeviceOS()) == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        return true;
    }

    private DeviceInfo getCurrentDeviceInfo()
    {
        // Fresh snapshot from Device with the same three values that needDeviceInfoUpdate compares
        // against.
        return new DeviceInfo(Device.getAuthDeviceId(), Device.getDeviceAdId(), Device.getDeviceOS());
    }
    #endregion Request_Generators

    /// <summary>
    /// Builds the Game Center password as JSON. Salt, signature and public key URL are URL-escaped,
    /// and the decimal timestamp string is parsed into an unsigned 64-bit value, packed big-endian
    /// and base64-encoded. For example, timestamp "1" becomes "AAAAAAAAAAE=". A missing dictionary
    /// key throws KeyNotFoundException.
    /// </summary>
    private static string GetGameCenterPassword(string bundleId, Dictionary<string, string> gcSignatureData, string playerId)
    {
        Hashtable json = new Hashtable();
        json["bid"] = bundleId;
        json["salt"] = WWW.EscapeURL(gcSignatureData["salt"]);
        json["sig"] = WWW.EscapeURL(gcSignatureData["signature"]);
        json["ts"] = Convert.ToBase64String(ToBigEndian(Convert.ToUInt64(gcSignatureData["timestamp"], 10)));
        json["pkurl"] = WWW.EscapeURL(gcSignatureData["publicKeyUrl"]);

        return JsonSerializer.Encode(json);
    }

    #region More_Request_Helpers
    /// <summary>
    /// Returns every account bound to the method's stored login, or null when the login is unknown
    /// or bound to none, since FindAll itself returns an empty list rather than null.
    /// </summary>
    protected List<UserGameInfo> getUserGameIds(LoginMethod method)
    {
        LoginMethodInfo login = getLoginMethodInfo(method);
        if (login != null)
        {
	        List<UserGameInfo> userGames = this.userGameIds.FindAll(x => x.loginIds != null && x.loginIds.Contains(login.id));
            return userGames == null || userGames.Count == 0 ? null : userGames;
        }

        return null;
    }
    #endregion More_Request_Helpers

    // This is now serving as a serializer for the auth login code
    public string convertDataToAuthClientFormat()
    {
        Hashtable json = new Hashtable();
        ArrayList loginArray = new ArrayList();
        for (int i = 0; i < this.loginMethods.Count; i++)
        {
            loginArray.Add(this.loginMethods[i].toAuthClientJsonObject());
        }
        json["logins"] = loginArray;

        ArrayList gameArray = new ArrayList();
        for (int i = 0; i < this.userGameIds.Count; i++)
        {
            gameArray.Add(this.userGameIds[i].toAuthClientJsonObject());
        }
        json["accounts"] = gameArray;

        // With nothing selected, lastLoginId falls back to 0 and autoLogin is false, so readers
        // must check autoLogin before trusting lastLoginId.
        json["lastLoginId"] = selectedLoginMethod == -1 ? 0 : selectedLoginMethod;

        json["autoLogin"] = selectedLoginMethod == -1 ? false : true;

        json["lastEmail"] = (string.IsNullOrEmpty(lastUsedEmail)) ? string.Empty : lastUsedEmail;
        // The password field for the last email is always written empty; only the address is
        // carried over.
        json["lastEmailPassword"] = string.Empty;

        string saveStr = JsonToStringObject(json);
        return saveStr;
    }
}
