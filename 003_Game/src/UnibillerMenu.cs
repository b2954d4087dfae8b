/*
 * Menu base with empty virtual handlers for Unibill billing events and a blocker toggle, so
 * subclasses override only the ones they need.
 */
using Game;
using System;
using Unibill;

public class UnibillerMenu : MenuScript 
{
	public virtual void onBillerReady( UnibillState state ){}
	public virtual void onTransactionsRestored( bool success ){}
	public virtual void onPurchased( PurchasableItem item ){ }
	public virtual void onPurchaseVerified ( string item_id ){}
	public virtual void onFailed( PurchasableItem item ){}
	public virtual void onPurchaseRefunded( PurchasableItem obj ){}
	public virtual void onPurchaseDeferred( PurchasableItem item ){ }
	public virtual void setBlockerEnabled( bool e, String text ){}
}
