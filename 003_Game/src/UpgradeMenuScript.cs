/*
 * A confirmation menu for upgrading a selected structure. Init fills the level labels and
 * description and lays out the upgrade cost in rows of two. UpgradeStructure then validates and
 * executes the upgrade command. When requirements are not met, it builds a diamond buy-missing
 * command. It then opens the buy-currency screen if the cost is only coins and diamonds, or asks
 * for confirmation otherwise. That confirmation's handler feeds the buy-missing command back into
 * UpgradeStructure, with upgradeCommand and buyMissingCommand carrying the state between steps.
 */
using UnityEngine;
using System.Collections;

using Game.Shared;
using Game;
using Game.Shared.Command;

using System.Collections.Generic;
using System.Text.RegularExpressions;

public class UpgradeMenuScript : MenuScript {

    TweenAlpha alphaTween;
    TweenScale scaleTween;

    public GameObject requirementPrefab;
    public GameObject innerGridPrefab;

    public UIGrid requirementGrid;

    public UILabel structureName;
    public UILabel fromLevel;
    public UILabel toLevel;
    public UILabel upgradeDescription;

    Game.Shared.Command.GameDiamondsBuyMissing buyMissingCommand;
    Game.Shared.Command.ServerCommand upgradeCommand;

    Game.Shared.Offer craftQueueAddOffer;

    protected override void Awake() {
        base.Awake();
        alphaTween = GetComponent<TweenAlpha>();
        scaleTween = GetComponent<TweenScale>();
    }

    public void Init(UIStructure selectedEntity) {
        ScaleToScreen();
        // The scale tween's end is set to the size just fitted to the screen, so opening plays
        // toward it. A null entity returns right after, which leaves the labels unfilled.
        scaleTween.SetEndToCurrentValue();

        if(selectedEntity == null) {
            return;
        }

        if(context != null) {
            UIManager.Instance.hud.contextbar_.QueueContext(selectedEntity.gameObject, selectedEntity, context);
        }

        target = selectedEntity;
        structureName.text = SOLVEDEXLocalization.Instance.getString(selectedEntity.EntityStatic.getName());
        fromLevel.text = selectedEntity.InstanceItem.getLevel().ToString();
        toLevel.text = (selectedEntity.InstanceItem.getLevel() + 1).ToString();
        upgradeDescription.text = selectedEntity.CreateUpgradeDescription();

        PopulateRequirements(selectedEntity);

        alphaTween.PlayForward();
        scaleTween.PlayForward();
    }

    void PopulateRequirements(UIGameEntity selectedEntity) {
        // Each row is detached before Destroy so the childCount loop ends. Unity's Destroy takes
        // effect only later in the frame.
        while (requirementGrid.transform.childCount > 0) {
            Transform child = requirementGrid.transform.GetChild(0);
            child.parent = null;
            Destroy(child.gameObject);
        }

        upgradeCommand = (selectedEntity as UIStructure).UpgradeCommand();

        List<InventoryEntity> requirements = GameServerState.Instance.commandCost(upgradeCommand);
        GameObject innerGrid = null;
        // A new row opens at each even index, and a row opened on the last item gets maxPerLine 1.
        // With three requirements, items 0 and 1 share a row and item 2 sits alone. With four,
        // both rows hold two.
        for (int i = 0; i < requirements.Count; i++) {
            if (innerGrid == null || i % 2 == 0) {
                if (innerGrid != null) {
                    innerGrid.GetComponent<UIGrid>().Reposition();
                }
                innerGrid = NGUITools.AddChild(requirementGrid.gameObject, innerGridPrefab);
                UIGrid grid = innerGrid.GetComponent<UIGrid>();
                grid.maxPerLine = i == requirements.Count - 1 ? 1 : 2;
            }

            GameObject entry = NGUITools.AddChild(innerGrid, requirementPrefab);
            entry.GetComponent<UpgradeRequirementEntry>().Init(requirements[i]);
        }
        requirementGrid.Reposition();
    }

    /// <summary>
    /// The context bar returns to its default, and TransitionComplete waits until the fade-out
    /// finishes.
    /// </summary>
    public override void Pop() {
        base.Pop();
        UIManager.Instance.hud.contextbar_.ShowDefault();
        EventDelegate.Add(alphaTween.onFinished, TransitionComplete);
        alphaTween.PlayReverse();
        scaleTween.PlayReverse();
    }

    /// <summary>
    /// A null argument means the stored upgrade command. The confirmation path passes
    /// buyMissingCommand to reuse this flow. Nothing runs unless upgradeCommand is set.
    /// </summary>
    public void UpgradeStructure(ServerCommand command = null) {
        if(command == null) {
            command = upgradeCommand;
        }

        if(upgradeCommand != null) {
            Game.Shared.Command.ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);
            if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.VALID) {
                // Cost and rewards are gathered before commandExecute, and the rewards are copied
                // into a new list, so the HUD gets the command's figures from before it ran. A
                // buy-missing command reports its combined cost.
                List<InventoryEntity> cost = new List<InventoryEntity>();

                if (command is GameDiamondsBuyMissing)
                {
                    cost.AddRange(GameServerState.Instance.commandCombindCost(command as GameDiamondsBuyMissing));
                }
                else
                {
                    cost.AddRange(GameServerState.Instance.commandCost(command));
                }

                IList<InventoryEntity> reward = new List<InventoryEntity>(GameServerState.Instance.commandReward(command));
                GameServerState.Instance.commandExecute(command);

                if(cost != null) {
                    UIManager.Instance.hud.ItemRemoved(cost);
                }

                // OnUpgrade runs only for an order-complete command, direct or wrapped in a
                // buy-missing command, and only when the target is a UIStructure.
                if (command is GameOrderComplete || (command is GameDiamondsBuyMissing && (command as GameDiamondsBuyMissing).ChildCommand is GameOrderComplete)) {
                    if(target is UIStructure) {
                        (target as UIStructure).OnUpgrade();
                    }
                }
                UIManager.Instance.hud.ItemGained(target.gameObject, reward, false);
                target.Tick();
                target.Grid.DeselectEntity();
                craftQueueAddOffer = null;
            } else if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET) {
                buyMissingCommand = GameServerState.Instance.diamondBuyMissing(command);
                Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(buyMissingCommand);
                GameServerState.Instance.applyOffer(buyMissingCommand, offer);

                List<InventoryEntity> cost = GameServerState.Instance.commandCost(command);
                // The buy-currency screen is chosen when every cost item is coins or diamonds. Any
                // other material leads to the buy-materials prompt, priced by the wrapped child
                // command's diamond cost. An empty cost counts as cash only.
                bool onlyCash = true;
                foreach (InventoryEntity item in cost)
                {
                    if (item.getDatabaseID() != GameServerStateBase.CoinsID() &&
                        item.getDatabaseID() != GameServerStateBase.DiamondsID())
                    {
                        onlyCash = false;
                        break;
                    }
                }

                if (onlyCash)
                {
                    UIManager.Instance.DisplayBuyCurrency("ERROR_INSUFFICIENT_CURRENCY", command);
                }
                else
                {
                    string confirmationString = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_BUY_MISSING_MATERIALS");
                    AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
                    Regex Regex = new Regex("{DIAMOND_QUANTITY}");
                    confirmationString = Regex.Replace(confirmationString, GameServerState.Instance.commandDiamondCost(buyMissingCommand.ChildCommand).ToString());
                    GameObject confirmation = UIManager.Instance.DisplayBuyMaterials(confirmationString, command);
                    confirmation.GetComponent<BuyMaterialsConfirmationScript>().ConfirmationSubmitted += UpgradeConfirmationSubmitted;

                    GameServerState.SendMetricEvent("buy_missing", new string[] { "reason", "upgrade", "database_id", target.EntityId.ToString() });
                }
            } else {
                // Other codes show a notification keyed "ERROR_" plus the code name and clear the
                // stored offer.
                UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
                AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
                craftQueueAddOffer = null;
            }
        }
    }

    /// <summary>
    /// Declining clears craftQueueAddOffer. Confirming validates buyMissingCommand again, runs it
    /// through UpgradeStructure on VALID and refreshes the diamond count. Otherwise it shows the
    /// buy-currency screen for INSUFFICIENT_CURRENCY, or a notification for other codes.
    /// </summary>
    void UpgradeConfirmationSubmitted(object sender, ConfirmationScript.ConfirmationEventArgs args) {
        if(args.confirmed && upgradeCommand != null) {
            Game.Shared.Command.ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(buyMissingCommand);
            if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.VALID) {
                UpgradeStructure(buyMissingCommand);
                UIManager.Instance.hud.gameObject.GetComponent<HUDScript>().SetDiamonds(GameServerState.Instance.getPlayerInventory().count((long)Game.Shared.GameServerStateBase.DiamondsID()));
            } else {
                if(validationCode == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
                    UIManager.Instance.DisplayBuyCurrency("ERROR_" + validationCode.ToString(), buyMissingCommand);
                } else {
                    UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
                }
                AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
            }
        } else {
            craftQueueAddOffer = null;
        }
    }

    public override void AndroidBackPressed() {
        // The target is captured before the base handler runs and is then reselected on its grid.
        UIGameEntity selectedEntity = target;
        base.AndroidBackPressed();
        selectedEntity.Grid.AttemptSelectEntity(selectedEntity);
    }
}
