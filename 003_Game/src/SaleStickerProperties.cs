/*
 * Base sale sticker: Init stores the offer, Discount returns "0", and OnClick does nothing unless
 * overridden.
 */
using UnityEngine;

public class SaleStickerProperties : MonoBehaviour 
{
	protected Game.Shared.Offer offer;	

	public virtual void Init(Game.Shared.Offer offer)
	{
		this.offer = offer;
	}
	
	public virtual string Discount()
	{
		return "0";
	}
	
	public virtual void OnClick()
	{
	}
}
