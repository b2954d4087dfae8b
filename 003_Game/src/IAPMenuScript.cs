/*
 * Builds and runs the store list for one currency entity. DisplayIAPFor returns the old grid
 * entries to a hidden pool and sets the title. For the diamonds or coins entity it adds an
 * offerwall entry when the ad manager has that placement. Then, for each store item, it builds a
 * purchase command with the strongest coupon applied and shows the item only if that command's
 * first reward is positive. Pressing an entry validates and runs its command. While the blocker
 * overlay is up, presses are refused. Hiding the overlay rebuilds the list for the same entity
 * when any shown command no longer validates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityIAP;
using ads;
using Game;
using Game.Shared;
using UnityCommon.Singleton;
using Game.Shared.Command;

public class IAPMenuScript : IAPMenu 
{
	public GameObject 	iapPurchaseEntryPrefab;
	public GameObject 	iapOfferwallEntryPrefab;

	public UILabel 		title;
	
	public UILabel 		message;
	public UILabel 		blocker_message;

	public UIGrid 		grid;
	public UIPanel 		blocker;
	public GameObject 	waiting;
	public GameObject 	success;
	public GameObject 	failure;

	public GameObject entityPool;

	EntityStatic currentEntity;

//--------------------------------------------------------
// Method: Init
//--------------------------------------------------------
	public override void Init()
	{
		// Paired with the close metric sent from OnDestroy.
		GameServerState.SendMetricEvent("iap_menu_open");

		ScaleToScreen();
		SingletonBehaviour<IAPHandler>.Instance.LinkMenu(this);
		// The context bar stays disabled while the store is open and is enabled again in Pop.
		UIManager.Instance.hud.contextbar_.Disable();
	}

//--------------------------------------------------------
// Method: OnDestroy
//--------------------------------------------------------
	protected void OnDestroy()
	{
		GameServerState.SendMetricEvent("iap_menu_close");
	}
	
//--------------------------------------------------------
// Method: DisplayIAPFor
//--------------------------------------------------------
	public void DisplayIAPFor( EntityStatic entityStatic, string focusIAP = null, bool deepLinked = false )
	{
		// Kept so that setBlockerEnabled and PurchaseCommandsValid can rebuild and re-price the
		// list for the same entity later.
		currentEntity = entityStatic;

		// DismissIAPEntry moves each child under entityPool, so the child count drops by one each
		// pass and the loop ends with an empty grid. It also unhooks the purchase handler, so a
		// reused entry is never subscribed twice.
		while(grid.transform.childCount > 0)
		{
			DismissIAPEntry( grid.transform.GetChild(0).gameObject );
		}

		title.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entityStatic.getName()).ToUpper();
		FontProperties.ApplyProperties(entityStatic.fontProperties, title);

		// A null list means no store items could be fetched. In that case only the store-down
		// message is shown, with no offerwall or purchase entries.
		UnityIAP.PurchasableItem[] items =  SingletonBehaviour<IAPHandler>.Instance.getItems(entityStatic.name);
		IAPEntry smartItem = null;

		if (items == null)
		{
			message.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString( "ANDROID_STORE_DOWN" );
			message.gameObject.SetActive( true );
		}
		else
		{
			message.gameObject.SetActive( false );

			//--------------------------------------------------------
			// Offerwalls
			//--------------------------------------------------------
			if (entityStatic.getDatabaseID() == GameServerStateBase.DiamondsID() && UnityAdManager.HasPlacement("offerwall_diamonds"))
			{
				IAPOfferWallEntry item = RetrieveIAPEntry(iapOfferwallEntryPrefab).GetComponent< IAPOfferWallEntry >();
				item.Init( "offerwall_diamonds" );
				item.transform.parent = grid.transform;
				item.gameObject.SetActive( true );
			}
			
			if (entityStatic.getDatabaseID() == GameServerStateBase.CoinsID() && UnityAdManager.HasPlacement("offerwall_coins"))
			{
				IAPOfferWallEntry item = RetrieveIAPEntry(iapOfferwallEntryPrefab).GetComponent< IAPOfferWallEntry >();
				item.Init( "offerwall_coins" );
				item.transform.parent = grid.transform;
				item.gameObject.SetActive( true );
			}

			// The server flag is checked on every pass, so no purchase entries are built while the
			// server is disabled.
			for (int i = 0; !GameServerState.disableServer && i < items.Length; i++)
			{
				ClientGameMakePurchase commandMakeIAP = new ClientGameMakePurchase(
					GameServerState.Instance.getTime(),
					GameServerState.Instance.getActivePlayer().getUserId(),
					items[i],
					deepLinked );

				// The coupon type depends on the entity: the coins entity takes STORE_COINS and
				// every other entity takes STORE_CASH. The reward checked below therefore already
				// includes the offer.
				GameServerState.Instance.applyOffer(commandMakeIAP, GameServerState.Instance.findStrongestOffer(commandMakeIAP, entityStatic.getDatabaseID() == GameServerStateBase.CoinsID() ? Offer.CouponType.STORE_COINS : Offer.CouponType.STORE_CASH) );
				
				// Items are filtered on the first reward entry. For example, a command whose
				// reward[0] count is 0, or whose list is empty, gets no entry.
				IList< InventoryEntity > reward = GameServerState.Instance.commandReward(commandMakeIAP);
				if (reward.Count > 0 && reward[0].getCount() > 0)
				{
					IAPPurchaseEntry item = RetrieveIAPEntry(iapPurchaseEntryPrefab).GetComponent< IAPPurchaseEntry >();
					item.Init( items[i], commandMakeIAP );
					item.transform.parent = grid.transform;
					item.gameObject.SetActive( true );

					// This subscription is removed again in DismissIAPEntry when the entry goes
					// back to the pool.
					item.IAPPurchaseAttempt += entry_IAPPurchaseAttempt;

					// The focus id is compared with the store item Id. If several items match, the
					// last one is kept.
					if (focusIAP != null && items[i].Id.Equals(focusIAP))
					{
						smartItem = item;
					}
				}

				// The reward list goes back to GameServerState whether or not the item was shown,
				// so it must not be used after this line.
				GameServerState.ReturnInventoryEntityList(reward);
			}
		}

		// Runs after all children are attached, so that pooled entries do not keep positions from
		// an earlier layout.
		grid.Reposition();
		
		if (grid.transform.parent != null && smartItem != null)
		{
			UIScrollView draggablePanel = grid.transform.parent.gameObject.GetComponent<UIScrollView>();
			if (draggablePanel != null)
			{
				// Shifts the scroll view by the negative x of the focused entry to bring it into
				// view. For example, an entry at x = 600 moves the content by -600.
				// RestrictWithinBounds(true) then snaps the content back inside the panel's bounds
				// at once.
				draggablePanel.MoveRelative( new Vector3( -smartItem.transform.localPosition.x, draggablePanel.transform.localPosition.y, draggablePanel.transform.localPosition.z ) );
				draggablePanel.RestrictWithinBounds( true );
								
				smartItem.transform.DOShakeScale(0.75f, 0.25f, 10, 90, true).Play();
			}
		}

		// Tapjoy Event Tracking
		if (entityStatic.getDatabaseID() == GameServerStateBase.DiamondsID()) {
			SOLVEDEXTapjoyEvents.TrackEvent("open_store", "diamonds");
		} else if (entityStatic.getDatabaseID() == GameServerStateBase.CoinsID()) {
			SOLVEDEXTapjoyEvents.TrackEvent("open_store", "coins");
		}
	}

	/// <summary>
	/// Purchase handler for an entry. A command that does not validate as VALID is ignored without
	/// feedback. A valid one is executed, then the entry is refreshed to show its new state.
	/// </summary>
	void entry_IAPPurchaseAttempt( IAPPurchaseEntry entry )
	{
		ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate( entry.PurchaseCommand );
		if (validationCode == ServerCommand.ValidationCode.VALID)
		{
			GameServerState.Instance.commandExecute( entry.PurchaseCommand );
			entry.Refresh();
		}
	}

//--------------------------------------------------------
// Method: setFailure
//--------------------------------------------------------
	public override void setFailure( string overrideMessage )
	{
		// If no failure object is assigned, nothing changes at all, and the blocker is not shown
		// either.
		if (failure != null)
		{
			blocker.gameObject.SetActive(true);
			waiting.SetActive(false);
			success.SetActive(false);
			failure.SetActive(true);

			UILabel labelFailed = failure.GetComponentInChildren< UILabel >();
			if (labelFailed != null)
			{
				// The localize component's key and the label text are set to the same key, so both
				// show the same message.
				UILocalizeSOLVEDEX labelLocalize = failure.GetComponentInChildren< UILocalizeSOLVEDEX >();

				// With no override, the generic PURCHASE_FAILED_MESSAGE is shown.
				if (overrideMessage != null)
				{
					if (labelLocalize != null)
					{
						labelLocalize.key = overrideMessage;
					}

					labelFailed.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString( overrideMessage );
				}
				else
				{
					if (labelLocalize != null)
					{
						labelLocalize.key = "PURCHASE_FAILED_MESSAGE";
					}

					labelFailed.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString( "PURCHASE_FAILED_MESSAGE" );
				}
			}
		}
	}

//--------------------------------------------------------
// Method: setBlockerEnabled
// Purpose: Toggles the hands-off menu.
//--------------------------------------------------------
	public override void setBlockerEnabled( bool enabled, bool enableSuccess, string text )
	{	
		// The text is only updated when enabling the blocker. When disabling it, the list is
		// rebuilt if any shown purchase command has stopped validating, for example after it was
		// executed.
		if (enabled)
		{
			blocker_message.text = text;
		}
		else if (!PurchaseCommandsValid())
		{
			DisplayIAPFor(currentEntity);
		}

		blocker.gameObject.SetActive( enabled );
		// Waiting and success are always opposite, and failure is always hidden here. To show
		// failure, call setFailure afterwards.
		waiting.SetActive( !enableSuccess );
		success.SetActive ( enableSuccess );

		if (failure != null)
		{
			failure.SetActive ( false );
		}
	}

	public void DismissSuccess()
	{
		setBlockerEnabled(false, false, string.Empty);
	}

	public override void Pop()
	{
		base.Pop();
		// Completes the transition right away, without playing a closing tween.
		TransitionComplete();

		UIManager.Instance.hud.contextbar_.Enable();
	}

	protected override void cameraScroller_TouchPassed()
	{
		base.cameraScroller_TouchPassed();

		UIManager.Instance.PopSpecificMenu( this.gameObject );
	}

	/// <summary>
	/// Reuses the first child of entityPool if there is one. Otherwise it creates a new instance of
	/// the prefab under the pool. The caller then reparents the object into the grid.
	/// </summary>
	GameObject RetrieveIAPEntry( GameObject prefab )
	{
		GameObject result = null;
		if (entityPool.transform.childCount > 0)
		{
			result = entityPool.transform.GetChild(0).gameObject;
		}
		else
		{
			result = NGUITools.AddChild( entityPool, prefab ) as GameObject;
		}
		return result;
	}

	void DismissIAPEntry (GameObject entry)
	{
		IAPPurchaseEntry purchaseEntry = entry.GetComponent< IAPPurchaseEntry >();
		if (purchaseEntry != null)
		{
			purchaseEntry.IAPPurchaseAttempt -= entry_IAPPurchaseAttempt;
		}
		if (entry != null)
		{
			entry.transform.parent = entityPool.transform;
		}
	}

	/// <summary>
	/// Goes through the grid's purchase entries, and offerwall entries are skipped. For an entry
	/// whose command has already executed, it builds and prices a fresh command for the same item.
	/// It then checks the entry's own command with isValidCommand(…, false). The first invalid
	/// command returns false, and an empty grid returns true.
	/// </summary>
	bool PurchaseCommandsValid()
	{
		for (int i = 0; i < grid.transform.childCount; i++)
		{
			IAPPurchaseEntry entry = grid.transform.GetChild(i).GetComponent< IAPPurchaseEntry >();
			if (entry != null && entry.PurchaseCommand != null)
			{
				if (entry.PurchaseCommand.executed)
				{
					ClientGameMakePurchase commandMakeIAP = new ClientGameMakePurchase(
						GameServerState.Instance.getTime(),
						GameServerState.Instance.getActivePlayer().getUserId(),
						entry.ItemData,
						false );
					
					GameServerState.Instance.applyOffer(commandMakeIAP, GameServerState.Instance.findStrongestOffer(commandMakeIAP, currentEntity.getDatabaseID() == GameServerStateBase.CoinsID() ? Offer.CouponType.STORE_COINS : Offer.CouponType.STORE_CASH) );
				}

				if (entry != null && !GameServerState.Instance.isValidCommand(entry.PurchaseCommand, false))
				{
					return false;
				}
			}
		}
		return true;
	}//--------------------------------------------------------
// Method: CanHandlePress
// Purpose: Can this popup accept the press that was registered?
//--------------------------------------------------------
	public override bool CanHandlePress()
	{
		// While the blocker is visible, presses go nowhere.
		return !blocker.gameObject.activeSelf;
	}

	/// <summary>
	/// The billing callbacks below do nothing in this menu.
	/// </summary>
	public override void onBillerReady ()
	{
	}
	
	public override void onTransactionsRestored (bool success)
	{
	}

	public override void onPurchased(PurchasableItem item)
	{
		
	}
	
	public override void onFailed(PurchasableItem item)
	{

	}

	public override void onPurchaseRefunded( PurchasableItem obj )
	{
	}

	public override void onPurchaseDeferred( PurchasableItem item )
	{
	}

	public override void onPurchaseVerified( string item_id )
	{
	}
}
