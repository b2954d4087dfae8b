/*
 * Reports app version data from two sources: the Android package info and a revision number stored
 * in a ClientVersion asset. The two static getters each walk the Android Java bridge from the
 * current activity to its PackageInfo, read one field and dispose every Java reference they took.
 * Revision reads the asset through the lazily loaded Instance and returns 0 when no asset named
 * version is found in Resources.
 */
using UnityEngine;

using AdvancedInspector;

[AdvancedInspector(ShowScript = false)]
public class ClientVersion : ScriptableObject 
{
	[Inspect]
	[FieldEditor("SVNRevisionFieldEditor")]
	public int revision;
	
	private static ClientVersion instance;

    public static string GetClientVersionString()
    {
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        var pm = activity.Call<AndroidJavaObject>("getPackageManager");
        var packageName = activity.Call<AndroidJavaObject>("getPackageName");
        // Flags 0 asks only for the basic package info, which holds both versionName and
        // versionCode.
        var pkgInfo = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
        var versionName = pkgInfo.Get<string>("versionName");

        pkgInfo.Dispose();
        packageName.Dispose();
        pm.Dispose();
        activity.Dispose();
        unityPlayer.Dispose();

        return versionName;
    }

    public static string GetClientBuild()
    {
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        var pm = activity.Call<AndroidJavaObject>("getPackageManager");
        var packageName = activity.Call<AndroidJavaObject>("getPackageName");
        var pkgInfo = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
        var versioncode = pkgInfo.Get<int>("versionCode");

        pkgInfo.Dispose();
        packageName.Dispose();
        pm.Dispose();
        activity.Dispose();
        unityPlayer.Dispose();

        // versionCode is read as an int and turned into its decimal string, so 42 becomes "42".
        return string.Format("{0}", versioncode);
    } 
	
	protected static ClientVersion Instance {
		get {
			// A failed load leaves instance null, so the next access tries Resources.Load again.
			if (instance == null) 
			{
				instance = Resources.Load<ClientVersion> ("version");
			}
			
			return instance;
		}
	}
	
	public static int Revision {
		get {
			if (Instance == null) 
			{
				return 0;
			}
			
			return Instance.revision;
		}
	}
}
