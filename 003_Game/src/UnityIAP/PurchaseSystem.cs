using MailSystem;
using Game;

namespace UnityIAP
{
    /// <summary>
    /// A store the game buys through. One purchase runs at a time: purchaseLock is set when a
    /// purchase starts and released when the store fails it or the server has verified or rejected
    /// it. The linked menu gets the store's callbacks.
    /// </summary>
    public abstract class PurchaseSystem
    {
        protected IAPMenu menu;

        public bool purchaseLock { get; protected set; }

        public void LinkMenu(IAPMenu menu)
        {
            this.menu = menu;
        }

        public void UnlinkMenu()
        {
            this.menu = null;
        }

        public abstract bool IsInitialized();

        /// <summary>
        /// Called every frame.
        /// </summary>
        public abstract void update();

        public abstract void Purchase(ClientGameMakePurchase purchaseCommand);

        /// <summary>
        /// The server verified the purchase with this receipt and sent its reward as mail.
        /// </summary>
        public abstract void onSuccessfulPurchase(string receipt, Mail mail, bool delete);

        public abstract void onFailedPurchase(string receipt, string message, bool delete);

        /// <summary>
        /// Collects the rewards of verified purchases.
        /// </summary>
        public abstract void collectIAP();

        public abstract void kill();
    }
}
