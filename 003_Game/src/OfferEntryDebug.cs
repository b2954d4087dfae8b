/*
 * Fills a debug row for one offer: its name, the start and end of its personal valid time where
 * those times are valid, and an Active or Inactive status at the current server time, coloured
 * with NGUI colour tags.
 */
using UnityEngine;

using Game;


public class OfferEntryDebug : MonoBehaviour {
	
	public UILabel nameLabel;
	public UILabel startLabel;
	public UILabel endLabel;
	public UILabel statusLabel;

	public void Init(Game.Shared.Offer offer) {
		nameLabel.text = offer.name;

		if (offer.PersonalValidTime != null) {
			startLabel.text = offer.PersonalValidTime.startTime().isValid() ? "Start: " + offer.PersonalValidTime.startTime().ToString() : string.Empty;
			endLabel.text = offer.PersonalValidTime.endTime().isValid() ? "End: " + offer.PersonalValidTime.endTime().ToString() : string.Empty;
		}
		
		statusLabel.text = "Status: " + (offer.PersonalValidTime.isActiveAt(GameServerState.Instance.getTime()) ? "[00FF00]Active" : "[FF0000]Inactive");
	}
}
