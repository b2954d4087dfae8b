/*
 * Shows a discount tag for an entity purchase. DisplayOffer prices the buy command and turns the
 * offer's gold or diamond modifier into a percentage. It hides the tag when that percentage is
 * zero or the personal offer has ended. Tick, called from outside, then counts down the time left
 * and raises OfferStatusChanged once it runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Util;
using Game;

public class GameEntitySaleTag : MonoBehaviour
{
	public delegate void OfferStatusChangedDelegate();
	public event OfferStatusChangedDelegate OfferStatusChanged;

	public UILabel saleLabel;
	public UILabel timerLabel;

	private GameEntityBuy command;
	private Offer offer;

	public void DisplayOffer(GameEntityBuy command, Offer offer)
	{
		this.command = command;
		this.offer = offer;

		List<InventoryEntity> costs = command.costWithStorage(GameServerState.Instance.getActivePlayer(), false);

		// With no cost there is nothing to discount, so the tag's visibility and labels stay as
		// they were.
		if (costs.Count == 0) { return; }

		InventoryEntity firstCost = costs[0];

		// Stays 100 when the first cost is neither coins nor diamonds. With coins, if the offer
		// maps a price of 100 to 70, the tag reads 30.
		float finalPricePercentage = 100f;

		if (firstCost.staticData == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins())
		{
			finalPricePercentage = (100 - offer.applyModGoldDown(100));
		}
		else if (firstCost.staticData == GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds())
		{
			finalPricePercentage = (100 - offer.applyModDiamondDown(100));
		}

		// Making sure not to display 0% or expired offers
		if (finalPricePercentage == 0 || (offer.PersonalValidTime != null && GameServerState.Instance.getTime().elapsedSeconds(offer.PersonalValidTime.endTime()) <= 0))
		{
			this.gameObject.SetActive(false);
			return;
		}
		else
		{
			this.gameObject.SetActive(true);
		}
			
		string labelText = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ENTITY_SALE_AMOUNT");
		labelText = System.Text.RegularExpressions.Regex.Replace(labelText, "{PERCENT_VALUE}", finalPricePercentage.ToString());

		saleLabel.text = labelText;
	}

	public void Tick()
	{
		if (offer != null && offer.PersonalValidTime != null)
		{
			long timeLeft = GameServerState.Instance.getTime().elapsedSeconds(offer.PersonalValidTime.endTime());
			if (timeLeft < 0)
			{
				if (OfferStatusChanged != null)
				{
					OfferStatusChanged();
				}

				gameObject.SetActive(false);
				return;
			}
			
			timerLabel.text = Utils.FormatTimeHours(timeLeft);
		}
	}
}
