/*
 * Runs the skyboat order menu and picks one view from server state. If the order can already be
 * completed, it jumps to the reward menu. Otherwise the first queued crafting item selects the
 * order view or the awaiting view, and the receiving view is used when there is no order. Dropping
 * an order entry on the chest builds, validates and executes a complete or help-friend command,
 * then refreshes the HUD, list and chest. Unmet requirements offer a diamond purchase. Widget
 * events are wired in Awake, one-shot handlers remove themselves, and OnDestroy detaches them all.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using Game.Shared.Command;

// Needed for MarketListing
using Market;
using UnityCommon.Singleton;
using UnityEngine;

public class SkyboatMenuScript : MenuScript
{
    public SkyboatOrderList orderList;
    public SkyboatChestWidget chestWidget;
    public SkyboatFullOrderWidget fullOrder;
    public SkyboatAwaitingOrderWidget awaitingOrder;
    public SkyboatReceivingOrderWidget receivingOrder;
    /// <summary>
    /// Holds the pending purchase between showing the confirmation popup and its callback; the
    /// callback clears it whether or not the player confirms.
    /// </summary>
    private GameDiamondsBuyMissing buyMissingCommand;

    private Quest order;
    private UIAirship airship;

    public void Init(UIAirship airship, Quest order)
    {
        base.Init();

        this.airship = airship;
        this.order = order;

        // Readiness check: an order-complete command for the airship, with its best offer applied,
        // is validated. OK means the whole order is ready to collect.
        var command = GameServerState.Instance.orderComplete(airship.InstanceItem);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode commandValidationCode = GameServerState.Instance.commandValidate(command);
        if (commandValidationCode == ServerCommand.ValidationCode.OK)
        {
            DisplayRewardMenu();
        }
        else
        {
            CraftingProgress progress;
            bool crafting = GameServerState.Instance.craftingProgress(airship.InstanceItem, out progress);
            // An empty queue returns before ScaleToScreen, so no view is chosen or scaled.
            if (progress.queued == 0)
            {
                // Skyboat isn't crafting
                return;
            }
            // The first queued item tells the phase. The departing recipe shows the order, and the
            // docking recipe shows the awaiting view. Any other item leaves every view as it was.
            EntityStatic currentItem = GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[0]);
            if (currentItem.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDeparting().getDatabaseID())
            {
                DisplayOrder(order);
            }
            else if (currentItem.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking().getDatabaseID())
            {
                DisplayAwaitingOrder();
            }
        }

        ScaleToScreen();
    }

    public void DisplayOrder(Quest order)
    {
        // A null order means none has arrived yet, so the receiving view waits for one.
        if (order != null)
        {
            awaitingOrder.Hide();
            receivingOrder.Hide();

            this.order = order;

            fullOrder.Hide();
            // Subscribed before the list is told to display, so orderList_OrderLoaded can set up
            // the full-order widget when loading reports back. That handler then unsubscribes
            // itself.
            orderList.OrderLoaded += orderList_OrderLoaded;
            orderList.DisplayOrder(order);
        }
        else
        {
            DisplayReceivingOrder();
        }
    }

    private void DisplayAwaitingOrder()
    {
        orderList.ClearList();
        fullOrder.Hide();
        receivingOrder.Hide();

        // One-shot: awaitingOrder_OnSkyboatArrived removes this subscription when it fires.
        awaitingOrder.OnSkyboatArrived += awaitingOrder_OnSkyboatArrived;
        awaitingOrder.DisplayForAirship(airship);
    }

    private void DisplayReceivingOrder()
    {
        orderList.ClearList();
        fullOrder.Hide();
        awaitingOrder.Hide();

        // Both handlers are removed together by whichever of them acts first, so only one
        // follow-up view is shown.
        receivingOrder.OnNewBoatOrderReceived += OnNewBoatOrderReceived;
        receivingOrder.OnNewBoatDocking += receivingOrder_OnNewBoatDocking;

        receivingOrder.Display(airship);
    }

    public override void Pop()
    {
        base.Pop();
    }

    protected override void Awake()
    {
        base.Awake();

        // These subscriptions last for the menu's lifetime and are detached in OnDestroy.
        chestWidget.NewCrateReady += chestWidget_NewCrateReady;
        orderList.OrderDropped += orderList_OrderDropped;
        orderList.OrderHelpAccepted += orderList_OrderHelpAccepted;
    }

    void OnDestroy()
    {
        // Each widget is null-checked because destroyed Unity objects compare equal to null during
        // teardown.
        if (orderList != null)
        {
            orderList.OrderDropped -= orderList_OrderDropped;
            orderList.OrderHelpAccepted -= orderList_OrderHelpAccepted;
            orderList.OrderLoaded -= orderList_OrderLoaded;
        }
        if (receivingOrder != null)
        {
            receivingOrder.OnNewBoatOrderReceived -= OnNewBoatOrderReceived;
            receivingOrder.OnNewBoatDocking -= receivingOrder_OnNewBoatDocking;
        }
        if (awaitingOrder != null)
        {
            awaitingOrder.OnSkyboatArrived -= awaitingOrder_OnSkyboatArrived;
        }
        if (chestWidget != null)
        {
            chestWidget.NewCrateReady-= chestWidget_NewCrateReady;
        }
        if (fullOrder != null)
        {
            fullOrder.OrderExpired -= fullOrder_OrderExpired;
        }
    }

    void orderList_OrderLoaded()
    {
        orderList.OrderLoaded -= orderList_OrderLoaded;
        // The widget gets the stored order and this menu's target; its expiry event is subscribed
        // only after this point.
        fullOrder.Init(order, target);
        fullOrder.OrderExpired += fullOrder_OrderExpired;
    }

    void chestWidget_NewCrateReady()
    {
        // Repeats the readiness check from Init when the chest reports a new crate. A complete
        // order goes to the reward menu; otherwise the crate is dropped.
        GameOrderComplete command = GameServerState.Instance.orderComplete(airship.InstanceItem);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode commandValidationCode = GameServerState.Instance.commandValidate(command);
        if (commandValidationCode == ServerCommand.ValidationCode.OK)
        {
            DisplayRewardMenu();
        }
        else
        {
            chestWidget.DropCrate();
        }
    }

    void OnNewBoatOrderReceived()
    {
        // Ignored until the airship has an active order; both handlers stay attached so a later
        // notification can retry.
        if (airship.HasActiveOrder())
        {
            receivingOrder.OnNewBoatOrderReceived -= OnNewBoatOrderReceived;
            receivingOrder.OnNewBoatDocking -= receivingOrder_OnNewBoatDocking;
            DisplayOrder(airship.ActiveOrder);
        }
    }

    void receivingOrder_OnNewBoatDocking()
    {
        receivingOrder.OnNewBoatOrderReceived -= OnNewBoatOrderReceived;
        receivingOrder.OnNewBoatDocking -= receivingOrder_OnNewBoatDocking;
        DisplayAwaitingOrder();
    }

    private void DisplayRewardMenu()
    {
        // Pops this menu first, then pushes the reward menu and makes it the target's active menu.
        UIManager.Instance.PopSpecificMenu(this.gameObject);
        
        GameObject rewardMenu = UIManager.Instance.PushMenu("menu_airship_collectreward");
        SkyboatRewardCollectMenu rewardCollectMenu = rewardMenu.GetComponent<SkyboatRewardCollectMenu>();
        rewardCollectMenu.Init(order);
        rewardCollectMenu.target = target;
        rewardCollectMenu.target.ActiveMenu = rewardCollectMenu.gameObject;
    }

    private void fullOrder_OrderExpired()
    {
    }

    void AttemptCompleteOrder(SkyboatOrderEntry sender)
    {
        // While visiting another market, the drop becomes a help-friend command for that market's
        // matching listing. At home it completes the dragged order itself.
        ServerCommand command = null;
        if (GameServerState.Instance.isVisiting())
        {
            PlayerMarket market = GameServerState.Instance.getLastViewedMarket();
            MarketListing listing;
            // Listings are keyed by the static quest's database id; a missing key ends the attempt
            // silently.
            if (!market.boatRequests.TryGetValue(sender.Order.getStaticQuest().getDatabaseID(), out listing))
            {
                // The remote market doesn't need this order
                return;
            }
            command = GameServerState.Instance.orderHelpFriend(market, listing);
        }
        else
        {
            command = GameServerState.Instance.orderComplete(sender.Order);
        }
        // The best offer is applied before validation, so validation and the reward and cost
        // lookups see the command with its offer.
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode commandValidationCode = GameServerState.Instance.commandValidate(command);
        if (commandValidationCode == ServerCommand.ValidationCode.OK)
        {
            IList<InventoryEntity> reward = GameServerState.Instance.commandReward(command);
            List<InventoryEntity> costs = GameServerState.Instance.commandCost(command);
            if (command is GameOrderHelpFriend)
            {
                PlayerMarket market = GameServerState.Instance.getLastViewedMarket();
                SkyboatHelpFriendPopup popup = UIManager.Instance.PushMenu("menu_airship_friend_help_popup", UIManager.Instance.frontPopupRoot).GetComponent<SkyboatHelpFriendPopup>();
                // The popup shows only the first cost entry. It is pushed before executing so its
                // market-update subscription is already in place when updates arrive.
                popup.Init(market.owner.playerName, costs[0]);
                GameServerState.Instance.commandExecute(command);
                // Requests a fresh copy of the UI user's market and refreshes the order views once
                // it arrives.
                UpdateMarket(sender, costs);
                if (costs != null)
                {
                    UIManager.Instance.hud.ItemRemoved(costs);
                }
            }
            else
            {
                GameServerState.Instance.commandExecute(command);
                if (reward != null)
                {
                    UIManager.Instance.hud.ItemGained(sender.gameObject, reward);
                }
                if (costs != null)
                {                
                    UIManager.Instance.hud.ItemRemoved(costs);
                }
                // Marks the entry done and hides its help request, then animates the chest and
                // refreshes the full order and list.
                sender.SetOrderComplete(true);
                sender.requestHelpWidget.gameObject.SetActive(false);
                // Animate the chest "fill" gauge
                chestWidget.AnimateOrderComplete();

                UpdateOrderStatus();
            
                orderList.RefreshGrid();
                fullOrder.Refresh();
            }
            // The reward list is handed back after either branch and must not be used afterwards.
            GameServerState.ReturnInventoryEntityList(reward, true);
        }
        else if(commandValidationCode == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)
        {
            // Wraps the unmet command in a diamond buy-missing command with its own best offer.
            // The diamond cost shown is that of its child command.
            this.buyMissingCommand = GameServerState.Instance.diamondBuyMissing(command);
            GameServerState.Instance.applyOffer(this.buyMissingCommand, GameServerState.Instance.findBestOffer(this.buyMissingCommand, false));

            string message = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_BUY_MISSING_MATERIALS");
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
            Regex diaRegex = new Regex("{DIAMOND_QUANTITY}");
            // Fills the {DIAMOND_QUANTITY} placeholder; for example, a cost of 12 puts 12 into the
            // localized confirmation text.
            message = diaRegex.Replace(message, GameServerState.Instance.commandDiamondCost(this.buyMissingCommand.ChildCommand).ToString());
            GameObject confirmMenu = UIManager.Instance.DisplayBuyMaterials(message, command);

            BuyMaterialsConfirmationScript popup = confirmMenu.GetComponent<BuyMaterialsConfirmationScript>();
            // Runs the stored purchase only on confirm and clears the field in both cases.
            popup.SetCallback((bool confirmed) =>
            {
                if (confirmed)
                {
                    BuyMissingMaterials(sender,this.buyMissingCommand);
                }
                this.buyMissingCommand = null;
            });

            GameServerState.SendMetricEvent("buy_missing", "reason", "boat");
        }
    }

    void BuyMissingMaterials(SkyboatOrderEntry orderEntry, ServerCommand command)
    {
        // Validates the purchase again when the player confirms, and executes it only on OK.
        ServerCommand.ValidationCode commandValidationCode = GameServerState.Instance.commandValidate(command);
        if (commandValidationCode == ServerCommand.ValidationCode.OK)
        {
            IList<InventoryEntity> reward = GameServerState.Instance.commandReward(command);
            List<InventoryEntity> costs = null;
            // A buy-missing command reports its combined cost for the active player; any other
            // command uses its plain cost.
            if (command is GameDiamondsBuyMissing)
            {
                costs = (command as GameDiamondsBuyMissing).combinedCost(GameServerState.Instance.getActivePlayer());
            }
            else
            {
                costs = GameServerState.Instance.commandCost(command);
            }
            
            // While visiting, the same friend popup as the help path is shown, with the first cost
            // entry.
            if(GameServerState.Instance.isVisiting())
            {
                PlayerMarket market = GameServerState.Instance.getLastViewedMarket();
                SkyboatHelpFriendPopup popup = UIManager.Instance.PushMenu("menu_airship_friend_help_popup", UIManager.Instance.frontPopupRoot).GetComponent<SkyboatHelpFriendPopup>();
                popup.Init(market.owner.playerName, costs[0]);
            }

            GameServerState.Instance.commandExecute(command);
            UpdateMarket(orderEntry, costs);
            if (reward != null)
            {
                UIManager.Instance.hud.ItemGained(null, reward);
            }
            GameServerState.ReturnInventoryEntityList(reward, true);

            if (costs != null)
            {
                UIManager.Instance.hud.ItemRemoved(costs);
            }
            // The HUD diamond count is set from the inventory after execution, so it shows the
            // spent diamonds.
            UIManager.Instance.hud.GetComponent<HUDScript>().SetDiamonds(GameServerState.Instance.getActivePlayer().getInventory().count(GameServerState.DiamondsID()));

            orderEntry.SetOrderComplete(true);

            // The help-request widget is hidden only when the command itself is a
            // GameOrderComplete.
            if (command is GameOrderComplete)
            {
                orderEntry.requestHelpWidget.gameObject.SetActive(false);
            }
            // Animate the chest "fill" gauge
            chestWidget.AnimateOrderComplete();
        }
        else
        {
            // Insufficient currency opens the buy-currency screen with the pending purchase. Other
            // failures show a notification keyed "ERROR_" plus the code name, such as
            // ERROR_REQUIREMENTS_NOT_MET.
            if (commandValidationCode == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
            {
                UIManager.Instance.DisplayBuyCurrency("ERROR_" + commandValidationCode.ToString(), buyMissingCommand);
            }
            else
            {
                UIManager.Instance.DisplayNotification("ERROR_" + commandValidationCode.ToString());
            }

            
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
        }
    }

    void UpdateMarket(SkyboatOrderEntry orderEntry, List<InventoryEntity> costs)
    {
        var command = GameServerState.Instance.visitMarket(GameServerState.Instance.getUIUserId());
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        if (GameServerState.Instance.isValidCommand(command, false))
        {
            // Declared before assignment so the lambda can unsubscribe itself on its first call.
            System.EventHandler onMarketUpdated = null;
            onMarketUpdated = (object sender, System.EventArgs args) =>
            {
                GameServerState.Instance.marketupdated -= onMarketUpdated;
                // Refreshes only if this menu is still the target's active menu, because a reward
                // menu may have replaced it before the update arrived.
                if (target != null && target.ActiveMenu != null && target.ActiveMenu.GetComponent<SkyboatMenuScript>() != null)
                {
                    if (orderEntry != null)
                        orderEntry.SetOrderComplete(true);
                    // Animate the chest "fill" gauge
                    chestWidget.AnimateOrderComplete();

                    UpdateOrderStatus();
                }
            };
            // Subscribed before executing, so an update raised during execution is still caught.
            GameServerState.Instance.marketupdated += onMarketUpdated;
            GameServerState.Instance.commandExecute(command);
        }
    }

    void UpdateOrderStatus()
    {
        fullOrder.Refresh();
        orderList.RefreshGrid();
    }

    void awaitingOrder_OnSkyboatArrived()
    {
        awaitingOrder.OnSkyboatArrived -= awaitingOrder_OnSkyboatArrived;
        // The active order is refreshed before it is shown, so the arrived boat's new order is
        // displayed.
        airship.UpdateActiveOrder();
        DisplayOrder(airship.ActiveOrder);
    }

    void orderList_OrderDropped(SkyboatOrderEntry sender)
    {
        // A drop counts only when it is over the chest; anywhere else the entry goes back to where
        // it started.
        if (sender.DraggableUIElement.IsOver(chestWidget.Chest))
        {
            AttemptCompleteOrder(sender);
        }
        else
        {
            sender.DraggableUIElement.ReturnToOrigin(false);
        }
    }

    void orderList_OrderHelpAccepted()
    {
        // After help is accepted, the full order is refreshed and checked again; if it now
        // validates, the reward menu replaces this one.
        fullOrder.Refresh();
        
        var command = GameServerState.Instance.orderComplete(airship.InstanceItem);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode commandValidationCode = GameServerState.Instance.commandValidate(command);

        if (commandValidationCode == ServerCommand.ValidationCode.OK)
        {
            DisplayRewardMenu();
        }
    }
}
