/*
 * Client-side subclasses of shared command and response types, each overriding internalProcess to
 * apply client effects. Most run the shared base logic first, then touch UI, transitions or IAP
 * handlers only when isForFrontEnd is set, so the same command can also be applied without a front
 * end. State flows through the GameServerState, GameStateManager, UIManager and IAPHandler
 * singletons rather than through the commands themselves. ClientGameMakePurchase resolves its
 * PurchasableItem lazily, computes coin or diamond rewards, and parks itself in delayedPurchase.
 */
using System;
using System.Collections.Generic;
using javax.json;
using UnityIAP;
using UnityEngine;
using Game.Shared.Command;
using Game.Shared;
using MailSystem;
using Prime31.TransitionKit;
using UnityCommon.Singleton;
using static Game.Shared.GameServerStateBase;

namespace Game
{
    /// <summary>
    /// Applies a friend-visit response: on success it switches the view to the friend's island,
    /// otherwise it shows an error notification.
    /// </summary>
    class ClientResponseVisitFriend : ResponseVisitFriend
    {
        public ClientResponseVisitFriend() : base() { }

        static Action okAction;
        static IslandTransition.OnTransitionCompleteDelegate onTransitionComplete;
        /// <summary>
        /// Shows a notification for the given text key; closing it re-enables the HUD context bar
        /// and pops every UI menu. Without a front end it does nothing.
        /// </summary>
        private static void DoNotificationWithDismiss(string text)
        {
            //display a dismissable notification
            if (isForFrontEnd)
            {
                MenuScript ms = UIManager.Instance.DisplayNotification(text).GetComponent<MenuScript>();
                ms.SetOnCloseCallback(() =>
                {
                    UIManager.Instance.hud.contextbar_.Enable();
                    UIManager.Instance.PopAll();
                }, true);
            }
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            switch (result)
            {
                case VisitResult.SUCCESS:
                    if (isForFrontEnd)
                    {
                        // The island swap runs in OnScreenObscured so the change happens while the
                        // transition hides the screen; input stays off from then until
                        // OnTransitionComplete turns it back on.
                        IslandTransition transition = new IslandTransition();
                        transition.OnScreenObscured = () =>
                        {
                            dumbStuff(player, additionalMetricsData);
                            GameStateManager.Instance.SetInputEnabled(false);
                        };
                        transition.OnTransitionComplete = () =>
                        {
                            GameStateManager.Instance.SetInputEnabled(true);
                        };
                        Prime31.TransitionKit.TransitionKit.instance.transitionWithDelegate(transition);
                    }
                    else
                    {
                        // Without a front end the visit state is applied straight away, with no
                        // transition.
                        dumbStuff(player, additionalMetricsData);
                    }
                    break;
                case VisitResult.INVALID_ID:
                    if (isForFrontEnd)
                    {
                        DoNotificationWithDismiss("FRIEND_VISIT_ERROR");
                    }
                    break;
                case VisitResult.OLD_VERSION:
                    if (isForFrontEnd)
                    {
                        DoNotificationWithDismiss("INCOMPATIBLE_VERSION");
                    }
                    break;
                case VisitResult.NO_PASS_ID:
                    if (isForFrontEnd)
                    {
                        DoNotificationWithDismiss("FRIEND_VISIT_EMPTY");
                    }
                    break;
            }
        }

        /// <summary>
        /// Order matters: crystals are cleared from the current player's hidden-object state before
        /// the base visit logic runs, then the UI player becomes friend, the visit update fires,
        /// islandId loads, frame time is set to server now, and the UI syncs.
        /// </summary>
        private void dumbStuff(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.Instance.getPlayerHiddenObjectState(player).RemoveAllCrystals();
            base.internalProcess(player, additionalMetricsData);
            if (isForFrontEnd)
            {
                GameServerState.Instance.setUiPlayer(friend);
                GameServerState.Instance.triggerVisitUpdate(true);
                GameStateManager.Instance.LoadIsland(islandId, true);
                GameServerState.Instance.updateFrameTime(GameServerState.Instance.internalNowServerTime());
                GameStateManager.Instance.SyncUI(true);
            }
        }

    }

    class ClientResponseTokensUpdate : ResponseTokensUpdate
    {
        public ClientResponseTokensUpdate() : base() { }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);
            ClientResponseTokensUpdate command = this; //because unity doesn't like to hint me when tokenbox is null
            if (isForFrontEnd)
            {
                // On the front end the command's token box is handed to the player as is.
                player.setTokenBox(command.tokenBox);
            }
            else
            {
                // Otherwise the player gets a new TokenBox rebuilt from the command's JSON at the
                // current data format version, so it does not hold the command's instance.
                player.setTokenBox(new TokenBox(GameServerState.Instance.getDataFormatVersion(), command.tokenBox.toJson()));
            }
        }
    }

    class ClientAdSegmentData : ResponseAdSegmentData
    {
        public ClientAdSegmentData() : base() { }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);
            if (isForFrontEnd)
            {
                // After the base update, marks ad data dirty and notifies listeners and
                // MeditationRequestEvent of the new segment data.
                GameServerState.Instance.setDirtyAdData();
                GameServerState.Instance.triggerNewAdSegmentData();
                MeditationRequestEvent.newSegmentData();
            }
        }
    }

    class ClientResponseVerifyPurchase : ResponseVerifyPurchase
    {
        public ClientResponseVerifyPurchase() : base() { }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);
            // Mail from a successful verification goes to the player's mailbox with or without a
            // front end; a null mail list is skipped here.
            if (success && mail != null)
            {
                for (var i = 0; i < mail.Count; i++)
                {
                    player.mailbox.addMail(mail[i]);
                }
            }
            if (!isForFrontEnd) return;
            Debug.LogFormat("ClientCommand.cs internalProcess success = {0}", success);
            // One onSuccessfulPurchase call is made per mail item, each with the same receipt, so
            // a receipt bringing two mails reports success twice.
            if (success)
            {
                for (var i = 0; i < mail.Count; i++)
                {
                    IAPHandler.Instance.onSuccessfulPurchase(receipt, mail[i], deleteReceipt);
                }
            }
            else
            {
                IAPHandler.Instance.onFailedPurchase(receipt, message, deleteReceipt);
            }
        }
    }

    /// <summary>
    /// Purchase command that carries its PurchasableItem as well as the purchaseId the shared
    /// command stores.
    /// </summary>
    public class ClientGameMakePurchase : GameMakePurchase
    {
        /// <summary>
        /// Passes item.Id to the base, then sets item, which writes purchaseId again and caches the
        /// item.
        /// </summary>
        public ClientGameMakePurchase(ServerTime when, string userId, PurchasableItem item, bool deepLinked = false) : base(when, userId, item.Id, deepLinked) { this.item = item; }

        public ClientGameMakePurchase() : base() { }

        public ClientGameMakePurchase(JsonObject json) : base()
        {
            fromJson(json);
        }

        PurchasableItem itemField = null;
        /// <summary>
        /// Looks up the item by purchaseId through IAPHandler on first access and caches it; a null
        /// result is retried on the next access. The private setter keeps purchaseId and the cache
        /// in step.
        /// </summary>
        public PurchasableItem item
        {
            get
            {
                if (itemField == null)
                {
                    itemField = IAPHandler.Instance.GetPurchaseItemById(purchaseId);
                }
                return itemField;
            }
            private set
            {
                purchaseId = value.Id;
                itemField = value;
            }
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            // Returns a list holding at most one entry: coins or diamonds chosen by the item's
            // database ID, or nothing for any other item.
            IList<InventoryEntity> rewards = GameServerState.GetInventoryEntityList();
            InventoryEntity ie = null;

            if (item.purchaseData.getDatabaseID() == CoinsID())
            {
                int amount = item.amount;
                // An active offer can change the amount; for a 100-coin item the entry holds
                // whatever applyModGoldUp(100) returns.
                if (offer != null)
                {
                    amount = offer.applyModGoldUp(amount);
                }
                ie = new InventoryEntity(CoinsID(), amount);
            }
            if (item.purchaseData.getDatabaseID() == DiamondsID())
            {
                int amount = item.amount;
                if (offer != null)
                {
                    amount = offer.applyModDiamondUp(amount);
                }
                ie = new InventoryEntity(DiamondsID(), amount);
            }

            if (ie != null)
            {
                rewards.Add(ie);
            }

            return rewards;
        }

        /// <summary>
        /// Does not run base.internalProcess: on the front end it sends a purchase_attempt metric
        /// with the item ID and stores itself in delayedPurchase; nothing happens when the item
        /// cannot be resolved.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            if (item != null)
            {
                if (isForFrontEnd)
                {
                    GameServerState.SendMetricEvent("purchase_attempt", new string[] { "id", item.Id });
                    GameServerState.Instance.delayedPurchase = this;
                }
            }
        }
    }

    public class ClientResponseReplaceDailyQuest : ResponseReplaceDailyQuest
    {
        public ClientResponseReplaceDailyQuest(ServerTime when, Quest newDailyQuest) : base(when, newDailyQuest) { }

        public ClientResponseReplaceDailyQuest() : base() { }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);
            if (isForFrontEnd)
            {
                // Refreshes the goal menu only if one exists in the scene; FindObjectOfType
                // returns null otherwise.
                var gmenu = UnityEngine.Object.FindObjectOfType<GoalMenuScript>();
                if (gmenu != null)
                {
                    gmenu.UpdateList();
                }
            }
        }
    }

    public class ClientResponseRequestQuests : ResponseRequestQuests
    {
        public ClientResponseRequestQuests(List<Quest> quests, ServerTime when) : base(quests, when) { this.quests = quests; }

        public ClientResponseRequestQuests() : base() { }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            base.internalProcess(player, additionalMetricsData);
            if (isForFrontEnd)
            {
                // Same goal-menu refresh as the daily-quest response, after the base has applied
                // the quest list.
                var gmenu = UnityEngine.Object.FindObjectOfType<GoalMenuScript>();
                if (gmenu != null)
                {
                    gmenu.UpdateList();
                }
            }
        }
    }
}
