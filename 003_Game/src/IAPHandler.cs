/*
 * Unity singleton that forwards in-app purchase calls to a UnityIAPHandler, which Start creates
 * and stores in a static field. Menus link themselves for callbacks, Tick drives the system's
 * update, and purchase results are passed through unchanged. Most members use the field without a
 * null check, so they must only be called after Start.
 */
using UnityCommon.Singleton;
using UnityEngine;
using MailSystem;
using Game;
using UnityIAP;

public class IAPHandler : SingletonBehaviour<IAPHandler>
{
	/// <summary>
	/// Static, so every instance and scene shares the same purchase system.
	/// </summary>
	static PurchaseSystem purchasingSystem = null;

	static bool DEBUG = false;

    protected void Start()
    {
        purchasingSystem = new UnityIAPHandler();
    }

    protected override void OnDestroy()
    {
        purchasingSystem.kill();
        base.OnDestroy();
    }

    /// <summary>
    /// Reports false until Start has created the system; assignments are ignored.
    /// </summary>
    public bool purchaseLock {
        get {
            return purchasingSystem != null && purchasingSystem.purchaseLock;
        } protected set { }
    }

    public void LinkMenu(IAPMenu menu) {
        purchasingSystem.LinkMenu(menu);
	}

    public void UnlinkMenu() {
        purchasingSystem.UnlinkMenu();
	}

	/// <summary>
	/// Does nothing before Start, so it can be called at any time.
	/// </summary>
	public void Tick() {
		if (purchasingSystem != null) {
            purchasingSystem.update();
		}
	}

    protected bool IsInitialized()
    {
        return purchasingSystem.IsInitialized();
    }

    public void collectIAP()
    {
        purchasingSystem.collectIAP();
    }

	public void Purchase(ClientGameMakePurchase purchaseCommand)
    {
        Debug.Log("IAPHandler:Purchase()");
        purchasingSystem.Purchase(purchaseCommand);
	}

    public void onSuccessfulPurchase(string receipt, Mail mail, bool delete) {
        purchasingSystem.onSuccessfulPurchase(receipt, mail, delete);
    }

    public void onFailedPurchase(string receipt, string message, bool delete) {
        purchasingSystem.onFailedPurchase(receipt, message, delete);
    }

    /// <summary>
    /// These lookups cast to the concrete UnityIAPHandler that Start creates.
    /// </summary>
    public PurchasableItem[] getItems(string filter = "") {
        return (purchasingSystem as UnityIAPHandler).getItems(filter);
	}

    public PurchasableItem[] getItems(int databaseId) {
        return (purchasingSystem as UnityIAPHandler).GetPurchaseItemsById(databaseId);
    }

    public PurchasableItem GetPurchaseItemById(string productId) {
        return (purchasingSystem as UnityIAPHandler).GetPurchaseItemById(productId);
    }
}
