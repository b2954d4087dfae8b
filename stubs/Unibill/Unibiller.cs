// Stand-in for Unibill (Outlinegames' billing plugin, namespace Unibill): the biller answers
// unpaid. Initialise reports ready with its catalogue, every purchase fails as cancelled by the
// user, nothing is ever bought and no receipt is made. Answers come on the next frame.
using System;
using System.Collections.Generic;
using StubSupport;

namespace Unibill
{
    public enum UnibillState
    {
        SUCCESS,
    }

    public enum PurchaseFailureReason
    {
        USER_CANCELLED,
    }

    public class PurchasableItem
    {
        public PurchasableItem(string id, string name, string localizedTitle, int amount)
        {
            Id = id;
            this.name = name;
            this.localizedTitle = localizedTitle;
            this.amount = amount;
        }

        public string Id { get; private set; }
        public string name { get; private set; }
        public string localizedTitle { get; private set; }
        public int amount { get; private set; }
    }

    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem { get; private set; }
        public string Receipt { get; private set; }
    }

    public class PurchaseFailedEvent
    {
        public PurchaseFailedEvent(PurchasableItem item, PurchaseFailureReason reason, string message)
        {
            PurchasedItem = item;
            Reason = reason;
            Message = message;
        }

        public PurchasableItem PurchasedItem { get; private set; }
        public PurchaseFailureReason Reason { get; private set; }
        public string Message { get; private set; }
    }

    public static class Unibiller
    {
        public static event Action<UnibillState> onBillerReady;
        public static event Action<bool> onTransactionsRestored;
        public static event Action<PurchaseFailedEvent> onPurchaseFailed;
        public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
        public static event Action<PurchasableItem> onPurchaseRefunded;

        static PurchasableItem[] items = new PurchasableItem[0];

        public static PurchasableItem[] AllPurchasableItems
        {
            get { return items; }
        }

        /// <summary>
        /// Takes the given items as the catalogue (null keeps the one there is, empty at first)
        /// and reports the biller ready.
        /// </summary>
        public static void Initialise(List<PurchasableItem> catalogue)
        {
            if (catalogue != null)
            {
                items = catalogue.ToArray();
            }
            PluginCallbacks.Post(delegate
            {
                if (onBillerReady != null)
                {
                    onBillerReady(UnibillState.SUCCESS);
                }
            });
        }

        public static PurchasableItem GetPurchasableItemById(string id)
        {
            return Array.Find(items, item => item.Id == id);
        }

        /// <summary>
        /// Nothing is ever bought here.
        /// </summary>
        public static int GetPurchaseCount(PurchasableItem item)
        {
            return 0;
        }

        public static void initiatePurchase(PurchasableItem item, string developerPayload)
        {
            PluginCallbacks.Post(delegate
            {
                if (onPurchaseFailed != null)
                {
                    onPurchaseFailed(new PurchaseFailedEvent(item, PurchaseFailureReason.USER_CANCELLED, "Purchases are not available"));
                }
            });
        }
    }
}
