/*
 * Ingredient info popup that adds the entity's localized description to the base icon and name.
 */
using Game;
using System.Collections.Generic;
using UnityEngine;

public class InfoPopupIngredient : InfoPopup
{
    public UILabel currencyAmount;

    public override void DisplayEntity(EntityStatic entityStatic)
    {
        base.DisplayEntity(entityStatic);

        List<InventoryEntity> cost = entityStatic.getCost( GameStateManager.Instance.GetCurrentIslandId() );
        // The label named for the currency amount shows the localized description here.
        currencyAmount.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entityStatic.getDescription());
    }
}
