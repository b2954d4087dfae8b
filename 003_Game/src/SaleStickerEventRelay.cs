/*
 * Exposes an OnStickerHidden event, which TriggerStickerHidden raises when the event has
 * subscribers.
 */
using UnityEngine;

public class SaleStickerEventRelay : MonoBehaviour 
{
	public delegate void OnStickerHiddenDelegate();
	public event 	     OnStickerHiddenDelegate OnStickerHidden;
	
	public void TriggerStickerHidden()
	{
		if(OnStickerHidden != null)
			OnStickerHidden();
	}
}
