// Stand-in for the auth client plugin (the native sign-in service behind SOLVEDEXAuth): it signs
// in one local anonymous user, kept in AuthClient/account.json under the persistent data path, and
// answers on the next frame like the plugin.
// Platform logins (Game Center, Google Play, Amazon) are not available and answer with an error;
// the account and bind screens are not there and answer cancelled.
using System;
using System.Collections;
using System.IO;
using AuthClient;
using StubSupport;
using UnityEngine;

public class AuthClientPlugin
{
    public enum AuthClientError
    {
        NO_SAVED_LOGIN,
        LOGIN_TYPE_UNAVAILABLE,
    }

    public event Action<AuthClientLoginData> OnLoginSuccess;
    public event Action OnLoginCancelled;
    public event Action<AuthClientError, string> OnLoginError;
    public event Action OnLogout;

    const string USER_GAME_ID_KEY = "userGameId";
    const string TOKEN_KEY = "token";
    const string LOGGED_OUT_KEY = "loggedOut";

    string lastUserGameId;

    /// <summary>
    /// Accounts of the older sign-in code (legacyData, in the auth client format) are taken over
    /// when no local account is saved yet: the first account's first user game id becomes the
    /// local account.
    /// </summary>
    public void Initialize(int gameId, string serverAddress, string legacyData)
    {
        Debug.Log("AuthClientPlugin: local sign-in for game " + gameId + " (no auth server)");
        if (HasSaveData() || string.IsNullOrEmpty(legacyData))
        {
            return;
        }
        Hashtable legacy = MiniJSON.jsonDecode(legacyData) as Hashtable;
        ArrayList accounts = legacy == null ? null : legacy["accounts"] as ArrayList;
        Hashtable account = accounts == null || accounts.Count == 0 ? null : accounts[0] as Hashtable;
        ArrayList userGameIds = account == null ? null : account["userGameIds"] as ArrayList;
        if (userGameIds != null && userGameIds.Count > 0 && userGameIds[0] is string)
        {
            saveAccount((string)userGameIds[0]);
        }
    }

    public bool HasSaveData()
    {
        return load()[USER_GAME_ID_KEY] is string;
    }

    public bool IsLoggedOut()
    {
        return true.Equals(load()[LOGGED_OUT_KEY]);
    }

    /// <summary>
    /// Logs in the saved local account, making a new anonymous one when none is saved.
    /// </summary>
    public void Login()
    {
        if (!HasSaveData())
        {
            saveAccount("anon-" + Guid.NewGuid().ToString("N"));
        }
        setLoggedOut(false);
        PluginCallbacks.Post(loginSucceeded);
    }

    /// <summary>
    /// Logs in the saved local account without asking; fails when none is saved or the user
    /// logged out.
    /// </summary>
    public void SilentLogin()
    {
        if (!HasSaveData() || IsLoggedOut())
        {
            PluginCallbacks.Post(delegate
            {
                if (OnLoginError != null)
                {
                    OnLoginError(AuthClientError.NO_SAVED_LOGIN, "No saved login to sign in with");
                }
            });
            return;
        }
        PluginCallbacks.Post(loginSucceeded);
    }

    public void Logout()
    {
        setLoggedOut(true);
        PluginCallbacks.Post(delegate
        {
            if (OnLogout != null)
            {
                OnLogout();
            }
        });
    }

    /// <summary>
    /// The account screen: there is none here, so it closes at once with nothing changed.
    /// </summary>
    public void Show()
    {
        postCancelled();
    }

    /// <summary>
    /// The bind screen: no platform account can be picked here, so it closes cancelled.
    /// </summary>
    public void Bind()
    {
        postCancelled();
    }

    public void GetSupport()
    {
        Debug.Log("AuthClientPlugin: no support page here");
    }

    public void LoginWithCredentials(string loginType, string username, string password, bool create,
        Action<AuthClientLoginData> onSuccess, Action<AuthClientError, string> onError)
    {
        postError(onError, AuthClientError.LOGIN_TYPE_UNAVAILABLE, loginType + " sign-in is not available here");
    }

    public void GetExistingAccounts(string loginType, string username, string password,
        Action<string> onSuccess, Action<AuthClientError, string> onError)
    {
        postError(onError, AuthClientError.LOGIN_TYPE_UNAVAILABLE, loginType + " sign-in is not available here");
    }

    public void BindLogin(string accountUsername, string accountPwd, string accountType, string loginType, string username, string password,
        Action<string> onSuccess, Action<AuthClientError, string> onError)
    {
        postError(onError, AuthClientError.LOGIN_TYPE_UNAVAILABLE, loginType + " sign-in is not available here");
    }

    /// <summary>
    /// The game's data (version, display name, level) for the account: there is no service to
    /// publish it to.
    /// </summary>
    public void SetUserGameData(UserGameData data)
    {
    }

    static string accountPath
    {
        get { return Path.Combine(Path.Combine(Application.persistentDataPath, "AuthClient"), "account.json"); }
    }

    static Hashtable load()
    {
        Hashtable account = File.Exists(accountPath) ? MiniJSON.jsonDecode(File.ReadAllText(accountPath)) as Hashtable : null;
        return account ?? new Hashtable();
    }

    static void save(Hashtable account)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(accountPath));
        File.WriteAllText(accountPath, MiniJSON.jsonEncode(account));
    }

    static void saveAccount(string userGameId)
    {
        Hashtable account = new Hashtable();
        account[USER_GAME_ID_KEY] = userGameId;
        account[TOKEN_KEY] = Guid.NewGuid().ToString("N");
        account[LOGGED_OUT_KEY] = false;
        save(account);
    }

    static void setLoggedOut(bool loggedOut)
    {
        Hashtable account = load();
        account[LOGGED_OUT_KEY] = loggedOut;
        save(account);
    }

    void loginSucceeded()
    {
        AuthClientLoginData loginData = new AuthClientLoginData();
        Hashtable account = load();
        loginData.userGameId = account[USER_GAME_ID_KEY] as string;
        loginData.token = account[TOKEN_KEY] as string;
        // A different user than the one logged in before in this run.
        loginData.userChanged = lastUserGameId != null && lastUserGameId != loginData.userGameId;
        lastUserGameId = loginData.userGameId;
        if (OnLoginSuccess != null)
        {
            OnLoginSuccess(loginData);
        }
    }

    void postCancelled()
    {
        PluginCallbacks.Post(delegate
        {
            if (OnLoginCancelled != null)
            {
                OnLoginCancelled();
            }
        });
    }

    static void postError(Action<AuthClientError, string> onError, AuthClientError error, string message)
    {
        PluginCallbacks.Post(delegate
        {
            if (onError != null)
            {
                onError(error, message);
            }
        });
    }
}

public class AuthClientLoginData
{
    public string userGameId;
    public string token;
    /// <summary>True when another user than the one logged in before has logged in.</summary>
    public bool userChanged;
}
