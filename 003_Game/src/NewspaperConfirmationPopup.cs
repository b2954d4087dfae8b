/*
 * Shows a confirmation popup for a newspaper listing, moved every frame to the position of the
 * NewspaperEntry that opened it. Show fills the labels from the entry's listing, then applies the
 * busy and sold states. BuyItem validates and executes a buy command and waits for
 * GameServerState's purchase response, which marks the entry sold and hides the popup. VisitMarket
 * passes the listing to VisitUserMarket subscribers and closes. disableWhenBusy is shared by the
 * busy and sold states, so the call order decides which one wins.
 */
using System.Collections;
using Game;
using Game.Shared.Command;
using Market;
using UnityCommon;
using UnityEngine;
using Game.Shared;

public class NewspaperConfirmationPopup : MonoBehaviour
{
	public delegate void VisitUserMarketDelegate(PaperListing paperListing);

	public event VisitUserMarketDelegate VisitUserMarket;
	public GameObject popupObject;
	public GameObject soldDrape;
	public BoxCollider fadeCollider;
	public UI2DSprite itemSprite;
	public UI2DSprite loadingSpinner;
	public UI2DSprite quantityBacking;
	public UILabel itemName;
	public UILabel itemCost;
	public UILabel sellerLabel;
	public UILabel itemQuantity;
	public UILabel statusMessage;
	public UIButton confirmButton;
	public Color soldQuantityBackingColor;
	public Color soldQuantityLabelColor;
	public Color soldQuantityEffectColor;
	public UIWidget[] disableWhenBusy;
	public TweenScale[] buttonTweens;

	PaperListing paperListing;
	NewspaperEntry entry;
	Color unsoldQuantityEffectColor;

	public void Show(NewspaperEntry entry)
	{
		this.entry = entry;
		paperListing = entry.Listing;
		EntityStatic item = GameServerState.Instance.getStaticData().getItemByID(paperListing.listing.itemId);
		itemSprite.load(item.IconRef);
		itemName.text = SOLVEDEXLocalization.Instance.getString(item.getName());
		itemCost.text = paperListing.listing.price.ToString();
		// An empty player name falls back to the localized default name.
		sellerLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_NEWSPAPER_SELLER") + " " + (paperListing.owner.playerName == string.Empty ? SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_NAME") : paperListing.owner.playerName);
		itemQuantity.text = "x" + paperListing.listing.count.ToString();

		PlayTween(true);
		SetBusy(false);
		// Runs after SetBusy(false) so that a sold listing hides the disableWhenBusy widgets
		// SetBusy just reactivated.
		SetSold(entry.Sold);

		// Places the popup over the entry now instead of on the next frame.
		Update();
	}

	public void Hide()
	{
		StartCoroutine(HideCo());
	}

	/// <summary>
	/// Waits one frame before resetting the busy state and deactivating the popup.
	/// </summary>
	IEnumerator HideCo()
	{
		yield return null;
		SetBusy(false);
		NGUITools.SetActive(gameObject, false);
	}

	/// <summary>
	/// The best offer is applied before validation. On success, the response handler is subscribed
	/// before execution so it is in place when the reply arrives, and the cost is read before
	/// execution and shown as removed in the HUD. Other codes show a notification keyed "ERROR_"
	/// plus the code, e.g. "ERROR_INSUFFICIENT_CURRENCY", which opens the buy-currency flow
	/// instead.
	/// </summary>
	public void BuyItem()
	{
		GameMarketBuy_v2 command = GameServerState.Instance.marketBuy(paperListing);

		GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));

		ServerCommand.ValidationCode validationResult = GameServerState.Instance.commandValidate(command);

		if (validationResult == ServerCommand.ValidationCode.SUCCESS)
		{
			GameServerState.Instance.MarketPurchaseResponseReceived += GameServerState_MarketPurchaseResponseReceieved;
			SetBusy(true, SOLVEDEXLocalization.Instance.getString("LABEL_PURCHASING"));
			System.Collections.Generic.List<InventoryEntity> cost = GameServerState.Instance.commandCost(command);

			GameServerState.Instance.commandExecute(command);
			UIManager.Instance.hud.ItemRemoved(cost);
		}
		else if (validationResult == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
		{
			UIManager.Instance.DisplayBuyCurrency("ERROR_" + validationResult.ToString(), command);
		}
		else
		{
			UIManager.Instance.DisplayNotification("ERROR_" + validationResult.ToString());
		}
	}

	public void VisitMarket()
	{
		if (VisitUserMarket != null)
		{
			VisitUserMarket(paperListing);
		}
		Hide();
	}

	/// <summary>
	/// Captures the prefab's outline color before any SetSold call, so SetSold(false) can restore
	/// it.
	/// </summary>
	void Awake()
	{
		unsoldQuantityEffectColor = itemQuantity.effectColor;
	}

	/// <summary>
	/// Reads entry, so it depends on Show having run before the popup is active.
	/// </summary>
	void Update()
	{
		popupObject.transform.position = entry.gameObject.transform.position;
	}

	/// <summary>
	/// Busy enables the fade collider, shows the spinner and message, hides disableWhenBusy and
	/// plays the button tweens forward. Not busy reverses this and rewinds the tweens to their
	/// start.
	/// </summary>
	void SetBusy(bool busy, string message = "")
	{
		fadeCollider.enabled = busy;
		statusMessage.text = message;
		NGUITools.SetActive(statusMessage.gameObject, busy);
		NGUITools.SetActive(loadingSpinner.gameObject, busy);

		for (int index = 0; index < disableWhenBusy.Length; ++index)
		{
			disableWhenBusy[index].gameObject.SetActive(!busy);
		}

		for (int index = 0; index < buttonTweens.Length; ++index)
		{
			if (busy)
			{
				buttonTweens[index].PlayForward();
			}
			else
			{
				buttonTweens[index].enabled = false;
				buttonTweens[index].ResetToBeginning();
			}
		}
	}

	void PlayTween(bool forward = true)
	{
		TweenScale tween = popupObject.GetComponent<TweenScale>();
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	/// <summary>
	/// Any press on this object's collider closes the popup.
	/// </summary>
	protected void OnPress(bool isDown)
	{
		if (isDown)
		{
			Hide();
		}
	}

	void SetSold(bool sold)
	{
		for (int index = 0; index < disableWhenBusy.Length; index++)
		{
			disableWhenBusy[index].gameObject.SetActive(!sold);
		}

		soldDrape.SetActive(sold);
		confirmButton.gameObject.SetActive(!sold);

		itemSprite.alpha = sold ? 0.6f : 1;
		quantityBacking.color = sold ? soldQuantityBackingColor : Color.white;
		itemQuantity.color = sold ? soldQuantityLabelColor : Color.white;
		itemQuantity.effectColor = sold ? soldQuantityEffectColor : unsoldQuantityEffectColor;
	}

	/// <summary>
	/// Unsubscribes first so the handler runs once per purchase. An item other than coins is
	/// animated into the HUD from the item sprite, while a coin result shows the already-sold
	/// notification. In both cases the entry is marked sold.
	/// </summary>
	void GameServerState_MarketPurchaseResponseReceieved(ResponseMarketBuy_v2 response)
	{
		GameServerState.Instance.MarketPurchaseResponseReceived -= GameServerState_MarketPurchaseResponseReceieved;
		if (GameServerStateBase.CoinsID() != response.item)
		{
			UIManager.Instance.hud.ItemGained(itemSprite.gameObject, new InventoryEntity(response.item, response.count));
		}
		else
		{
			UIManager.Instance.DisplayNotification("NOTIFICATION_MARKET_ITEM_ALREADY_SOLD");
		}
		entry.SetSold(true);
		Hide();
	}
}
