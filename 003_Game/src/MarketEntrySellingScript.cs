/*
 * Shows one market slot's sale. Init fills the icon, localized name, count and coin price from a
 * listing. The Set*Entity and Set*Amount methods fill or change the same labels from inventory
 * entities instead. The amount setters only act after the matching entity setter has stored an
 * entity, and each replaces that entity with a new one holding the same database ID and the new
 * count. Show, Hide and SetTweenDelay drive the scale and alpha tweens fetched in Awake, so Awake
 * must run before them.
 */
using UnityEngine;
using Game;
using Game.Shared;

public class MarketEntrySellingScript : MonoBehaviour
{
    public UI2DSprite itemSprite;
    public UI2DSprite currencySprite;
    public UILabel itemCountLabel;
    public UILabel itemNameLabel;
    public UILabel costLabel;

    /// <summary>
    /// Kept so the amount setters can rebuild them with a new count; null until SetSellingEntity or
    /// SetCostEntity runs.
    /// </summary>
    InventoryEntity sellingEntity;
    InventoryEntity costEntity;

    private int slotIndex;
    private TweenAlpha alphaTween;
    private TweenScale scaleTween;

    /// <summary>
    /// Both tweens are looked up on this same GameObject, and Show, Hide and SetTweenDelay rely on
    /// both being present.
    /// </summary>
    void Awake()
    {
        alphaTween = this.GetComponent<TweenAlpha>();
        scaleTween = this.GetComponent<TweenScale>();
    }

    public void Init(Market.MarketListing listing, int slotIndex)
    {
        this.slotIndex = slotIndex;

        EntityStatic item = GameServerState.Instance.getStaticData().getItemByID(listing.itemId);

        itemSprite.load(item.IconRef);
        itemNameLabel.text = SOLVEDEXLocalization.Instance.getString(item.getName());

        // The count label is blank for a single item and "x" plus the count otherwise, e.g. count
        // 3 gives "x3".
        string count = listing.count > 1 ? "x" + listing.count.ToString() : string.Empty;
        itemCountLabel.text = count;

        // The price is always shown with the coins icon and coin font style, whatever item the
        // listing holds.
        EntityStatic currency = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins();

        currencySprite.load(currency.IconRef);

        costLabel.text = listing.price.ToString();
        FontProperties.ApplyProperties(currency.fontProperties, this.costLabel);
    }

    public void SetSellingEntity(InventoryEntity entity)
    {
        sellingEntity = entity;

        itemSprite.load(entity.getStaticData().IconRef);
        itemNameLabel.text = entity.getStaticData().getName();
    }

    public void SetCostEntity(InventoryEntity entity)
    {
        costEntity = entity;
        currencySprite.load(entity.getStaticData().IconRef);
        FontProperties.ApplyProperties(entity.getStaticData().fontProperties, this.costLabel);
    }

    public void SetSellingAmount(int amount)
    {
        // Ignored when no selling entity has been set yet; amount 1 clears the count label, as in
        // Init.
        if (sellingEntity != null)
        {
            sellingEntity = new InventoryEntity(sellingEntity.getDatabaseID(), amount);

            itemCountLabel.text = amount > 1 ? "x" + amount.ToString() : string.Empty;
        }
    }

    public void SetCostAmount(int amount)
    {
        // Does nothing until SetCostEntity has stored a currency; the label shows the plain number
        // with no separators.
        if (costEntity != null)
        {
            costEntity = new InventoryEntity(costEntity.getDatabaseID(), amount);
            costLabel.text = amount.ToString();
        }        
    }

    public void Show()
    {
        // Resetting first makes each Show replay from the start, even if an earlier Show or Hide
        // left the tweens midway.
        scaleTween.ResetToBeginning();
        alphaTween.ResetToBeginning();

        scaleTween.PlayForward();
        alphaTween.PlayForward();
    }

    public void Hide()
    {
        // Plays the same tweens backward from wherever they are, without resetting them.
        scaleTween.PlayReverse();
        alphaTween.PlayReverse();
    }

    public void SetTweenDelay(float delay)
    {
        // The same delay goes on both tweens so the scale and the fade stay in step.
        scaleTween.delay = delay;
        alphaTween.delay = delay;
    }
}
