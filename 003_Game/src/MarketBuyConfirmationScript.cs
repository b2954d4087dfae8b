/*
 * Confirmation dialog for a market buy command. It shows the first reward's icon, localized name
 * and count, and the first cost's currency icon, font styling and amount, then runs the base
 * confirmation Init.
 */
using UnityEngine;
using System.Collections;
using Game;
using Game.Shared.Command;

public class MarketBuyConfirmationScript : ConfirmationScript {
	
	private GameMarketBuy_v2 buyCommand;

	public UI2DSprite itemSprite;
	public UI2DSprite currencySprite;
	public UILabel itemName;
	public UILabel itemQuantity;
	public UILabel currencyQuantity;
	
	public void Init (GameMarketBuy_v2 command)
	{
		buyCommand = command;

        InventoryEntity item = null;
        System.Collections.Generic.IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(buyCommand);
		if (rewards.Count > 0) {
			item = rewards[0];
		}
        // The first reward is read before the list is passed to ReturnInventoryEntityList.
        GameServerState.ReturnInventoryEntityList(rewards, true);


        InventoryEntity currency = null;
        System.Collections.Generic.List<InventoryEntity> costs = GameServerState.Instance.commandCost(buyCommand);
		if (costs.Count > 0) {
			currency = costs[0];
		}
		
		if (currency == null || item == null) {
			Debug.Log("Null reward or cost");
		}

		itemSprite.load(item.getStaticData().IconRef);
		itemName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(item.getStaticData().getName());
		// The quantity is shown with an x prefix, so a count of 3 reads x3.
		itemQuantity.text = "x" + item.getCount();
		
		currencySprite.load(currency.getStaticData().IconRef);
		// The currency's own font properties are applied to the amount label before its text is
		// set.
		FontProperties.ApplyProperties(currency.getStaticData().fontProperties, currencyQuantity);
		currencyQuantity.text = currency.getCount().ToString();
		
		base.Init();
	}
}
