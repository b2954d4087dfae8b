// Stand-in for the Tapjoy event-tracking Android plugin (Java class
// com.rentalia.ads.SOLVEDEXTapjoyEvents, reached through the Android bridge): there is no Tapjoy
// service here, so the tracked events, purchases and user level go nowhere.
namespace com.rentalia.ads
{
    public static class SOLVEDEXTapjoyEvents
    {
        public static void trackEvent(string eventName) { }
        public static void trackEvent(string eventName, string eventData) { }
        public static void trackEvent(string eventName, long value) { }
        public static void trackEvent(string category, string eventName, long value) { }
        public static void trackEvent(string category, string eventName, string parameter1, string parameter2, long value) { }
        public static void trackEvent(string category, string eventName, string parameter1, string parameter2,
            string value1Name, long value1, string value2Name, long value2, string value3Name, long value3) { }
        public static void trackPurchase(string productId, string currencyCode, double productPrice, string campaignId) { }
        public static void trackPurchase(string productIdentifier, double price) { }
        public static void setUserLevel(int userLevel) { }
    }
}
