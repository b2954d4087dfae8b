/*
 * Exposes two static bool flags stored through ProjectSettings.UserSettings under fixed string
 * keys, passing false as the fallback on each read.
 */
using UnityEngine;

public class ServerSettings
{
    public static bool serverEnabled
    {
        get
        {
            return ProjectSettings.UserSettings.getSetting("ServerSettings.serverEnabled", false);
        }
        set
        {
            ProjectSettings.UserSettings.setSetting("ServerSettings.serverEnabled", value);
        }
    }

    public static bool fakeGameCenter
    {
        get
        {
            return ProjectSettings.UserSettings.getSetting("ServerSettings.fakeGameCenter", false);
        }
        set
        {
            ProjectSettings.UserSettings.setSetting("ServerSettings.fakeGameCenter", value);
        }
    }
}
