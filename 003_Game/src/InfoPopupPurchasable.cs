/*
 * Info popup for store items that adds a price line. It shows the first cost entry's icon and
 * amount for the current island, and hides the price for generic or store-hidden entities.
 */
using UnityEngine;
using Game;
using Game.Shared;
using System.Collections.Generic;


public class InfoPopupPurchasable : InfoPopup {

    public UI2DSprite currencySprite;
    public UILabel currencyAmount;

    public override void DisplayEntity(EntityStatic entityStatic)
    {
        base.DisplayEntity(entityStatic);

        List<InventoryEntity> cost = entityStatic.getCost(GameStateManager.Instance.GetCurrentIslandId());

        // Only the first cost entry is shown, using its currency's icon and font properties.
        if (cost.Count > 0 && entityStatic.getStoreVisible() )
        {
            InventoryEntity costEntity = cost[0];
            currencySprite.load(costEntity.getStaticData().IconRef);
            currencyAmount.text = costEntity.getCount().ToString("N0");
            FontProperties.ApplyProperties(costEntity.getStaticData().fontProperties, currencyAmount);
        }

        // The price widgets are shown only for entities that are store-visible and not of GENERIC
        // type.
        bool costVisible = (entityStatic.getType() != EntityType.GENERIC && entityStatic.getStoreVisible());
        currencySprite.gameObject.SetActive(costVisible);
        currencyAmount.gameObject.SetActive(costVisible);
    }

}
