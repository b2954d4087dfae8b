using UnityEngine;
using Game;

namespace UnityIAP
{
    /// <summary>
    /// One product of the store as the game shows and rewards it: the store id, the text key of its
    /// title, what one purchase gives (amount of purchaseData, e.g. 500 coins), the price text the
    /// store reports and the pack picture.
    /// </summary>
    public class PurchasableItem
    {
        public string Id;
        public string name;
        public int amount;
        public int purchaseDataId;
        public string localizedPriceString = string.Empty;
        public Texture2D display;

        public PurchasableItem(string id, string name, int purchaseDataId, int amount)
        {
            this.Id = id;
            this.name = name;
            this.purchaseDataId = purchaseDataId;
            this.amount = amount;
        }

        /// <summary>
        /// Looked up in the static data on each read, since the store's products are known before
        /// the static data is loaded.
        /// </summary>
        public EntityStatic purchaseData
        {
            get { return GameServerState.Instance.getStaticData().getItemByID(purchaseDataId); }
        }
    }
}
