using UnityEngine;

public partial class Device
{
    /// <summary>
    /// The id the auth server knows this device by: its unique identifier.
    /// </summary>
    public static string getAuthDeviceId()
    {
        return getDeviceId();
    }

    /// <summary>
    /// The Google advertising id on Android; other platforms have none and give an empty string.
    /// </summary>
    public static string getDeviceAdId()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return string.Empty;
        }

        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (var client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient"))
        using (var info = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity))
        {
            return info.Call<string>("getId");
        }
    }

    public static string getDeviceModel()
    {
        return SystemInfo.deviceModel;
    }

    /// <summary>
    /// The maker, which the device model names first ("samsung SM-G900F" gives "samsung").
    /// </summary>
    public static string getDeviceVendor()
    {
        string model = SystemInfo.deviceModel;
        int space = model.IndexOf(' ');
        return space == -1 ? model : model.Substring(0, space);
    }

    public static string getDeviceOS()
    {
        return SystemInfo.operatingSystem;
    }
}
