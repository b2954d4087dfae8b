/*
 * NativeAd holds the fields of one ad read from a decoded JSON object, and NativeAdPlacement
 * decodes a placement string and builds one NativeAd from each entry in its "ad_list" array. Both
 * constructors of NativeAd read the same keys, so the string constructor is the JSON-text form of
 * the Hashtable one. An ad's click and impression reports pass the ad itself to UnityAdManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Util;
using BELMEVEL;

namespace ads
{
    public class NativeAd
    {
        public int id = -1;
        public string mainImagePath = string.Empty;
        public string iconImagePath = string.Empty;
        public string title = string.Empty;
        public string description = string.Empty;
        public string action = string.Empty;
        public string placementName = string.Empty;

        public NativeAd(string json)
        {
            // The cast throws InvalidCastException if the top-level JSON value is not an object.
            Hashtable parsedJson = (Hashtable)MiniJSON.jsonDecode(json);
			UnityEngine.Debug.Log("Creating Native Ad with json = "+parsedJson.toJson());
            mainImagePath = (string)parsedJson["main_path"];
            iconImagePath = (string)parsedJson["icon_path"];
            // Convert.ToInt32 accepts whatever number type the decoder produced, and turns a
            // missing "id" (null) into 0 instead of keeping -1.
            id = Convert.ToInt32(parsedJson["id"]);
            title = (string)parsedJson["title"];
            description = (string)parsedJson["description"];
            action = (string)parsedJson["action"];
            placementName = (string)parsedJson["placement"];
        }

        public NativeAd(Hashtable jsonObj)
        {
            // A missing key yields null from the Hashtable, so that field becomes null rather than
            // keeping its string.Empty default.
            mainImagePath = (string)jsonObj["main_path"];
            iconImagePath = (string)jsonObj["icon_path"];
            id = Convert.ToInt32(jsonObj["id"]);
            title = (string)jsonObj["title"];
            description = (string)jsonObj["description"];
            action = (string)jsonObj["action"];
            placementName = (string)jsonObj["placement"];
        }

        public void reportClick()
        {
            UnityAdManager.SendClick(this);
        }

        public void reportImpression()
        {
            UnityAdManager.SendImpression(this);
        }
    }

    public class NativeAdPlacement
    {
        string placementName = string.Empty;
        List<NativeAd> ads = new List<NativeAd>();
        
        public NativeAdPlacement(string json)
        {
            Hashtable parsedJson = (Hashtable)MiniJSON.jsonDecode(json);
            placementName = (string)parsedJson["placement_name"];
            ArrayList adList = (ArrayList)parsedJson["ad_list"];
			UnityEngine.Debug.Log("placement name = "+placementName);
            // Each element is cast to Hashtable, so a non-object entry throws, and a missing
            // "ad_list" leaves adList null and fails here.
            foreach (Hashtable ad in adList)
            {
                ads.Add(new NativeAd(ad));
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes the caller makes to it also change this
        /// placement's ads.
        /// </summary>
        public List<NativeAd> getAds()
        {
            return ads;
        }
    }
}
