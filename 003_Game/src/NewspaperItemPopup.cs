/*
 * Shows a newspaper listing in a popup with its item, price and seller name, and on
 * VisitOwnerMarket raises VisitMarket with the listing's owner. Display stores the listing, so it
 * must run before VisitOwnerMarket.
 */
using System;
using Game;
using Game.Shared.Command;
using Market;
using UnityCommon;
using UnityEngine;

public class NewspaperItemPopup : MonoBehaviour
{
	public delegate void VisitMarketDelegate(VisitMarketArgs args);

	public class VisitMarketArgs : EventArgs
	{
		public MarketOwner owner;
	}

	public UI2DSprite itemSprite;
	public UI2DSprite currencySprite;
	public UI2DSprite sellerPortrait;
	public UILabel itemQuantity;
	public UILabel itemName;
	public UILabel currencyQuantity;
	public UILabel sellerName;
	public event VisitMarketDelegate VisitMarket;

	PaperListing listing;

	public void Display(PaperListing listing)
	{
		this.listing = listing;

		EntityStatic item = GameServerState.Instance.getStaticData().getItemByID(listing.listing.itemId);
		EntityStatic currency = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins();

		itemSprite.load(item.IconRef);
		// Blank for a single item, otherwise "x" followed by the count.
		itemQuantity.text = listing.listing.count > 1 ? "x" + listing.listing.count.ToString() : string.Empty;
		itemName.text = SOLVEDEXLocalization.Instance.getString(item.getName());
		currencySprite.load(currency.IconRef);
		currencyQuantity.text = listing.listing.price.ToString();
		sellerName.text = listing.owner.playerName;

		FontProperties.ApplyProperties(currency.fontProperties, currencyQuantity);

		Show();
	}

	public void VisitOwnerMarket()
	{
		if (VisitMarket != null)
		{
			VisitMarketArgs args = new VisitMarketArgs();
			args.owner = listing.owner;
			VisitMarket(args);
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
