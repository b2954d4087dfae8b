/*
 * Caches the logged-in player's game id, display name and level, and raises loginUpdate whenever
 * they change. Each LateUpdate compares the auth singleton's logged-in id with the cached one,
 * clears everything on a mismatch, and then runs updateInfo. updateInfo prefers the server's
 * account info, falls back to a saved playerInfo.sav file for that id, and reaches FULL_INFO when
 * either provides an id. When neither source is usable, only the id is recorded, in BASIC state.
 * Listeners are called synchronously from LateUpdate.
 */
using System;
using UnityEngine;
using Game;
using UnityCommon.Singleton;

public class ReliableLoginInfo : SingletonBehaviour<ReliableLoginInfo>
{
    public delegate void LoginUpdate(string userGameId, string displayName, int level);
    public event LoginUpdate loginUpdate;

    string userGameId;
    string displayName;
    int level;

    /// <summary>
    /// Moves EMPTY to BASIC or FULL_INFO inside updateInfo; only LateUpdate moves it back to EMPTY,
    /// when the logged-in id changes.
    /// </summary>
    State infoState;
    enum State
    {
        EMPTY,
        BASIC, // includes only info sufficient to check if the user has logged-in/changed logins
        FULL_INFO,
    }

    public string UserGameId
    {
        get { return this.userGameId; }
    }

    public string DisplayName
    {
        get { return this.displayName; }
    }

    public int Level
    {
        get { return this.level; }
    }

    void Start()
    {
        this.infoState = State.EMPTY;
        this.userGameId = string.Empty;
        this.displayName = null;
        // A level of -1 and a null name mark unknown values; listeners receive these in BASIC
        // state.
        this.level = -1;
    }

    /// <summary>
    /// Returns an empty string when auth is missing or logged out, which matches the reset value of
    /// userGameId, so a logged-out user causes no repeated reset.
    /// </summary>
    static private string GetPossibleUserGameId()
    {
        if (SingletonBehaviour<SOLVEDEXAuth>.Exists && SingletonBehaviour<SOLVEDEXAuth>.Instance.IsLoggedIn)
        {
            return SingletonBehaviour<SOLVEDEXAuth>.Instance.UserGameId;
        }
        return string.Empty;
    }

    private void updateInfo()
    {
        // Full info is loaded once per login; a reload happens only after LateUpdate resets the
        // state.
        if (this.infoState == State.FULL_INFO)
        {
            return;
        }

        //The server state may not be up to date, so fall back to the local data
        var state = GameServerState.Instance.getCurrentAccountPlayerInfo();
        // Account info without an id counts as absent, so the file fallback still runs.
        if (state != null && string.IsNullOrEmpty(state.getUserGameId()))
        {
            state = null;
        }
        if (state == null)
        {
            // Any exception from the auth lookup or the file load is swallowed; state stays null
            // and the BASIC path below runs.
            try
            {
                string userGameId = null;
                if (SingletonBehaviour<SOLVEDEXAuth>.Exists && SingletonBehaviour<SOLVEDEXAuth>.Instance.IsLoggedIn)
                {
                    userGameId = SingletonBehaviour<SOLVEDEXAuth>.Instance.UserGameId;
                }

                // Load the saved player info from file when logged in with a usable UserGameId.
                if (!string.IsNullOrEmpty(userGameId) && !string.Equals(userGameId, "noserver"))
                {
                    javax.json.JsonObject playerInfoObj = GameServerState.loadDataFromFile(userGameId, "playerInfo.sav");
                    if (playerInfoObj != null)
                    {
                        state = new PlayerInfo(ClientVersion.Revision, playerInfoObj);
                    }
                }
            }
            catch { }
        }

        if (state != null)
        {
            string userGameId = state.getUserGameId();
            string displayName = state.getDisplayName();
            if (string.IsNullOrEmpty(displayName))
            {
                // An empty saved name is replaced with the localized default player name.
                displayName = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("DEFAULT_PLAYER_NAME");
            }
            int level = state.getLevel();
            // Fields are committed and listeners told only when the id is non-empty; otherwise the
            // state is left as it was.
            if (!string.IsNullOrEmpty(userGameId))
            {
                this.displayName = displayName;
                this.level = level;
                this.userGameId = userGameId;
                if (this.loginUpdate != null)
                {
                    loginUpdate(this.userGameId, this.displayName, this.level);
                }
                this.infoState = State.FULL_INFO;
            }
        }
        else
        {
            // In BASIC with a non-null id, the recorded id is kept until LateUpdate resets it.
            if (this.infoState == State.BASIC && this.userGameId != null)
            {
                return;
            }
            // Example: a new login with id abc. LateUpdate has just reset the cached id to empty,
            // so the ids differ. abc is stored, listeners get (abc, null, -1), and the state
            // becomes BASIC. When logged out, both ids are empty and nothing happens.
            if (!string.Equals(GetPossibleUserGameId(), this.userGameId))
            {
                this.userGameId = ReliableLoginInfo.GetPossibleUserGameId();
                if (loginUpdate != null)
                {
                    loginUpdate(this.userGameId, this.displayName, this.level);
                }
                this.infoState = State.BASIC;
            }
        }
    }

    void LateUpdate()
    {
        // Resetting before updateInfo keeps one account's name or level from being reported with
        // another account's id.
        if (!string.Equals(ReliableLoginInfo.GetPossibleUserGameId(), this.userGameId))
        {
            this.infoState = State.EMPTY;
            this.userGameId = string.Empty;
            this.displayName = null;
            this.level = -1;
        }
        updateInfo();
    }
}
