/*
 * Second sell step, where the player picks how many items to sell and the total coin price. The
 * item selector is limited to the owned count. After each item count change, the price selector is
 * narrowed to the market's minimum and maximum for that count. Both choices are mirrored on the
 * manager's listing preview.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared.Command;
using UnityEngine;

public class ItemAmountStep : SellItemStep
{
	private const int MAX_ITEM_COUNT = 99;
	
	public ItemQuantitySelector entityQuantitySelector;
	public ItemQuantitySelector costQuantitySelector;
	
	private SellItemProcessManager manager;
	
	/// <summary>
	/// Keys read back by the manager: "selling_count", "cost_static_data" and "cost_count".
	/// </summary>
	public override Dictionary<string, object> GatherInfo()
	{
		Dictionary<string, object> info = new Dictionary<string, object>();
		
		info.Add( "selling_count", entityQuantitySelector.Count() );
		info.Add( "cost_static_data", costQuantitySelector.Entity() );
		info.Add( "cost_count", costQuantitySelector.Count() );
		
		return info;
	}
	
	public override void Init (SellItemProcessManager manager)
	{
		this.manager = manager;
		
		entityQuantitySelector.Init( manager.SellingData.sellingEntity );
		costQuantitySelector.Init( GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins() );
		
		entityQuantitySelector.QuantityChanged += ItemQuantityChanged;
		// The item range is 1 up to the number of this item in the player's inventory.
		entityQuantitySelector.SetRange( 1, (int)GameServerState.Instance.getPlayerInventory().count( manager.SellingData.sellingEntity.getDatabaseID() ) );
		
		costQuantitySelector.QuantityChanged += CurrencyQuantityChanged;
		// Wide starting range; AdjustCurrencyRange below narrows it to market limits.
		costQuantitySelector.SetRange( 1, 999999 );
		
		// After trouble with javascript and NGUI config I decided to set this from C# directly
		EntityStatic coins = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins();
		
		manager.sellingEntryScript.currencySprite.sprite2D = coins.Icon; 
		manager.sellingEntryScript.itemCost.gameObject.SetActive( true );
		manager.sellingEntryScript.itemCost.text = "1";
		FontProperties.ApplyProperties( coins.fontProperties, manager.sellingEntryScript.itemCost );
		
		AdjustCurrencyRange();
		UpdatedContinueStatus(true);
	}
	
	/// <summary>
	/// Shows the count as, for example, "x3", then recomputes the allowed price range for it.
	/// </summary>
	private void ItemQuantityChanged( ItemQuantitySelector.QuantityChangedArgs args )
	{
		if( manager != null )
		{
			manager.sellingEntryScript.itemQuantity.text = "x" + args.quantity.ToString();
			AdjustCurrencyRange();
		}
	}
	
	private void CurrencyQuantityChanged( ItemQuantitySelector.QuantityChangedArgs args )
	{
		if( manager != null )
		{
			manager.sellingEntryScript.itemCost.text = args.quantity.ToString();
		}
	}
	
	/// <summary>
	/// Reads the count from the selector's label text; if that text is not a whole number, the
	/// price range stays as it was.
	/// </summary>
	private void AdjustCurrencyRange()
	{
		int quantity;
		if( Int32.TryParse( entityQuantitySelector.quantityLabel.text, out quantity ) )
		{
			int maxPrice = GameMarketSell.maxPrice( manager.SellingData.sellingEntity.getDatabaseID(), quantity );
			int minPrice = GameMarketSell.minPrice( manager.SellingData.sellingEntity.getDatabaseID(), quantity );
			costQuantitySelector.SetRange( minPrice, maxPrice );
		}
	}
}
