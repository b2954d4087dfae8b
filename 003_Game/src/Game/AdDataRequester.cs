using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// Asks the ad mediation for the ads that suit a player, sending the player's ad segment data
    /// (amount spent, number of purchases, last purchase date) along with their id.
    /// </summary>
    public static class AdDataRequester
    {
        public static void requestMediationData(PlayerState player)
        {
            if (player == null)
            {
                return;
            }

            Dictionary<string, string> extraParams = new Dictionary<string, string>();
            if (player.getAdSegmentData() != null)
            {
                foreach (KeyValuePair<string, string> item in player.getAdSegmentData().getMediationParams())
                {
                    extraParams[item.Key] = item.Value;
                }
            }

            ads.UnityAdManager.GetMediationData(player.getUserGameId(), extraParams);
        }
    }
}
