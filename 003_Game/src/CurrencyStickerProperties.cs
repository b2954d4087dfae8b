/*
 * A sale sticker for currency offers. Init measures the gold and diamond bonuses as the percentage
 * gained on a base of 100, and these two numbers choose the graphic, the discount text and which
 * shop a click opens.
 */
using UnityEngine;

public class CurrencyStickerProperties : SaleStickerProperties 
{
	public GameObject coinGraphic;
	public GameObject diamondGraphic;
	public GameObject currencyGraphic;
	
	GameObject graphicObj;
	
	int goldBonus;
	int diamondBonus;

	public override void Init(Game.Shared.Offer offer)
	{
		base.Init(offer);
		
		// For example, if applyModGoldUp(100) returns 125, goldBonus is 25.
		goldBonus = offer.applyModGoldUp(100) - 100;
		diamondBonus = offer.applyModDiamondUp(100) - 100;
		
		DisplayGraphic(offer);
	}
	
	public void DisplayGraphic(Game.Shared.Offer offer)
	{		
		GameObject toAdd = null;
		bool hasGoldType = goldBonus > 0;
		bool hasDiamondType = diamondBonus > 0;
		
		if(hasGoldType && hasDiamondType)
			toAdd = currencyGraphic;
		else if(hasGoldType)
			toAdd = coinGraphic;
		else if(hasDiamondType)
			toAdd = diamondGraphic;
		
		if(toAdd != null)
			graphicObj = NGUITools.AddChild(gameObject, toAdd);
	}

	public override string Discount()
	{
		string discount = string.Empty;
		if(goldBonus > 0 && diamondBonus > 0)
		{
			// Equal bonuses show one number, while unequal ones such as 10 and 25 give the text
			// "10%-25".
			if(goldBonus == diamondBonus)
				discount = goldBonus.ToString();
			else
				discount = Mathf.Min(goldBonus, diamondBonus) + "%-" + Mathf.Max(goldBonus, diamondBonus);
		}	
		else
		{
			// With at most one positive bonus, the larger of the two values is shown.
			return Mathf.Max(goldBonus, diamondBonus).ToString();
		}
		
		return discount;
	}
	
	public override void OnClick()
	{		
		// Ties, including when neither bonus is positive, open the diamond shop.
		if(goldBonus > diamondBonus)
			HUDScript.ShowCoinIAPStatic(null, false);
		else
			HUDScript.ShowDiamondIAPStatic(null, false);
	}
}
