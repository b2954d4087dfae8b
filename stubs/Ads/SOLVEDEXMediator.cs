// Stand-in for the game's ad mediation Android plugin (Java classes com.rentalia.ads.SOLVEDEXMediator
// and SOLVEDEXNewsFlash, reached through the Android bridge): there is no ad network here. It holds
// one placement, the structures' speed-up video ("speedup"): showing it shows nothing and reports
// the ad shown and dismissed on the next frame. A native placement (the bulletin's news) holds the
// ads listed in the persistent folder's Ads/PLACEMENT.json (a JSON array of ads as the game reads
// them), none without it. A news load has no images to download and reports its download complete
// on the next frame. The plugin's reports go to the scene's ad manager object.
using System.IO;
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
        /// The placement's ads, in the form the game reads: its name and the ad list of its file.
        /// </summary>
        public static string getNativePlacementJson(string placement)
        {
            string file = Path.Combine(Application.persistentDataPath, "Ads", placement + ".json");
            object ads = File.Exists(file) ? MiniJSON.jsonDecode(File.ReadAllText(file)) : new System.Collections.ArrayList();
            return MiniJSON.jsonEncode(new System.Collections.Hashtable { { "placement_name", placement }, { "ad_list", ads } });
        }

        public static byte[] getNativeMainImgData(string placement) { return null; }
        public static byte[] getNativeIconImgData(string placement) { return null; }
        public static void reportNativeAdImpression(int id, string placement) { }
        public static void reportNativeAdClick(int id, string placement) { }
        public static void loadPlacement(string placement, string paramsToSend) { }
        public static void showPlacement(string placement, string paramsToSend, bool requireLoad, bool requireLoadingIndicator)
        {
            if (hasPlacement(placement))
            {
                // "placement&network": no network shows it.
                SOLVEDEXNewsFlash.Report("adDidShow", placement + "&");
                SOLVEDEXNewsFlash.Report("adDidDismiss", placement + "&");
            }
        }

        public static bool isNewsFlashVideo(string placement, bool checkMediation) { return false; }
        public static bool isPlacementLoaded(string placement) { return false; }
        public static bool hasPlacement(string placement) { return placement == "speedup"; }
        public static string getPlacementParameter(string placement, string paramKey) { return string.Empty; }
    }

    public static class SOLVEDEXNewsFlash
    {
        // The scene object the plugin sends its answers to (the game's ads.UnityAdManager).
        const string AdManagerObject = "UnityAdManager";

        public static void loadNewsFlash(string placement, string extraDataForNetwork)
        {
            Report("imageDataDownloadComplete", placement);
        }

        internal static void Report(string message, string param)
        {
            PluginCallbacks.Post(delegate
            {
                // As the engine's UnitySendMessage, which the plugin answers through: the named
                // scene object gets the message with its one string argument, if it is there.
                GameObject manager = GameObject.Find(AdManagerObject);
                if (manager != null)
                {
                    manager.Send(message, param, true, SendMessageOptions.DontRequireReceiver);
                }
            });
        }

        public static void showNewsFlash(string placement) { }
        public static void showNewsFlashByIndex(string placement, int index) { }
        public static void showNewsFlashById(string placement, int id) { }
        public static bool isNewsFlashVideo(string placement, bool checkMediation) { return false; }
    }
}
