/*
 * Shows the item being sold in a market slot with its name, icon, quantity badge and price, and
 * keeps matching SellingItem and CostItem entities for callers to read. SetEntityStatic must run
 * before SetQuantity, because it creates the SellingItem that SetQuantity updates. SetCost
 * replaces CostItem with a new entity each time. A star burst highlights the drop zone: it grows
 * in with a scale tween and, when hidden, deactivates itself once the reverse tween finishes.
 */
using UnityEngine;
using Game;
using Game.Shared;

public class SellItemMarketItem : MonoBehaviour
{
    public delegate void ItemDroppedDelegate(VaultEntryScript vaultEntry);
    public event ItemDroppedDelegate ItemDropped;

    public UIWidget itemDropWidget;
    public UI2DSprite itemSprite;
    public UILabel itemName;
    public UIWidget itemQuantityWidget;
    public UILabel itemQuantityLabel;
    public UI2DSprite costSprite;
    public UILabel costAmount;
    public UIWidget starBurst;

    public InventoryEntity SellingItem { get; private set; }
    public InventoryEntity CostItem { get; private set; }

    public EntityStatic EntityStatic
    {
        get { return selectedEntityStatic; }
    }

    private TweenScale quantityWidgetScaleTween;
    /// <summary>
    /// Starts at 1 to match the hidden badge; SetQuantity plays the badge tween only when crossing
    /// between 1 and more than 1.
    /// </summary>
    private int itemQuantity = 1;
    private EntityStatic selectedEntityStatic;
    /// <summary>
    /// Created once in Awake, so the same instance can be added to and later removed from the
    /// tween's finish list.
    /// </summary>
    private EventDelegate onStarburstTransitionOut;

    private void Awake()
    {
        quantityWidgetScaleTween = itemQuantityWidget.GetComponent<TweenScale>();
        itemDropWidget.GetComponent<UIDropZone>().Init(itemDropWidget.gameObject, true);

        onStarburstTransitionOut = new EventDelegate(new EventDelegate.Callback(StarburstTransitionOutComplete));

        // The cost always starts as 1 coin; SetCost replaces it with the given currency and count.
        CostItem = new InventoryEntity(GameServerStateBase.CoinsID(), 1);
    }

    void StarburstTransitionOutComplete()
    {
        // Removing the callback keeps it from firing at the end of a later forward play.
        starBurst.GetComponent<TweenScale>().RemoveOnFinished(onStarburstTransitionOut);
        starBurst.gameObject.SetActive(false);
    }

    public void SetCost(InventoryEntity ie)
    {
        costSprite.load(ie.getStaticData().IconRef);
        costAmount.text = ie.getCount().ToString();
        FontProperties.ApplyProperties(ie.getStaticData().fontProperties, this.costAmount);
        // Both the currency and the count are copied, so CostItem matches the shown icon.
        CostItem = new InventoryEntity(ie.getStaticData().getDatabaseID(), ie.getCount());
    }

    public void SetQuantity(int quantity)
    {
        // E.g. going from 1 to 4 plays the badge in and shows x4, and going back to 1 plays it out
        // and leaves the label text unchanged.
        if (itemQuantity == 1 && quantity > 1)
        {
            quantityWidgetScaleTween.PlayForward();
        }
        else if (itemQuantity > 1 && quantity == 1)
        {
            quantityWidgetScaleTween.PlayReverse();
        }

        if (quantity != 1)
        {
            itemQuantityLabel.text = "x" + quantity.ToString();
        }

        itemQuantity = quantity;
        SellingItem.internalSetCount(quantity);
    }

    public void SetEntityStatic(EntityStatic entityStatic)
    {
        selectedEntityStatic = entityStatic;
        itemName.text = SOLVEDEXLocalization.Instance.getString(entityStatic.getName());
        // Each call starts a new SellingItem with count 1, so SetQuantity has to be called again
        // afterwards.
        SellingItem = new InventoryEntity(entityStatic.getDatabaseID(), 1);

        //It can be false when we receive a modify market message when waiting for our update.
        if (itemSprite != null && itemSprite.gameObject.activeSelf)
        {
            //Forcing a full reload since the cooldown icon of the monsters is dynamically changing
            itemSprite.load(selectedEntityStatic.IconRef);
        }
    }

    public void SetItemSpriteVisible(bool visible)
    {
        itemSprite.gameObject.SetActive(visible);

        // The icon is reloaded whenever an entity has been chosen, because SetEntityStatic skips
        // loading while the sprite is inactive.
        if (selectedEntityStatic != null)
        {
            itemSprite.load(selectedEntityStatic.IconRef);
        }
    }

    public void EnableDropZoneHighlight(bool enabled)
    {
        if (enabled)
        {
            // Showing is skipped when already active so the grow tween does not replay; hiding
            // leaves deactivation to StarburstTransitionOutComplete.
            if (!starBurst.gameObject.activeSelf)
            {
                starBurst.gameObject.SetActive(true);
                starBurst.GetComponent<TweenScale>().PlayForward();
            }
        }
        else
        {
            if (starBurst.gameObject.activeSelf)
            {
                TweenScale ts = starBurst.GetComponent<TweenScale>();
                ts.AddOnFinished(onStarburstTransitionOut);
                ts.PlayReverse();
            }
        }
    }

    public void Reset()
    {

    }
}
