/*
 * Abstract menu that IAPHandler.LinkMenu attaches to the purchase system; subclasses implement
 * callbacks for readiness, restores, purchase outcomes, refunds and deferrals, plus failure text
 * and a blocker overlay.
 */
using UnityEngine;
using UnityIAP;

public abstract class IAPMenu : MenuScript
{
    public abstract void onBillerReady();

    public abstract void onTransactionsRestored(bool success);

    public abstract void onPurchased(PurchasableItem item);

    public abstract void onPurchaseVerified(string item_id);

    public abstract void onFailed(PurchasableItem item);

    public abstract void onPurchaseRefunded(PurchasableItem obj);

    public abstract void onPurchaseDeferred(PurchasableItem item);
	
	public abstract void setFailure(string overrideMessage);

	public abstract void setBlockerEnabled (bool e, bool enableSuccess, string text);
}
