// Stand-in for the Google Play Games bridge (GPManager): Google Play Games is not on this
// machine, so it is off, nobody is signed in, sign-in changes nothing and there is no token.
using UnityEngine;

public class GPManager
{
    static GPManager instance;

    public static GPManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GPManager();
            }
            return instance;
        }
    }

    public bool IsAuthenticated
    {
        get { return false; }
    }

    public void authenticate()
    {
        Debug.Log("GPManager: Google Play Games is not available");
    }

    public void showAchievements()
    {
    }

    public static bool GooglePlayEnabled()
    {
        return false;
    }

    public static bool isAuthenticated()
    {
        return false;
    }

    public static string playerIdentifier()
    {
        return string.Empty;
    }

    public static string getAuthToken()
    {
        return string.Empty;
    }
}
