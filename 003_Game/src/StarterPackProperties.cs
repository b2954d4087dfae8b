/*
 * A sale sticker for starter packs that adds its graphic prefab as a child once on Init. On click,
 * it opens the special IAP menu with the offers active for the starter pack token.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarterPackProperties : SaleStickerProperties 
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
		// The guard keeps repeated Init calls from adding a second graphic.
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
		List<Game.Shared.Offer> displayOffers = 
			Game.GameServerState.Instance.findActiveOffersForToken(Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getStarterPackToken());	

		// Nothing opens when no offer is active.
		if(displayOffers != null && displayOffers.Count > 0)
		{	
			UIManager.Instance.PopAll();
			GameObject menu = UIManager.Instance.PushMenu("menu_special_iap", null);
			SpecialIAPMenuScript specialIAP = menu.GetComponent<SpecialIAPMenuScript>();
			
			specialIAP.Init();
			specialIAP.DisplayOffers(displayOffers);
		}		
	}
}
