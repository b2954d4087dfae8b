/*
 * A popup for discarding some quantity of one inventory item. A quantity selector, limited to the
 * player's current count, drives a preview of sale rewards. Confirming raises TrashItem with an
 * entity of the chosen quantity and the vault entry id, then closes the popup.
 */
using UnityEngine;
using System.Collections;

using Game;
using Game.Shared;
using Game.Shared.Command;

public class TrashItemPopup : MenuScript {

    public ItemQuantitySelector quantitySelector;
    
    public UITable rewardsTable;
    public UILabel rewardQuantity;
    public UILabel rewardsLabel;
    public UI2DSprite rewardSprite;

    EntityStatic entityStatic;
    int vaultEntryId;

    float FAKE_ANIM_TIME = 0.3f;

    public delegate void TrashItemDelegate(InventoryEntity inventoryEntity, int vaultEntryId);
    public event TrashItemDelegate TrashItem;

    /// <summary>
    /// The selector's range runs from 0 to the count the player holds. The change handler is
    /// attached before the selector's own Init.
    /// </summary>
    public void Init(EntityStatic entityStatic, int vaultEntryId) {
        rewardsLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_REWARDS");

        this.entityStatic = entityStatic;
        this.vaultEntryId = vaultEntryId;
        quantitySelector.QuantityChanged += quantitySelector_QuantityChanged;
        quantitySelector.Init(entityStatic);
        quantitySelector.SetRange(0, (int)GameServerState.Instance.getPlayerInventory().count(entityStatic.getDatabaseID()));
    }

    /// <summary>
    /// With no TrashItem listener, nothing happens and the popup stays open.
    /// </summary>
    public void TrashSelectedItem() {
        if(TrashItem != null) {
            InventoryEntity entity = new InventoryEntity(entityStatic.getDatabaseID(), quantitySelector.Count());
            TrashItem(entity, vaultEntryId);
            UIManager.Instance.PopSpecificMenu(gameObject);
        }
    }

    public override void Pop() {
        base.Pop();
        TransitionComplete();
    }

    void OnPress(bool isDown)
    {
        // Releasing a press on this object pops the top menu.
        if (!isDown)
        {
            UIManager.Instance.PopMenu();
        }
    }

    /// <summary>
    /// Rewards are previewed by building a sell command for the chosen quantity and reading its
    /// rewards without executing it. The table shows only when the command validates. Its icon and
    /// count are filled only for exactly one reward, with grouped thousands, so 12345 shows as
    /// "12,345".
    /// </summary>
    void quantitySelector_QuantityChanged(ItemQuantitySelector.QuantityChangedArgs args) {
        GameInventorySell command = GameServerState.Instance.sellItem(new InventoryEntity(entityStatic.getDatabaseID(), args.quantity), 0);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command));
        ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);
        if (validationCode == ServerCommand.ValidationCode.VALID) {
            rewardsTable.gameObject.SetActive(true);

            System.Collections.Generic.IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(command);
            if (rewards.Count == 1) {
                rewardSprite.load(rewards[0].getStaticData().IconRef);
                rewardQuantity.text = string.Format("{0:#,###0}", rewards[0].getCount());

                FontProperties.ApplyProperties(rewards[0].getStaticData().fontProperties, rewardQuantity);
            }

            rewardsTable.Reposition();
        } else {
            rewardsTable.gameObject.SetActive(false);
        }
    }

    protected override void cameraScroller_TouchPassed() {
        UIManager.Instance.PopSpecificMenu(gameObject);
    }

    void OnDestroy() {
        quantitySelector.QuantityChanged -= quantitySelector_QuantityChanged;
    }
}
