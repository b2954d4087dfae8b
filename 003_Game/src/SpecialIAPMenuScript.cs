/*
 * Menu that lists special in-app purchase offers as widgets in a table and runs the purchase
 * commands those widgets raise. Init sends an open metric, links the menu to the IAPHandler
 * singleton, hooks camera scroller events and hides the HUD context bar; Pop unhooks the scroller
 * and enables the bar again. DisplayOffers rebuilds the table and starts the expiry timer. The
 * blocker, waiting, success and failure objects form one overlay that setBlockerEnabled and
 * setFailure switch between.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityCommon;
using Game;
using Game.Shared.Command;
using Game.Shared;
using Singleton = UnityCommon.Singleton;

public class SpecialIAPMenuScript : IAPMenu
{	
	// PREFABS
	public GameObject specialIAPEntryTallPrefab;
	public GameObject specialIAPEntryWidePrefab;
	public GameObject specialIAPOrDividerPrefab;
	
	// Menu items
	public List<Offer> offersToDisplay;
	
	// Success/Failure States
	public UIPanel blocker;
	public GameObject waiting;
	public GameObject success;
	public GameObject failure;
	public OfferExpiryTimer expiryTimer;
	public UITable grid;

	public override void Init()
	{
        GameServerState.SendMetricEvent("iap_special_menu_open");
        Singleton.SingletonBehaviour<IAPHandler>.Instance.LinkMenu(this);

        ScaleToScreen();
		SubscribeToCameraScrollerDelegates();
        base.Init();
        UIManager.Instance.hud.contextbar_.Hide();
	}

    protected void OnDestroy()
    {
        GameServerState.SendMetricEvent("iap_special_menu_close");
    }

	public void DisplayOffers(List<Offer> offers)
	{
		// The loop ends only because each destroyed child leaves the grid's child list, clearing
		// widgets and dividers from any earlier call.
		while (grid.transform.childCount > 0)
		{
			NGUITools.Destroy(grid.transform.GetChild(0).gameObject);
		}
		
		for (int i = 0; i < offers.Count; i++)
		{
			// A single offer uses the wide prefab; with two or more offers each one uses the tall
			// prefab.
			SpecialIAPWidget widget = NGUITools.AddChild(grid.gameObject, (offers.Count == 1) ? specialIAPEntryWidePrefab : specialIAPEntryTallPrefab).GetComponent<SpecialIAPWidget>();
			
			// Only the first valid id is used. If an offer has none, the loop breaks before Init
			// and before the purchase hook, and later offers are not processed.
			var validIds = offers[i].ValidStrings;
			if (validIds.Count > 0)
			{
				if (validIds.Count > 1)
				{
					Debug.Log("SpecialIAPMenuScript: Too many valid IAP ids for offer " + offers[i].name + ", defaulting to the first listed id -- " + validIds[0]);
				}
				widget.Init(validIds[0], offers[i]);
			}
			else
			{
				Debug.Log("SpecialIAPMenuScript: No valid IAP ids for offer " + offers[i].name);
				break;
			}
			
			// Purchase requests from the widget come back through specialIAP_PurchaseItem into
			// MakePurchase.
			widget.PurchaseItem += specialIAP_PurchaseItem;
			
			//Divider Objects
			if (i != offers.Count - 1)
			{
				GameObject divider = NGUITools.AddChild(grid.gameObject, specialIAPOrDividerPrefab);
			}
		}
		
		grid.Reposition();

		// Keeps the offer with the latest personal end time; an equal time is skipped, so the
		// earlier offer wins ties. With ends 100, 300, 300 the second offer is kept and the timer
		// is set to 300.
		Offer expiringOfferLastToEnd = null;
		foreach (Offer ofr in offers)
		{
			if (expiringOfferLastToEnd != null && expiringOfferLastToEnd.PersonalValidTime.endTime().getLong() >= ofr.PersonalValidTime.endTime().getLong())
			{
				continue;
			}

			expiringOfferLastToEnd = ofr;
		}
		SetExpiryTimer(expiringOfferLastToEnd.PersonalValidTime.endTime());
	}
	
	public void SetExpiryTimer(ServerTime expiresAt)
	{
        expiryTimer.SetExpiryTime(expiresAt);
    }

	public override void Pop()
	{
		UnsubscribeFromCameraScrollerDelegates();
		base.Pop();

        TransitionComplete();
        UIManager.Instance.hud.contextbar_.Enable();
	}
	
	public void MakePurchase(ServerCommand command)
	{
		// Only GameMakePurchase commands are handled; other commands and ones that fail validation
		// are dropped without any message.
		if (command is GameMakePurchase)
		{
			ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(command);
			
			if (code == ServerCommand.ValidationCode.VALID)
			{
				GameServerState.Instance.commandExecute(command);
			}
		}
	}

    public override void onPurchaseVerified(string item_id)
    {
        var items = Singleton.SingletonBehaviour<IAPHandler>.Instance.getItems(item_id);

        if (items.Length == 1)
        {
            var target = GameServerState.Instance.getStaticData().getItemByID(items[0].amount);
        }

        UIManager.Instance.PopSpecificMenu(gameObject); // pop out of the selection menu

        UIManager.Instance.DisplayNotification("LABEL_BUNDLE_PACK_PURCHASE_VERIFIED");
    }

	/// <summary>
	/// With a failure object, shows the blocker with only the failure panel on and labels it with
	/// the given localization key, or PURCHASE_FAILED_MESSAGE when null. The key is also stored on
	/// the UILocalizeSOLVEDEX component if present. Without a failure object, it hides the blocker
	/// instead.
	/// </summary>
	public override void setFailure(string overrideMessage)
	{
		if (failure != null)
		{
			blocker.gameObject.SetActive(true);
			
			if (waiting != null) { waiting.SetActive(false); }
			if (success != null) { success.SetActive(false); }
			failure.SetActive(true);
			
			UILabel failureText = failure.GetComponentInChildren<UILabel>();
			
			if (failureText != null)
			{
				UILocalizeSOLVEDEX failureLocalizeLabel = failure.GetComponentInChildren<UILocalizeSOLVEDEX>();
				
				if (overrideMessage != null)
				{
					if (failureLocalizeLabel != null)
					{
						failureLocalizeLabel.key = overrideMessage;
					}
					failureText.text = Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(overrideMessage);
				}
				else
				{
					if (failureLocalizeLabel != null)
					{
						failureLocalizeLabel.key = "PURCHASE_FAILED_MESSAGE";
					}
					failureText.text = Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("PURCHASE_FAILED_MESSAGE");
				}
			}
		}
		else
		{
			this.setBlockerEnabled(false, false, string.Empty);
		}
	}
	
	/// <summary>
	/// Text goes into the blocker label only when enabling. Waiting shows whenever enableSuccess is
	/// false, even while hiding, and failure is always turned off.
	/// </summary>
	public override void setBlockerEnabled(bool enabled, bool enableSuccess, string text)
	{
		if (enabled) 
		{
			UILabel label = blocker.GetComponentInChildren<UILabel>();
			if (label != null) {
				label.text = text;
			}
		}
		
		blocker.gameObject.SetActive(enabled);
		
		if (waiting != null) 
		{ 
			waiting.SetActive(!enableSuccess); 
		}
		
		if (success != null) 
		{ 
			success.SetActive(enableSuccess); 
		}
		
		if (failure != null)
		{
			failure.SetActive(false);
		}
	}
	
	/// <summary>
	/// A touch that passes through the camera scroller closes this menu.
	/// </summary>
	protected override void cameraScroller_TouchPassed ()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);	
	}

    private void specialIAP_PurchaseItem(SpecialIAPWidget widget)
    {
		MakePurchase(widget.PurchaseCommand);
    }

    #region IAP Functions
    public override void onBillerReady()
    {

    }

    public override void onTransactionsRestored(bool success)
    {

    }

    public override void onPurchased(UnityIAP.PurchasableItem item)
    {

    }

    public override void onFailed(UnityIAP.PurchasableItem item)
    {

    }

    public override void onPurchaseRefunded(UnityIAP.PurchasableItem obj)
    {

    }

    public override void onPurchaseDeferred(UnityIAP.PurchasableItem item)
    {

    }
    #endregion
}
