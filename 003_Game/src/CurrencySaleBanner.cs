/*
 * Shows a sale banner for one currency when one of its store items, under a non-default offer,
 * rewards more than its listed amount. UpdateBanner runs on start, on enable, whenever token data
 * updates, and from Update once the stored offer's personal time window has ended.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;
using Game.Shared;

using UnityCommon.Singleton;

using UnityIAP;

public class CurrencySaleBanner : MonoBehaviour {
	public EntityStatic entityStatic;
	public GameObject content;

	private Offer offer;
	
	private void Start() {
		GameServerState.Instance.TokenDataUpdated += UpdateBanner;
		UpdateBanner();
	}

	private void OnDestroy() {
		GameServerState.Instance.TokenDataUpdated -= UpdateBanner;
	}
	
	private void OnEnable() {
		UpdateBanner();
	}
	
	private void UpdateBanner() {
		// check if any iap promotion exists that gives us a sales promotion
		UnityIAP.PurchasableItem[] items = UnityCommon.Singleton.SingletonBehaviour<IAPHandler>.Instance.getItems(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entityStatic.getName()));
		ClientGameMakePurchase command = null;
		bool showBanner = false;
		// Without store items the banner keeps its current visibility.
		if (items == null) {
			return;
		}
		
		foreach (UnityIAP.PurchasableItem item in items) {
			command = new ClientGameMakePurchase(GameServerState.Instance.getTime(), GameServerState.Instance.getActivePlayer().getUserId(), item, false);

			// The coins entity uses COOKIES coupons; any other currency uses DIAMONDS.
			Offer.CouponType couponType = entityStatic.getDatabaseID() == GameServerStateBase.CoinsID() ? Offer.CouponType.COOKIES : Offer.CouponType.DIAMONDS;
			Offer tmpOffer = GameServerState.Instance.findStrongestOffer(command, couponType);
			GameServerState.Instance.applyOffer(command, tmpOffer);

			IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(command);
			// The first item whose first reward exceeds its listed amount under a non-default
			// offer wins. Example: listed 100, rewarded 120 shows the banner.
			if (rewards.Count > 0 && tmpOffer.isDefaultOffer() == false && (rewards[0].getCount()) > (item.amount)) {
				offer = tmpOffer;
				showBanner = true;
				break;
			}
			
			GameServerState.ReturnInventoryEntityList(rewards);
		}
		
		content.SetActive(showBanner);
	}

	private void Update() {
		if (content.activeSelf && offer != null && offer.PersonalValidTime.isActiveAt(GameServerState.Instance.getTime()) == false) {
			UpdateBanner();
		}
	}
}
