using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's Facebook link: the player's Facebook id, their friends who play, and profile
/// pictures. The build carries no Facebook login, so the player is never logged in: the id is
/// empty, a friend sync finds no friends and no picture is ever delivered.
/// </summary>
public static class SOLVEDEXFacebook
{
    private static List<string> friendIds = new List<string>();

    public static bool isLoggedIn()
    {
        return false;
    }

    /// <summary>
    /// The logged-in player's Facebook id, or an empty string when not logged in.
    /// </summary>
    public static string uid()
    {
        return string.Empty;
    }

    /// <summary>
    /// Refreshes the list of Facebook friends that play, then calls onDone; without a login the
    /// list is empty.
    /// </summary>
    public static void syncFriends(bool force, Action onDone)
    {
        friendIds.Clear();
        if (onDone != null)
        {
            onDone();
        }
    }

    /// <summary>
    /// The synced friends' Facebook ids, comma-separated.
    /// </summary>
    public static string getFriendIDs()
    {
        return string.Join(",", friendIds.ToArray());
    }

    /// <summary>
    /// Fetches a Facebook profile picture and hands it to onLoaded. Without a login there is none,
    /// and onLoaded is not called.
    /// </summary>
    public static void setUserPicture(string facebookId, Action<Texture2D> onLoaded)
    {
        if (!isLoggedIn() || string.IsNullOrEmpty(facebookId))
        {
            return;
        }
    }
}
