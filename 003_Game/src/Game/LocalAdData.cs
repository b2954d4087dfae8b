using javax.json;
using ads;

namespace Game
{
    /// <summary>
    /// Ad state kept on this device beside the save files: the placement the market newspaper
    /// shows its native ad from, and the native ad shown there this session.
    /// </summary>
    public class LocalAdData
    {
        protected const string NATIVE_MARKET_PLACEMENT_KEY = "nativeMarketPlacement";
        public const string DEFAULT_NATIVE_MARKET_PLACEMENT = "native_market";

        protected string nativeMarketPlacementName = DEFAULT_NATIVE_MARKET_PLACEMENT;

        // Kept for the session only; a new session loads a fresh ad.
        protected NativeAd nativeAd = null;

        public LocalAdData()
        {
        }

        public LocalAdData(JsonObject json)
        {
            if (json.containsKey(NATIVE_MARKET_PLACEMENT_KEY))
            {
                nativeMarketPlacementName = json.getString(NATIVE_MARKET_PLACEMENT_KEY);
            }
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = Game.Shared.GameServerStateBase.getJsonFactory().createObjectBuilder();
            json.add(NATIVE_MARKET_PLACEMENT_KEY, nativeMarketPlacementName);
            return json.build();
        }

        public string NativeMarketPlacementName
        {
            get { return nativeMarketPlacementName; }
        }

        public NativeAd NativeAd
        {
            get { return nativeAd; }
        }

        /// <summary>
        /// A new native ad is loaded only while none is cached, so the same ad stays on the
        /// newspaper for the rest of the session.
        /// </summary>
        public bool LoadNewNativePlacement()
        {
            return nativeAd == null;
        }

        public void CacheNativeAd(NativeAd ad)
        {
            nativeAd = ad;
        }

        public void ClearNativeAd()
        {
            nativeAd = null;
        }
    }
}
