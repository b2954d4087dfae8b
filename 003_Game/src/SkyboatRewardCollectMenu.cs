/*
 * Reward screen for a finished skyboat order. Init stores the order and disables the HUD context
 * bar. OpenChest, hooked to the chest opening, builds the order-complete command for the target,
 * and on a valid command disables the chest collider so it can't be tapped again.
 * ExecuteCollectCommand then runs the command, forces queued commands through, refreshes the
 * airship's active order, shows the gained items and closes the menu. Pop re-enables the context
 * bar and deselects the target if it is selected.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Singleton;
using UnityEngine;

public class SkyboatRewardCollectMenu : MenuScript
{
    public delegate void SkyboatFullOrderCompleteDelegate(SkyboatRewardCollectMenu sender);
    public event SkyboatFullOrderCompleteDelegate SkyboatFullOrderComplete;

    public GameObject chest;
    public Animator chestAnimator;

    private Quest order;
    private GameOrderComplete orderCompleteCommand;

    public void Init(Quest order)
    {
        base.Init();

        this.order = order;

        UIManager.Instance.hud.contextbar_.Disable();
    }

    /// <summary>
    /// Event hook called when the chest is opened
    /// </summary>
    public void OpenChest()
    {
        if (order == null)
        {
            // Without an order there is nothing to collect, so no command is built.
            return;
        }
        orderCompleteCommand = GameServerState.Instance.orderComplete(target.InstanceItem);
        GameServerState.Instance.applyOffer(orderCompleteCommand, GameServerState.Instance.findBestOffer(orderCompleteCommand, false));
        if (GameServerState.Instance.isValidCommand(orderCompleteCommand, true))
        {
            chest.GetComponent<BoxCollider>().enabled = false;
            
            ExecuteCollectCommand();
        }
    }

    public override void Pop()
    {
        base.Pop();
        UIManager.Instance.hud.contextbar_.Enable();

        if (target.IsSelected)
        {
            target.Grid.DeselectEntity();
        }
    }

    public void ExecuteCollectCommand()
    {
        // Runs only for a validated command that hasn't executed yet, so repeated calls collect
        // once.
        if (orderCompleteCommand == null || orderCompleteCommand.validated == false || orderCompleteCommand.executed == true)
        {
            return;
        }
        // The reward is read before execution; after the HUD shows it, the list is handed back and
        // not used again.
        IList<InventoryEntity> reward = GameServerState.Instance.commandReward(orderCompleteCommand);
        GameServerState.Instance.commandExecute(orderCompleteCommand);

        // Queued commands are forced through before the airship refreshes its active order.
        GameServerState.Instance.internalForceCommandsNow();
        // The target is expected to be a UIAirship here.
        UIAirship skyboat = (target as UIAirship);
        skyboat.UpdateActiveOrder();

        UIManager.Instance.hud.ItemGained(chest, reward);
        GameServerState.ReturnInventoryEntityList(reward, true);
        
        AllEntitiesCollected();
    }

    public void AllEntitiesCollected()
    {
        UIManager.Instance.PopSpecificMenu(this.gameObject);
    }
}
