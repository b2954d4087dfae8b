/*
 * Store row for a real-money currency pack. Init takes the purchasable item and purchase command,
 * then Refresh builds a fresh purchase command. Refresh applies the strongest current offer to it
 * and reads the resulting reward to show the amount, a bonus percent and the price. Update calls
 * Refresh again when the offer has just expired, and otherwise keeps a countdown label running. A
 * click raises IAPPurchaseAttempt only when the command passes server-side validation.
 */
using Game;
using Game.Shared;
using Game.Shared.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class IAPPurchaseEntry : IAPEntry
{
    UnityIAP.PurchasableItem itemData;
    Offer currentOffer;
    GameMakePurchase purchaseCommand;
    /// <summary>
    /// Time of the previous Update, used to detect the frame when the offer stops being active.
    /// </summary>
    ServerTime lastUpdate;
    TokenStatic tokenStatic;

    public GameMakePurchase PurchaseCommand
    {
        get { return purchaseCommand; }
    }

    public UnityIAP.PurchasableItem ItemData
    {
        get { return itemData; }
    }

    public void Init(UnityIAP.PurchasableItem item, GameMakePurchase purchaseCommand)
    {
        this.purchaseCommand = purchaseCommand;
        this.currentOffer = purchaseCommand.offer;
        tokenStatic = currentOffer.getRepresentativeEntity() as TokenStatic;
        itemData = item;
        Refresh();
    }

    /// <summary>
    /// Nothing happens unless item data is set, a listener is attached, and the command validates
    /// as CHECK_SUCCESS.
    /// </summary>
    public override void clicked()
    {
        if (itemData != null && IAPPurchaseAttempt != null)
        {
            ServerCommand.ValidationCode valid = GameServerState.Instance.commandValidate(PurchaseCommand);
            if (valid == ServerCommand.ValidationCode.CHECK_SUCCESS)
            {
                IAPPurchaseAttempt(this);
            }
        }
    }

    public delegate void IAPPurchaseAttemptDelegate(IAPPurchaseEntry entry);
    public event IAPPurchaseAttemptDelegate IAPPurchaseAttempt;

    public void Refresh()
    {
        //We are only using a single currency for this package
        if (currencyAmountOriginal != null)
            currencyAmountOriginal.gameObject.SetActive(false);

        // Refresh replaces the command passed to Init with a new one built from the current time,
        // user id and item.
        purchaseCommand = new ClientGameMakePurchase(GameServerState.Instance.getTime(),
            GameServerState.Instance.getActiveUserId(),
            itemData, false);


        itemName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(itemData.name);


        int itemCurrtype = 0;
        string iconKey = string.Empty;

        // The item id decides the icon key and which coupon type is used when searching for an
        // offer.
        if (itemData.Id.Contains("coins"))
        {
            iconKey = "coin";
            itemCurrtype = GameServerStateBase.CoinsID();
        }
        else if (itemData.Id.Contains("diamonds"))
        {
            iconKey = "diamond";
            itemCurrtype = GameServerStateBase.CoinsID();
        }

        int itemAmount = itemData.amount;

        currentOffer =
            GameServerState.Instance.findStrongestOffer(purchaseCommand,
                (itemCurrtype == GameServerStateBase.CoinsID()) ? Offer.CouponType.TYPE_COINS : Offer.CouponType.TYPE_DIAMONDS, false);

        // Applying the offer changes what commandReward reports below, which is how the bonus
        // amount is found.
        GameServerState.Instance.applyOffer(purchaseCommand, currentOffer);
        
        System.Collections.Generic.IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(purchaseCommand);
        // Exactly one reward is expected; otherwise the base item amount is shown.
        if (rewards.Count != 1)
        {
            Debug.LogError("ERROR: GameMakePurchase command did not return just a single reward.");          
        }
        else
        {
            itemAmount = (int)(rewards[0]).getCount();
        }

        if ( itemAmount > itemData.amount )
        {
            saleWidget.gameObject.SetActive(true);



            string saleString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_SALE_PERCENT_MORE");
            Regex regEx = new Regex("{BONUS_PERCENT}");
            // Integer percent, truncated. For example, a base of 100 with a reward of 150 gives
            // 50, and 100 with 133 gives 33.
            int percentDifference = (itemAmount - itemData.amount) * 100 / itemData.amount;
            saleString = regEx.Replace(saleString, percentDifference.ToString());
            saleText.text = saleString;

            if (currencyAmountOriginal != null)
            {
                currencyAmountOriginal.gameObject.SetActive(true);
                currencyAmountOriginal.text = itemData.amount.ToString("N0");
            }
        }
        else
        {
            saleWidget.gameObject.SetActive(false);
        }

        currencyAmount.text = itemAmount.ToString("N0");

        costLabel.text = itemData.localizedPriceString;

        if ((tokenStatic != null) && (tokenStatic.getDescription() != string.Empty) ) 
        {
            saleTime.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(tokenStatic.getDescription());
        }

        Texture2D iconTexture = getIAPImage(iconKey);
        if (iconTexture != null)
        {
            currencySprite.sprite2D = (AlphaSprite)Sprite.Create(iconTexture, new Rect(0, 0, iconTexture.width, iconTexture.height), new Vector2(0, 0));
            if (currencySpriteOriginal != null)
                currencySpriteOriginal.sprite2D = (AlphaSprite)Sprite.Create(iconTexture, new Rect(0, 0, iconTexture.width, iconTexture.height), new Vector2(0, 0));
        }

        Texture2D packTexture = itemData.display;
        if (packTexture != null)
        {
            currencyPackSprite.sprite2D = (AlphaSprite)Sprite.Create(packTexture, new Rect(0, 0, packTexture.width, packTexture.height), new Vector2(0, 0));
        }

        // The reward list goes back to GameServerState once its count has been read.
        GameServerState.ReturnInventoryEntityList(rewards, true);

    }

    /// <summary>
    /// Calls Refresh when there is no offer, or on the first frame after an offer that was active
    /// at the last update stops being active. While a non-default offer is active and there is no
    /// token description, it rebuilds the time-left label.
    /// </summary>
    void Update()
    {
        ServerTime now = GameServerState.Instance.getTime();
        if ((currentOffer == null) ||
            (currentOffer.PersonalValidTime.isActiveAt(lastUpdate) && !currentOffer.PersonalValidTime.isActiveAt(now)))
        {
            Refresh();
        }

        else if (currentOffer.PersonalValidTime.isActiveAt(now) && !currentOffer.isDefaultOffer())
        {
            if ((tokenStatic == null) || (tokenStatic.getDescription() == string.Empty))
            {
                // Seconds from now until the offer's end.
                long secondsRemaining = now.elapsedSeconds(currentOffer.PersonalValidTime.endTime());

                TimeSpan ts =  TimeSpan.FromSeconds(secondsRemaining);
                string saleString = string.Empty;

                // The days template takes {DAYS}, and the hours template takes {SECONDS}; both
                // then get {HOURS} and {MINUTES}. For example, 90061 seconds gives 1 day, 1 hour
                // and 1 minute.
                if(ts.Days > 0)
                {
                    saleString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_SALE_TIME_REMAINING_DAYS");
                    Regex regEx = new Regex("{DAYS}");
                    saleString = regEx.Replace(saleString, ts.Days.ToString());
                }
                else
                {
                    saleString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_SALE_TIME_REMAINING_HOURS");
                    Regex regEx = new Regex("{SECONDS}");
                    saleString = regEx.Replace(saleString, ts.Seconds.ToString());
                }

                Regex regExHours = new Regex("{HOURS}");
                Regex regExMinutes = new Regex("{MINUTES}");
                saleString = regExHours.Replace(saleString, ts.Hours.ToString());
                saleString = regExMinutes.Replace(saleString, ts.Minutes.ToString());

                saleTime.text = saleString;
            }
        }

        // Saved so the next frame can tell whether the offer was active before.
        lastUpdate = now;
    }
}
