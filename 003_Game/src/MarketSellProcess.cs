/*
 * Menu that hosts the sell-item process for one market slot. When the listing finishes or is
 * cancelled, it closes and opens the user's market view on the same target.
 */
using Game;
using UnityEngine;

public class MarketSellProcess : MenuScript
{
	public override void Init ()
	{	
		ScaleToScreen();
		base.Init();
	}
	
	public override void Pop ()
	{
		base.Pop();
		TransitionComplete();
	}

	public SellItemProcessManager processManager;
	/// <summary>
	/// Init runs before the handlers are hooked.
	/// </summary>
	public void BeginForSlot (int slotIndex)
	{
		processManager.Init( slotIndex );
		
		processManager.ListingComplete += SellItemProcessManager_ListingComplete;
		processManager.CancelItemSell += SellItemProcessManager_CancelItemSell;
	}

	/// <summary>
	/// Pops this menu first, then pushes and fills the market menu, and hands it the same target.
	/// </summary>
	private void SellItemProcessManager_ListingComplete (SellItemProcessManager sender = null)
	{
		UIManager.Instance.PopMenu();
		
		target.ActiveMenu = UIManager.Instance.PushMenu( "menu_market_user", null );
		MarketMenuUser market = target.ActiveMenu.GetComponent<MarketMenuUser>();
		market.Init();
		market.DisplayMarket( GameServerState.Instance.viewMarket(), true );
		market.target = target;
	}
	
	/// <summary>
	/// Cancelling takes the same path as finishing, back to the market view.
	/// </summary>
	private void SellItemProcessManager_CancelItemSell ()
	{
		SellItemProcessManager_ListingComplete();
	}
	
}
