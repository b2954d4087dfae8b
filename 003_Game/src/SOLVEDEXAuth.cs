using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game;
using UnityCommon.Singleton;

/// <summary>
/// The game's sign-in service. It owns the auth client plugin, keeps the user game id and token of
/// the last successful login, and passes the game's login, logout, account and support requests on
/// to the plugin. Accounts saved by the older sign-in code (OldSOLVEDEXAuth) are handed to the
/// plugin once, in the auth client format, when the plugin is first used.
/// </summary>
public class SOLVEDEXAuth : SingletonBehaviour<SOLVEDEXAuth>
{
    private AuthClientPlugin plugin;
    private bool pluginInitialized = false;

    private string userGameId;
    private string token;

    /// <summary>
    /// Null until Awake has created the plugin; login callbacks can only be attached after that.
    /// </summary>
    public AuthClientPlugin Plugin
    {
        get { return plugin; }
    }

    public bool IsLoggedIn
    {
        get { return !string.IsNullOrEmpty(userGameId) && !string.IsNullOrEmpty(token); }
    }

    public string UserGameId
    {
        get { return userGameId; }
    }

    public string Token
    {
        get { return token; }
    }

    protected override void Awake()
    {
        base.Awake();

        // The plugin is created first and this object's handlers attached before anyone else's,
        // so the id and token are already up to date when the game's own handlers run.
        plugin = new AuthClientPlugin();
        plugin.OnLoginSuccess += Plugin_OnLoginSuccess;
        plugin.OnLogout += Plugin_OnLogout;
    }

    protected override void OnDestroy()
    {
        if (plugin != null)
        {
            plugin.OnLoginSuccess -= Plugin_OnLoginSuccess;
            plugin.OnLogout -= Plugin_OnLogout;
        }
        base.OnDestroy();
    }

    private void Plugin_OnLoginSuccess(AuthClientLoginData loginData)
    {
        userGameId = loginData.userGameId;
        token = loginData.token;
    }

    private void Plugin_OnLogout()
    {
        userGameId = null;
        token = null;
    }

    /// <summary>
    /// Runs once, on the first request: starts the plugin for this game and auth server and gives
    /// it the accounts the older sign-in code saved, if there are any.
    /// </summary>
    private void ensureInitialized()
    {
        if (pluginInitialized)
        {
            return;
        }
        pluginInitialized = true;

        OldSOLVEDEXAuth oldAuth = OldSOLVEDEXAuth.Instance;
        oldAuth.initialize(null, GameServerState.SOLVEDEX_AUTH_GAME_ID, GameServerState.solvedexAuthServerAddress);
        string legacyData = oldAuth.HasAccountInfo ? oldAuth.convertDataToAuthClientFormat() : null;

        plugin.Initialize(GameServerState.SOLVEDEX_AUTH_GAME_ID, GameServerState.solvedexAuthServerAddress, legacyData);
    }

    #region Login
    public bool hasSaveData()
    {
        ensureInitialized();
        return plugin.HasSaveData();
    }

    public bool isLoggedOut()
    {
        ensureInitialized();
        return plugin.IsLoggedOut();
    }

    /// <summary>
    /// Opens the plugin's login; the result arrives through the plugin's login events.
    /// </summary>
    public void login()
    {
        ensureInitialized();
        plugin.Login();
    }

    /// <summary>
    /// Logs in again with the saved account, without showing any login screen.
    /// </summary>
    public void silentLogin()
    {
        ensureInitialized();
        plugin.SilentLogin();
    }

    public void logout()
    {
        ensureInitialized();
        plugin.Logout();
    }

    public void show()
    {
        ensureInitialized();
        plugin.Show();
    }

    public void bind()
    {
        ensureInitialized();
        plugin.Bind();
    }

    public void getSupport()
    {
        ensureInitialized();
        plugin.GetSupport();
    }
    #endregion Login

    #region Platform accounts
    public void createNewGameCenterAccount(string playerId, string bundleId, Dictionary<string, string> signature)
    {
        createAccount(OldSOLVEDEXAuth.LoginType.GAME_CENTER, playerId, gameCenterCredential(bundleId, signature));
    }

    public void getExistingAccountsWithGameCenter(string playerId, string bundleId, Dictionary<string, string> signature)
    {
        getExistingAccounts(OldSOLVEDEXAuth.LoginType.GAME_CENTER, playerId, gameCenterCredential(bundleId, signature));
    }

    public void addGameCenterLoginToAccount(string accountUsername, string accountPwd, string accountType, string playerId, string bundleId, Dictionary<string, string> signature)
    {
        addLoginToAccount(accountUsername, accountPwd, accountType, OldSOLVEDEXAuth.LoginType.GAME_CENTER, playerId, gameCenterCredential(bundleId, signature));
    }

    public void getTokenWithGameCenter(string playerId, string bundleId, Dictionary<string, string> signature)
    {
        getToken(OldSOLVEDEXAuth.LoginType.GAME_CENTER, playerId, gameCenterCredential(bundleId, signature));
    }

    public void createNewGooglePlayAccount(string playerId, string authToken)
    {
        createAccount(OldSOLVEDEXAuth.LoginType.GOOGLE_PLAY, playerId, authToken);
    }

    public void getExistingAccountsWithGooglePlay(string playerId, string authToken)
    {
        getExistingAccounts(OldSOLVEDEXAuth.LoginType.GOOGLE_PLAY, playerId, authToken);
    }

    public void addGooglePlayLoginToAccount(string accountUsername, string accountPwd, string accountType, string playerId, string authToken)
    {
        addLoginToAccount(accountUsername, accountPwd, accountType, OldSOLVEDEXAuth.LoginType.GOOGLE_PLAY, playerId, authToken);
    }

    public void getTokenWithGooglePlay(string playerId, string authToken)
    {
        getToken(OldSOLVEDEXAuth.LoginType.GOOGLE_PLAY, playerId, authToken);
    }

    public void createNewAmazonAccount(string userId, string authToken)
    {
        createAccount(OldSOLVEDEXAuth.LoginType.AMAZON, userId, authToken);
    }

    public void getExistingAccountsWithAmazon(string userId, string authToken)
    {
        getExistingAccounts(OldSOLVEDEXAuth.LoginType.AMAZON, userId, authToken);
    }

    public void addAmazonLoginToAccount(string accountUsername, string accountPwd, string accountType, string userId, string authToken)
    {
        addLoginToAccount(accountUsername, accountPwd, accountType, OldSOLVEDEXAuth.LoginType.AMAZON, userId, authToken);
    }

    public void getTokenWithAmazon(string userId, string authToken)
    {
        getToken(OldSOLVEDEXAuth.LoginType.AMAZON, userId, authToken);
    }

    /// <summary>
    /// The Game Center signature travels as one JSON credential together with the bundle id.
    /// </summary>
    private static string gameCenterCredential(string bundleId, Dictionary<string, string> signature)
    {
        Hashtable json = new Hashtable();
        json["bid"] = bundleId;
        if (signature != null)
        {
            foreach (KeyValuePair<string, string> item in signature)
            {
                json[item.Key] = item.Value;
            }
        }
        return HTTP.JsonSerializer.Encode(json);
    }

    // Nothing in the game listens for the results of these requests, so none are passed on.
    private void createAccount(string loginType, string username, string password)
    {
        ensureInitialized();
        plugin.LoginWithCredentials(loginType, username, password, true, null, null);
    }

    private void getExistingAccounts(string loginType, string username, string password)
    {
        ensureInitialized();
        plugin.GetExistingAccounts(loginType, username, password, null, null);
    }

    private void addLoginToAccount(string accountUsername, string accountPwd, string accountType, string loginType, string username, string password)
    {
        ensureInitialized();
        plugin.BindLogin(accountUsername, accountPwd, accountType, loginType, username, password, null, null);
    }

    private void getToken(string loginType, string username, string password)
    {
        ensureInitialized();
        plugin.LoginWithCredentials(loginType, username, password, false, null, null);
    }
    #endregion Platform accounts
}
