using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Game;
using Game.Shared;
using Game.Shared.Command;
using MailSystem;

namespace UnityIAP
{
    /// <summary>
    /// The store through Unity IAP. The products come from the IAP product catalog: each catalog
    /// product's first payout names what it gives, with the entity's database id as payout data
    /// and the count as quantity. A bought product stays pending in the store until the server has
    /// verified its receipt, so a purchase that is interrupted is delivered again on the next
    /// start.
    /// </summary>
    public class UnityIAPHandler : PurchaseSystem, IStoreListener
    {
        private const string PLATFORM = "android";

        private IStoreController controller;
        private List<PurchasableItem> items = new List<PurchasableItem>();
        private List<Mail> collectQueue = new List<Mail>();
        private ClientGameMakePurchase pendingPurchase;

        public UnityIAPHandler()
        {
            // The purchase files' pack, which support requests attach.
            SOLVEDEXSocial.setupFileSystem("solvedexUnibill");
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (ProductCatalogItem product in ProductCatalog.LoadDefaultCatalog().allProducts)
            {
                if (product.Payouts.Count == 0)
                {
                    continue;
                }
                ProductCatalogPayout payout = product.Payouts[0];
                PurchasableItem item = new PurchasableItem(product.id, product.defaultDescription.Title, Convert.ToInt32(payout.data), (int)payout.quantity);
                item.display = Resources.Load<Texture2D>("IAP/" + product.id);
                items.Add(item);
                builder.AddProduct(product.id, product.type);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public override bool IsInitialized()
        {
            return controller != null;
        }

        public override void update()
        {
        }

        public override void kill()
        {
            menu = null;
        }

        #region Store callbacks
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            foreach (PurchasableItem item in items)
            {
                Product product = controller.products.WithID(item.Id);
                if (product != null)
                {
                    item.localizedPriceString = product.metadata.localizedPriceString;
                }
            }
            if (menu != null) menu.onBillerReady();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("UnityIAPHandler: store unavailable: " + error);
        }

        /// <summary>
        /// Sends the receipt to the server for verification; the product stays pending until the
        /// server answers.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            PurchasableItem item = GetPurchaseItemById(e.purchasedProduct.definition.id);
            if (menu != null) menu.onPurchased(item);

            ClientGameMakePurchase purchaseCommand = pendingPurchase;
            if (purchaseCommand == null || purchaseCommand.purchaseId != e.purchasedProduct.definition.id)
            {
                // A purchase delivered again after a restart has no purchase command of this run.
                purchaseCommand = new ClientGameMakePurchase(GameServerState.Instance.getTime(), GameServerState.Instance.getPlayerUserID(), item);
            }
            pendingPurchase = null;

            GameVerifyPurchase cmd = GameServerState.Instance.verifyPurchase(e.purchasedProduct.receipt, purchaseCommand, PLATFORM);
            GameServerState.Instance.applyOffer(cmd, GameServerState.Instance.findBestOffer(cmd));
            if (GameServerState.Instance.isValidCommand(cmd, true))
            {
                GameServerState.Instance.commandExecute(cmd);
            }
            if (menu != null) menu.setBlockerEnabled(true, false, UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("VERIFYING_PURCHASE_SERVER"));
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("UnityIAPHandler: purchase of " + product.definition.id + " failed: " + reason);
            pendingPurchase = null;
            if (menu != null) menu.onFailed(GetPurchaseItemById(product.definition.id));
            if (menu != null) menu.setBlockerEnabled(false, false, string.Empty);
            purchaseLock = false;
        }
        #endregion Store callbacks

        /// <summary>
        /// Starts the store purchase of the command's product. Without a store, or while another
        /// purchase runs, the purchase fails at once.
        /// </summary>
        public override void Purchase(ClientGameMakePurchase purchaseCommand)
        {
            if (purchaseLock)
            {
                return;
            }
            if (!IsInitialized() || purchaseCommand.item == null)
            {
                if (menu != null) menu.onFailed(purchaseCommand.item);
                return;
            }
            purchaseLock = true;
            pendingPurchase = purchaseCommand;
            controller.InitiatePurchase(purchaseCommand.item.Id);
            if (menu != null) menu.setBlockerEnabled(true, false, UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("VERIFYING_PURCHASE"));
        }

        /// <summary>
        /// The pending product whose receipt is this one, or null.
        /// </summary>
        private Product findPendingProduct(string receipt)
        {
            if (controller == null)
            {
                return null;
            }
            foreach (Product product in controller.products.all)
            {
                if (product.receipt == receipt)
                {
                    return product;
                }
            }
            return null;
        }

        public override void onSuccessfulPurchase(string receipt, Mail mail, bool delete)
        {
            Product product = findPendingProduct(receipt);
            if (delete && product != null)
            {
                controller.ConfirmPendingPurchase(product);
            }
            collectQueue.Add(mail);
            if (menu != null) menu.onPurchaseVerified(product == null ? string.Empty : product.definition.id);
            if (menu != null) menu.setBlockerEnabled(false, true, string.Empty);
            purchaseLock = false;
        }

        /// <summary>
        /// A rejected receipt the server marks for deletion is dropped from the store; any other
        /// stays pending and is verified again on the next start. The menu shows the server's
        /// message on its failure panel.
        /// </summary>
        public override void onFailedPurchase(string receipt, string message, bool delete)
        {
            Product product = findPendingProduct(receipt);
            if (delete && product != null)
            {
                controller.ConfirmPendingPurchase(product);
            }
            if (menu != null) menu.setFailure(message);
            purchaseLock = false;
        }

        /// <summary>
        /// Only runs on the front end. Only mails from "IAP" marked autoCollect are handled, and only
        /// their diamond or coin attachments; the queue is emptied either way.
        /// </summary>
        public override void collectIAP()
        {
            if (!GameServerState.isForFrontEnd || collectQueue.Count == 0)
            {
                return;
            }

            bool atLeastOneSuccess = false;
            foreach (Mail m in collectQueue)
            {
                if (m.senderId.CompareTo("IAP") != 0 || !m.autoCollect)
                {
                    continue;
                }
                foreach (KeyValuePair<string, Attachment> kv in m.attachments)
                {
                    if (m.canCollectAttachment(kv.Key) &&
                        (kv.Value.dbId == GameServerState.DiamondsID() || kv.Value.dbId == GameServerState.CoinsID()))
                    {
                        GameMailCollect cmd = GameServerState.Instance.collectMailItem(m.id, kv.Key, 0, -1, -1, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), false);
                        GameServerState.Instance.applyOffer(cmd, GameServerState.Instance.findBestOffer(cmd));
                        ServerCommand.ValidationCode valid = GameServerState.Instance.commandValidate(cmd);
                        if (valid != ServerCommand.ValidationCode.OK &&
                            valid != ServerCommand.ValidationCode.INVALID_LOCATION &&
                            valid != ServerCommand.ValidationCode.INVALID_ISLAND)
                        {
                            UIManager.Instance.DisplayNotification("ERROR_" + valid.ToString());
                            AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
                        }
                        else
                        {
                            GameServerState.Instance.commandExecute(cmd);
                            atLeastOneSuccess = true;
                        }
                    }
                }
            }
            collectQueue.Clear();
            if (atLeastOneSuccess)
            {
                GameStateManager.Instance.SyncUI();
            }
        }

        /// <summary>
        /// The products whose id contains filter (lower-cased); an empty filter gives all.
        /// </summary>
        public PurchasableItem[] getItems(string filter = "")
        {
            if (filter == string.Empty)
            {
                return items.ToArray();
            }
            return items.FindAll(x => x.Id.Contains(filter.ToLowerInvariant())).ToArray();
        }

        /// <summary>
        /// The products that give the entity with this database id.
        /// </summary>
        public PurchasableItem[] GetPurchaseItemsById(int databaseId)
        {
            return items.FindAll(x => x.purchaseDataId == databaseId).ToArray();
        }

        public PurchasableItem GetPurchaseItemById(string productId)
        {
            return items.Find(x => x.Id == productId);
        }
    }
}
