/*
 * Renders one newspaper listing tile. Init looks up the item and coin static data, fills the icon,
 * name, price and quantity, and applies the sold look from the listing status. SetSold keeps the
 * local flag, the listing status and the visuals in step, and a click passes the tile to
 * ElementSelected subscribers.
 */
using Game.Shared.Command;
using Market;
using Game;
using Game.Shared;
using UnityCommon;
using UnityEngine;

public class NewspaperEntry : MonoBehaviour
{
	public delegate void ElementSelectedDelegate(NewspaperEntry entry);

	public event ElementSelectedDelegate ElementSelected;
	public GameObject soldDrape;
	public UI2DSprite itemSprite;
	public UI2DSprite currencySprite;
	public UI2DSprite sellerSprite;
	public UI2DSprite quantityBacking;
	public UILabel itemName;
	public UILabel itemQuantity;
	public UILabel currencyAmount;
	public UIWidget itemQuantityWidget;
	public Color soldQuantityBackingColor;
	public Color soldQuantityLabelColor;
	public Color soldQuantityEffectColor;

	PaperListing listing;
	EntityStatic listedItemStatic;
	EntityStatic currencyItemStatic;
	bool sold;

	public PaperListing Listing
	{
		get
		{
			return listing;
		}
	}

	public bool Sold
	{
		get
		{
			return sold;
		}
	}

	Color unsoldQuantityEffectColor;

	void Awake()
	{
		// These assignments replace any sold colors set on the component. The unsold outline color
		// is captured before any SetSold call so it can be restored.
		soldQuantityBackingColor = new Color(0.64f, 0.46f, 0.46f);
		soldQuantityLabelColor = new Color(1f, 0.7f, 0.63f);
		soldQuantityEffectColor = new Color(0.64f, 0.29f, 0.09f);
		unsoldQuantityEffectColor = itemQuantity.effectColor;
	}

	public void Init(PaperListing listing)
	{
		this.listing = listing;

		listedItemStatic = GameServerState.Instance.getStaticData().getItemByID(listing.listing.itemId);
		currencyItemStatic = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins();

		itemSprite.load(listedItemStatic.IconRef);
		// The quantity badge appears only for counts above one: a count of 3 shows "x3", and a
		// count of 1 shows nothing.
		itemQuantityWidget.gameObject.SetActive(listing.listing.count > 1);
		itemQuantity.text = listing.listing.count > 1 ? "x" + listing.listing.count.ToString() : string.Empty;
		itemName.text = SOLVEDEXLocalization.Instance.getString(listedItemStatic.getName());
		currencySprite.load(currencyItemStatic.IconRef);
		currencyAmount.text = listing.listing.price.ToString();

		SetSold(this.listing.status == ListingStatus.SOLD);

		FontProperties.ApplyProperties(currencyItemStatic.fontProperties, currencyAmount);
	}

	/// <summary>
	/// Passing true also writes SOLD into the stored listing so Listing reports it; false changes
	/// only the flag and visuals. Sold hides the name and price and fades the icon to 0.6 alpha.
	/// </summary>
	public void SetSold(bool sold)
	{
		this.sold = sold;

		if (sold)
		{
			listing.status = ListingStatus.SOLD;
		}

		soldDrape.gameObject.SetActive(sold);
		itemName.gameObject.SetActive(!sold);
		currencySprite.gameObject.SetActive(!sold);
		currencyAmount.gameObject.SetActive(!sold);
		itemSprite.alpha = sold ? 0.6f : 1;
		quantityBacking.color = sold ? soldQuantityBackingColor : Color.white;
		itemQuantity.color = sold ? soldQuantityLabelColor : Color.white;
		itemQuantity.effectColor = sold ? soldQuantityEffectColor : unsoldQuantityEffectColor;
	}

	void OnClick()
	{
		if (ElementSelected != null)
		{
			ElementSelected(this);
		}
	}
}
