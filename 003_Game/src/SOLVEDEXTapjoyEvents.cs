/*
 * Forwards analytics calls (custom events, purchases and user level) from C# to static methods of
 * the Android Java class named by TAPJOY_CLASS. The class keeps no state besides that constant.
 * Each method opens its own handle to the Java class, makes one static call and disposes the
 * handle, so calls can be made in any order. Unity picks the Java overload from the number and C#
 * types of the arguments passed (string, long, double or int).
 */
using UnityEngine;

public class SOLVEDEXTapjoyEvents
{
    const string TAPJOY_CLASS = "com.rentalia.ads.SOLVEDEXTapjoyEvents";

    public static void TrackEvent(string eventName)
    {
        // Disposing right after the call releases the JNI reference at once instead of leaving it
        // for the garbage collector.
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackEvent", eventName);
        javaClass.Dispose();
    }
    public static void TrackEvent(string eventName, string eventData)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackEvent", eventName, eventData);
        javaClass.Dispose();
    }
    public static void TrackEvent(string eventName, long value)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackEvent", eventName, value);
        javaClass.Dispose();
    }
    public static void TrackEvent(string category, string eventName, long value)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackEvent", category, eventName, value);
        javaClass.Dispose();
    }
    /// <summary>
    /// All five arguments always reach Java, so omitted defaults arrive as null and 0. For example,
    /// TrackEvent("shop", "open", "a") sends ("shop", "open", "a", null, 0L).
    /// </summary>
    public static void TrackEvent(string category, string eventName, string parameter1, string parameter2 = null, long value = 0)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackEvent", category, eventName, parameter1, parameter2, value);
        javaClass.Dispose();
    }
    /// <summary>
    /// Unused value slots go to Java as a null name with value 0, so the Java side sees the same
    /// ten-argument signature on every call.
    /// </summary>
    public static void TrackEvent(string category, string eventName, string parameter1,
        string parameter2, string value1Name, long value1, string value2Name = null, long value2 = 0, string value3Name = null, long value3 = 0)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackEvent", category, eventName, parameter1, parameter2, value1Name, value1, value2Name, value2, value3Name, value3);
        javaClass.Dispose();
    }

    public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId = null)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        // A missing campaignId is sent as null, so this always calls the four-argument Java
        // method, never the two-argument one below.
        javaClass.CallStatic("trackPurchase", productId, currencyCode, productPrice, campaignId);
        javaClass.Dispose();
    }

    public static void TrackPurchase(string productIdentifier, double price)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("trackPurchase", productIdentifier, price);
        javaClass.Dispose();
    }

    public static void SetUserLevel(int userLevel)
    {
        AndroidJavaClass javaClass = new AndroidJavaClass(TAPJOY_CLASS);
        javaClass.CallStatic("setUserLevel", userLevel);
        javaClass.Dispose();
    }

}
