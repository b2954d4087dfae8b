/*
 * Shows a "sending items" popup naming the friend and the first cost's icon and count. It closes
 * itself on the next market update and unsubscribes first, so it reacts only once.
 */
using System;
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class SkyboatHelpFriendPopup : MenuScript
{
    public UILabel description;
    public UILabel itemCount;
    public UI2DSprite itemSprite;

    public void Init(string playerName, InventoryEntity inventoryEntity)
    {
        description.text = string.Format("Sending items to {0}...", playerName);
        itemSprite.load(inventoryEntity.getStaticData().IconRef);
        // For example, a count of 5 is shown as "x 5".
        itemCount.text = string.Format("x {0}", inventoryEntity.getCount().ToString());

        GameServerState.Instance.marketupdated += OnDismiss;
    }

    void OnDismiss(object sender, EventArgs args)
    {
        GameServerState.Instance.marketupdated -= OnDismiss;

        UIManager.Instance.PopSpecificMenu(this.gameObject);
    }

    public override void Pop()
    {
        this.TransitionComplete();
    }
}
