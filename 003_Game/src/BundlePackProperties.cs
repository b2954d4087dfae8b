/*
 * A sale sticker for bundle packs that adds its graphic prefab as a child once on Init and, on
 * click, gathers offers for the special IAP menu. Offers active for the bundle pack token are
 * joined by qualifying coupons, and the menu opens only if at least one offer results.
 */
using UnityEngine;
using System.Collections.Generic;
using UIExtentions;
using UnityIAP;

public class BundlePackProperties : SaleStickerProperties 
{
	public GameObject graphicPrefab;
	
	GameObject graphicObj;

	public override void Init(Game.Shared.Offer offer)
	{
		base.Init(offer);
		DisplayGraphic();
	}
	
	void DisplayGraphic()
	{
		if(graphicObj != null)
			return;
		
		graphicObj = NGUITools.AddChild(gameObject, graphicPrefab);
	}
	
	public override string Discount()
	{	
		return base.Discount();	
	}
	
	public override void OnClick()
	{
		// IDs of the IAP items in the "bundlepack" group, matched against each coupon's valid
		// strings below.
		PurchasableItem[] BundlePackItems = UnityCommon.Singleton.SingletonBehaviour<IAPHandler>.Instance.getItems("bundlepack");
		List<string> packIDs = new List<string>();		
		foreach(PurchasableItem item in BundlePackItems)
		{
			packIDs.Add(item.Id);
		}

		SortedDictionary<int, Game.Shared.Offer> offers = Game.GameServerState.Instance.getCoupons();
		List<Game.Shared.Offer> displayOffers = Game.GameServerState.Instance.findActiveOffersForToken(Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getBundlePackToken());
		foreach (Game.Shared.Offer offer in offers.Values) 
		{	
			//disallow non-triggered offers
			if(offer.ValidStrings.Count > 0 && packIDs.ContainsAll(offer.ValidStrings) &&
			   !offer.isDisabled() && offer.PersonalValidTime.isValid() && offer.PersonalValidTime.isActiveAt(Game.GameServerState.Instance.getTime())) 
			{
				// A coupon qualifies only if it lists at least one valid string, all of them are
				// bundle pack item IDs, it is not disabled, and its personal valid time is active
				// at the current server time.
				displayOffers.Add(offer);				
			}
		}
		
		if(displayOffers != null && displayOffers.Count > 0)
		{	
			// Pop all menus before pushing the special IAP menu, then call Init before
			// DisplayOffers.
			UIManager.Instance.PopAll();
			GameObject menu = UIManager.Instance.PushMenu("menu_special_iap", null);		
			SpecialIAPMenuScript specialIAP = menu.GetComponent<SpecialIAPMenuScript>();
			
			specialIAP.Init();
			specialIAP.DisplayOffers(displayOffers);
		}		
	}
}
