/*
 * Store row that offers free currency through an ad placement rather than a purchase. Init stores
 * the placement name and sets the localized labels, currency icons and pack thumbnail for the
 * diamonds or coins placement. A click then opens that placement through UnityAdManager.
 */
using Game;
using System;
using UnityEngine;
using Game.Shared;
using ads;

public class IAPOfferWallEntry : IAPEntry
{
    /// <summary>
    /// Set by Init and passed to UnityAdManager when clicked, so Init must run first.
    /// </summary>
    string placementName = string.Empty;

    public void Init(string p)
    {
        placementName = p;

        // The referenced localization strings we are going to apply to this prefab
        string offerWallItemName = string.Empty;
        string offerWallCost = string.Empty;
        string currencyTitle = string.Empty;
        string thumbImage = string.Empty;

        offerWallItemName = "IAP_OFFER_TITLE";
        offerWallCost = "IAP_FREE_COST";

        // Only these two placement names set a currency title, thumbnail and icon; any other name
        // leaves them unset.
        if (p.Equals("offerwall_diamonds"))
        {
            currencyTitle = "IAP_FREE_DIAMONDS_TITLE";
            thumbImage = "cur_dmnd_0";
            currencySprite.load(GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds().IconRef);
            if (currencySpriteOriginal != null)
            {
                currencySpriteOriginal.load(GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds().IconRef);
            }
        }
        else if (p.Equals("offerwall_coins"))
        {
            currencyTitle = "IAP_FREE_COINS_TITLE";
            thumbImage = "cur_gld_0";
            currencySprite.load(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins().IconRef);
            if (currencySpriteOriginal != null)
            {
                currencySpriteOriginal.load(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins().IconRef);
            }
        }

        itemName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(offerWallItemName);
        costLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(offerWallCost);
        currencyAmount.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(currencyTitle);
        // Offer-wall rows never show sale text, sale time or the sale widget.
        saleText.enabled = false;
        saleTime.enabled = false;
        saleWidget.gameObject.SetActive(false);

        // get our pack image
        Texture2D packImage = getIAPImage(thumbImage);
        // The pack sprite is replaced only when the thumbnail texture was found.
        if (packImage != null)
        {
            currencyPackSprite.sprite2D = (AlphaSprite)Sprite.Create(packImage, new Rect(0, 0, packImage.width, packImage.height), new Vector2(0, 0));
        }
    }

    public override void clicked()
    {
        UnityAdManager.ShowPlacement(placementName, "nopreload", false, true);
    }
}
