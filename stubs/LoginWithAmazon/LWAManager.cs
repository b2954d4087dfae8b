// Stand-in for the Login with Amazon bridge (LWAManager): Amazon sign-in is not on this machine,
// so it is off, nobody is signed in and no token ever comes; the answer that it is unavailable
// counts as received.
public static class LWAManager
{
    public static bool isAmazonEnabled()
    {
        return false;
    }

    public static bool isAuthenticated()
    {
        return false;
    }

    public static bool hasAuthResponse()
    {
        return true;
    }

    public static bool hasAuthToken()
    {
        return false;
    }

    public static bool isWaitingForAuthToken()
    {
        return false;
    }

    public static void requestAuthToken()
    {
    }

    public static void clearAuthToken()
    {
    }

    public static string getUserId()
    {
        return string.Empty;
    }

    public static string getAuthToken()
    {
        return string.Empty;
    }
}
