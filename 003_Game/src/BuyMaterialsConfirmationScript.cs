/*
 * Builds a purchase confirmation listing the items needed. The three public Init overloads turn a
 * quest's feed-order goals, a recipe's requirements or a server command's cost into OrderEntry
 * rows. All three feed the private Init, which splits the localized text around an {ITEMS} token
 * and creates one grid entry per row. When a row is coins or diamonds and the matching offerwall
 * placement exists, a free-currency widget is shown and ShowFreeCurrency opens that placement.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Game;
using UnityCommon;

using ads;
using Game.Shared;
using Game.Shared.Command;

public class BuyMaterialsConfirmationScript : ConfirmationScript {

	public struct OrderEntry {
		public EntityStatic entity;
		public long count;
	}

	public UILabel buyText_;
	public UIGrid grid;
	public GameObject recipeEntryPrefab;

	public GameObject freeCurrencyWidget;
	public UI2DSprite freeCurrencySprite;
	public UILabel freeCurrencyLabel;

	private List<OrderEntry> items_;
	public List<OrderEntry> Items { get { return items_; } }

	private string freeCurrencyOfferwall;
	
	public override void Init() {
		base.Init();
		args = new ConfirmationEventArgs();
	}

	public void Init(string confirmationText, Quest order) {
		List<OrderEntry> items = new List<OrderEntry>();

		Game.Shared.QuestGoal1 questGoal = order.getStaticQuest().goals;
		Game.Shared.QuestGoalBase goal = null;

		if (questGoal.HasGoals) {
			for (var i = 0; i < questGoal.Count; i++) {
				// Only MONSTER_FEED_ORDER goals become rows. The goal's value is used as the item
				// database ID and its count as the quantity.
				if (questGoal.get(i).eventName.Equals(QuestEventName.MONSTER_FEED_ORDER)) {
					goal = questGoal.get(i);

					EntityStatic item = GameServerState.Instance.getStaticData().getItemByID((int)goal.value);
					items.Add(new OrderEntry() { 
						entity = item, 
						count = goal.count.count
					});
				}
			}
		}

		Init(confirmationText, items);
	}
	
	public void Init(string confirmationText, RecipeStatic recipeStatic) {
		List<OrderEntry> items = new List<OrderEntry>();

		List<InventoryEntity> recipeRequirements = recipeStatic.getRequirements();
		for (int i = 0; i < recipeRequirements.Count; i++) {
			EntityStatic item = recipeRequirements[i].getStaticData();
			items.Add(new OrderEntry() { 
				entity = item, 
				count = recipeRequirements[i].getCount()
			});
		}

		Init(confirmationText, items);
	}

	public void Init(string confirmationText, ServerCommand command) {
		List<OrderEntry> items = new List<OrderEntry>();

		List<InventoryEntity> commandCost = GameServerState.Instance.commandCost(command);
		for (int i = 0; i < commandCost.Count; i++) {
			EntityStatic item = commandCost[i].getStaticData();
			items.Add(new OrderEntry() { 
				entity = item, 
				count = commandCost[i].getCount()
			});
		}

		Init(confirmationText, items);
	}

	private void Init(string confirmationText, List<OrderEntry> items) {
		Init();
		items_ = items;

		confirmationText = SOLVEDEXLocalization.Instance.getString(confirmationText);
		// Reduces any newlines around {ITEMS} to one on each side so the split below finds the
		// token. For example, "Buy?\n\n{ITEMS}Go" becomes "Buy?\n{ITEMS}\nGo" and splits into
		// "Buy?" and "Go".
		Regex regex = new Regex("\n*{ITEMS}\n*");
		confirmationText = regex.Replace(confirmationText, "\n{ITEMS}\n");
		string[] split = confirmationText.Split(new string[] { "\n{ITEMS}\n" }, System.StringSplitOptions.None);

		confirmationText_.text = split[0];

		// Text without the token gives a single piece, so the lower label is left empty.
		if (split.Length > 1) {
			buyText_.text = split[1];
		} else {
			buyText_.text = string.Empty;
		}

		freeCurrencyOfferwall = null;
		for (int i = 0; i < items.Count; ++i) {
			GameObject obj = NGUITools.AddChild(grid.gameObject, recipeEntryPrefab);
			OrderRequirementEntry entry = obj.GetComponent<OrderRequirementEntry>();
			entry.Init(items[i].entity, items[i].count, (items.Count > 1));
			// The entry's collider and the depth increase of 60 keep the rows display-only and
			// drawn above the dialog's own widgets.
			entry.GetComponentInChildren<BoxCollider>().enabled = false;
			foreach (UIWidget widget in entry.GetComponentsInChildren<UIWidget>() ) {
				widget.depth += 60;
			}

			// Use offerwall to buy
			if ((items[i].entity.getDatabaseID() == GameServerStateBase.CoinsID() && UnityAdManager.HasPlacement("offerwall_coins")) 
				|| (items[i].entity.getDatabaseID() == GameServerStateBase.DiamondsID() && UnityAdManager.HasPlacement("offerwall_diamonds"))) {
				EntityStatic entityStatic = items[i].entity;
				freeCurrencyWidget.SetActive(true);
				freeCurrencyLabel.text = SOLVEDEXLocalization.Instance.getString(
					(entityStatic.getDatabaseID() == GameServerStateBase.DiamondsID()) ? "LABEL_EARN_FREE_DIAMONDS" : "LABEL_EARN_FREE_COINS"
				);
				freeCurrencySprite.load(entityStatic.IconRef);
				freeCurrencyOfferwall = entityStatic.getDatabaseID() == GameServerStateBase.CoinsID() ? "offerwall_coins" : "offerwall_diamonds";
			} else if (freeCurrencyOfferwall == null) {
				freeCurrencyWidget.SetActive(false);
			}
		}

		grid.Reposition();
	}

	public void ShowFreeCurrency() {
		// Uses the placement name chosen during Init.
		UnityAdManager.ShowPlacement(freeCurrencyOfferwall, "nopreload", false, true);
	}
}
