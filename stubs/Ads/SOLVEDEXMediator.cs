// Stand-in for the game's ad mediation Android plugin (Java classes com.rentalia.ads.SOLVEDEXMediator
// and SOLVEDEXNewsFlash, reached through the Android bridge): there is no ad network here, so no
// placement exists, nothing loads or shows, and a native placement (the bulletin's news) holds no
// ads. A news load finds no news to download and reports its download complete on the next frame,
// as the plugin does, to the scene's ad manager object.
using StubSupport;
using UnityEngine;

namespace com.rentalia.ads
{
    public static class SOLVEDEXMediator
    {
        public static void giveDataTrackingConsent(bool consent) { }
        public static void getMediationData(string userID, string paramsToSend, bool autoClearOldData) { }
        public static void clearMediationData() { }
        public static void completeAction(string network, string action) { }
        public static void getTapjoyPoints() { }

        /// <summary>
        /// The placement's ads, in the form the game reads: its name and an empty ad list.
        /// </summary>
        public static string getNativePlacementJson(string placement)
        {
            return MiniJSON.jsonEncode(new System.Collections.Hashtable { { "placement_name", placement }, { "ad_list", new System.Collections.ArrayList() } });
        }

        public static byte[] getNativeMainImgData(string placement) { return null; }
        public static byte[] getNativeIconImgData(string placement) { return null; }
        public static void reportNativeAdImpression(int id, string placement) { }
        public static void reportNativeAdClick(int id, string placement) { }
        public static void loadPlacement(string placement, string paramsToSend) { }
        public static void showPlacement(string placement, string paramsToSend, bool requireLoad, bool requireLoadingIndicator) { }
        public static bool isNewsFlashVideo(string placement, bool checkMediation) { return false; }
        public static bool isPlacementLoaded(string placement) { return false; }
        public static bool hasPlacement(string placement) { return false; }
        public static string getPlacementParameter(string placement, string paramKey) { return string.Empty; }
    }

    public static class SOLVEDEXNewsFlash
    {
        // The scene object the plugin sends its answers to (the game's ads.UnityAdManager).
        const string AdManagerObject = "UnityAdManager";

        public static void loadNewsFlash(string placement, string extraDataForNetwork)
        {
            PluginCallbacks.Post(delegate
            {
                // As the engine's UnitySendMessage, which the plugin answers through: the named
                // scene object gets the message with its one string argument, if it is there.
                GameObject manager = GameObject.Find(AdManagerObject);
                if (manager != null)
                {
                    manager.Send("imageDataDownloadComplete", placement, true, SendMessageOptions.DontRequireReceiver);
                }
            });
        }

        public static void showNewsFlash(string placement) { }
        public static void showNewsFlashByIndex(string placement, int index) { }
        public static void showNewsFlashById(string placement, int id) { }
        public static bool isNewsFlashVideo(string placement, bool checkMediation) { return false; }
    }
}
