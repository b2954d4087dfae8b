/*
 * Drives one slot of a queue owned by a ConstructorQueueScript. It shows the queued item's icon
 * and quantity, a progress fill with remaining time, a lock state and a cancel button. Init stores
 * the parent and index and may lock the slot, while SetItem and SetEmpty change the contents.
 * UpdateProgress, called with elapsed and required time, switches the slot between its idle and
 * active looks. Requests go outward: CancelCrafting raises OnCancelCraftingRequested, and
 * UnlockQueueSlot calls the parent.
 */
using Game;
using Game.Shared;
using Game.Shared.Command;
using System.Collections.Generic;

public class QueueSlotScript : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Scale of animationRoot for an idle slot and for the slot in progress.
    /// </summary>
    private const float INACTIVE_SLOT_SCALE = 1.0f;
    private const float ACTIVE_SLOT_SCALE = 1.15f;

    public enum SlotState
    {
        Active,
        Inactive,
        Complete,
        Locked
    }

    public delegate void OnCancelCraftingRequestedDelegate(QueueSlotScript queueSlot);
    public event OnCancelCraftingRequestedDelegate OnCancelCraftingRequested;

    public AlphaSprite idleFrame;
    public AlphaSprite activeFrame;

    public ServerTime StartTime
    {
        get
        {
            return startTime;
        }
    }

    public UI2DSprite itemSprite;
    public UI2DSprite frame;
    public UI2DSprite backing;
    public UI2DSprite fill;
    public QueueSlotLockButton lockedButton;
    public UIWidget speedUpButton;
    public UIWidget animationRoot;
    public UILabel timerLabel;
    public UnityEngine.Animator animator;
    public QuantityWidget quantityWidget;
    public UIButton cancelButton;

    private ConstructorQueueScript parent;
    private SlotState state;
    private ServerTime startTime = ServerTime.InvalidTime();
    private int requiredTime;
    private bool active;
    private bool locked;
    private bool highlighted;

    public int SlotIndex { get; private set; }

    public EntityStatic EntityStatic { get { return entityStatic; } }
    public float Completion { get { return fill.fillAmount; } }
    public bool Locked { get { return locked; } }
    public bool Highlighted { get { return highlighted; } }

    private Game.EntityStatic entityStatic;

    public void Init(ConstructorQueueScript parent, bool locked, int slotIndex)
    {
        this.parent = parent;
        SlotIndex = slotIndex;

        if (locked)
        {
            Lock();
        }

        // Starts with the cancel button hidden at once, without playing its tweens.
        SetCancelButtonVisible(false, true);
    }

    public void SetItem(int staticId, int quantity)
    {
        Game.EntityStatic entityStatic = GameServerState.Instance.getStaticData().getItemByID(staticId);
        // Setting the same item again returns early, so a changed quantity for that item is not
        // shown.
        if (this.entityStatic == entityStatic)
        {
            return;
        }

        // The cancel button appears only when an empty slot receives an item with a positive
        // quantity, and never in slot 0.
        if (this.entityStatic == null && entityStatic != null && quantity > 0 && SlotIndex != 0)
        {
            SetCancelButtonVisible(true, false);
        }

        this.entityStatic = entityStatic;

        itemSprite.load(entityStatic.IconRef);
        quantityWidget.SetQuantity(quantity);

        SetHighlight(false);
    }

    public void SetEmpty()
    {
        this.entityStatic = null;
        itemSprite.sprite2D = null;
        // A quantity of 1 hides the quantity widget.
        quantityWidget.SetQuantity(1);
        SetCancelButtonVisible(false, false);
    }

    public void UpdateProgress(long elapsed, long required)
    {
        // Division is done in float, so 30 of 120 gives 0.25, and a required of 0 gives infinity
        // or NaN instead of throwing.
        float serverPercent = (float)elapsed / (float)required;
        // The first positive progress switches the slot to its active look. A slot with no
        // progress yet keeps its cancel button shown, and an active slot hides it.
        if (!active && serverPercent > 0.0f)
        {
            SetActive(true);
            SetCancelButtonVisible(false, false);
        }
        else if (active)
        {
            SetCancelButtonVisible(false, false);
        }
        else
        {
            SetCancelButtonVisible(true, false);
        }

        fill.fillAmount = serverPercent;

        // Displays the remaining time, required minus elapsed.
        timerLabel.text = UnityCommon.Util.Utils.FormatTimeHours(required - elapsed);

        // Reaching or passing completion returns the slot to its idle look, which also hides the
        // timer.
        if (serverPercent >= 1.0f)
        {
            SetActive(false);
            SetCancelButtonVisible(false, false);
        }
    }

    private void SetActive(bool active)
    {
        float scale = active ? ACTIVE_SLOT_SCALE : INACTIVE_SLOT_SCALE;
        // Active slots use the active frame, a 1.15 scale and a visible timer.
        frame.sprite2D = active ? activeFrame : idleFrame;
        animationRoot.transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
        timerLabel.gameObject.SetActive(active);
        this.active = active;
    }

    public void SetHighlight(bool highlighted)
    {
        // The animator is touched only once it is initialised, but the requested state is stored
        // either way for the Highlighted property.
        if (animator != null && animator.isInitialized)
        {
            if (highlighted)
            {
                animator.SetBool("Highlighted", true);
            }
            else
            {
                animator.SetBool("Highlighted", false);
            }
        }
        this.highlighted = highlighted;
    }

    public void Unlock()
    {
        // The unlock button is hidden even for a slot that was not locked.
        lockedButton.gameObject.SetActive(false);
        if (locked)
        {
            // Doubling undoes Lock's halving: a channel of 0.8 becomes 0.4 when locked and 0.8
            // again here.
            UnityEngine.Color tint = new UnityEngine.Color(2, 2, 2, 1);
            Tint(tint);
            locked = false;
        }
    }

    public void Lock()
    {
        // Each call halves the colours again, so only one Lock per Unlock returns them to the
        // original.
        UnityEngine.Color tint = new UnityEngine.Color(0.5f, 0.5f, 0.5f, 1f);
        Tint(tint);
        locked = true;
    }

    public void ShowUnlockButton()
    {
        lockedButton.gameObject.SetActive(true);

        // The cost is that of adding a slot to the parent's target structure. Only the first cost
        // entry is shown, and an empty list leaves the labels unchanged.
        GameStructureAddSlot addSlotCommand = GameServerState.Instance.structureAddSlot(parent.TargetStructure.InstanceItem);
        List<InventoryEntity> cost = GameServerState.Instance.commandCost(addSlotCommand);

        if (cost.Count > 0)
        {
            lockedButton.costLabel.text = cost[0].getCount().ToString();
            lockedButton.costItemSprite.load(cost[0].getStaticData().IconRef);
        }
    }

    public void EnableUnlockButton()
    {
        if (lockedButton.gameObject.GetComponent<UIButton>())
        {
            lockedButton.gameObject.GetComponent<UIButton>().isEnabled = true;
        }
    }

    public void DisableUnlockButton()
    {
        if (lockedButton.gameObject.GetComponent<UIButton>())
        {
            lockedButton.gameObject.GetComponent<UIButton>().isEnabled = false;
        }
    }

    private void SetCancelButtonVisible(bool visible, bool immediate = false)
    {
        // Immediate mode sets alpha to 0 and skips the tweens, so it leaves the button transparent
        // whether clicks are enabled or not.
        if (immediate)
        {
            cancelButton.GetComponent<UIWidget>().alpha = 0.0f;
            cancelButton.enabled = visible;
        }
        else if (visible)
        {
            // Otherwise visibility is animated by the scale and alpha tweens while the UIButton
            // component is switched on or off.
            cancelButton.enabled = true;
            cancelButton.GetComponent<TweenScale>().PlayForward();
            cancelButton.GetComponent<TweenAlpha>().PlayForward();
        }
        else
        {
            cancelButton.enabled = false;
            cancelButton.GetComponent<TweenScale>().PlayReverse();
            cancelButton.GetComponent<TweenAlpha>().PlayReverse();
        }
    }

    public void CancelCrafting()
    {
        if (OnCancelCraftingRequested != null)
        {
            OnCancelCraftingRequested.Invoke(this);
        }
    }

    public void UnlockQueueSlot()
    {
        parent.UnlockQueueSlot();
    }

    public void Tint(UnityEngine.Color colorDiff)
    {
        // Each colour channel is multiplied, alpha included, so tints compound with earlier ones.
        frame.color *= colorDiff;
        backing.color *= colorDiff;
        itemSprite.color *= colorDiff;
        timerLabel.color *= colorDiff;
    }
}
