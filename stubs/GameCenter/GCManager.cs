// Stand-in for the Game Center bridge (GCManager, Apple Game Center sign-in): Game Center is not
// on this machine, so it is off, nobody is signed in and no signature ever comes; the answer that
// it is unavailable counts as received.
using System.Collections.Generic;

public static class GCManager
{
    static Dictionary<string, string> signature;

    public static bool GameCenterEnabled()
    {
        return false;
    }

    public static bool isAuthenticated()
    {
        return false;
    }

    public static bool hasRecievedGameCenterAuthResponse()
    {
        return true;
    }

    public static bool hasGameCenterSignature()
    {
        return signature != null;
    }

    public static bool isWaitingForSignature()
    {
        return false;
    }

    public static void requestSignature()
    {
    }

    public static void setGameCenterSignature(Dictionary<string, string> newSignature)
    {
        signature = newSignature;
    }

    public static Dictionary<string, string> GameCenterSignature()
    {
        return signature;
    }

    public static string playerIdentifier()
    {
        return string.Empty;
    }

    public static string BundleId()
    {
        return string.Empty;
    }

    public static void forceLogin(bool askForCredentials)
    {
    }
}
