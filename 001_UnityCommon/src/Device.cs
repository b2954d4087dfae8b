/*
 * Reports the device id from Unity's SystemInfo and a fixed platform name. It also fetches a
 * detailed info string by calling a static Java method over JNI.
 */
using UnityEngine;

public partial class Device
{
    public static string getDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static string getDeviceType()
    {
        return "android";
    }

    public static string GetDetailedDeviceInfo()
    {
        return getDetailedAndroidInfo();
    }

    private static string getDetailedAndroidInfo()
    {
	    System.IntPtr jcStatic = AndroidJNI.FindClass("com/rentalia/deviceinfo/DeviceInfo");
	    System.IntPtr clsStatic = AndroidJNI.NewLocalRef(jcStatic);

	    // The JNI signature means no parameters and a Java String result, which is why an empty
	    // argument array is passed.
	    System.IntPtr midGetAndroidDeviceInfo = AndroidJNI.GetStaticMethodID(clsStatic, "getAndroidDeviceInfo","()Ljava/lang/String;");
	    jvalue[] valArgs = new jvalue[0];
	    
	    return AndroidJNI.CallStaticStringMethod(clsStatic, midGetAndroidDeviceInfo, valArgs);

    }

	
	private static string getDetailedIosInfo() {
		
		return string.Empty;
	}
	
	
}
