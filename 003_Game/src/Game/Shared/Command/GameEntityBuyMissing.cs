/*
 * Obsolete command that pays diamonds for the items an entity still requires. The diamond price is
 * the offer-reduced dumbDiamondCost, and validation checks only the diamond balance. Processing
 * swaps that many diamonds for the list from dumbMissingItems. Only the static id and island id
 * are serialized.
 */
using System;
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command {
	[Obsolete("User GameDiamondsBuyMissing instead.")]
	public class GameEntityBuyMissing : UnauthenticatedServerCommand {
		public const int commandCode = 1108;
		protected int databaseId;
		protected int islandId;
		protected int gridId;
		protected int x;
		protected int y;
		protected bool flip;

		public GameEntityBuyMissing(ServerTime when, int databaseId, int islandId) : base(when) {
			this.databaseId = databaseId;
			this.islandId = islandId;
		}

		public GameEntityBuyMissing() {
		}

		public override int commandType() {
			return (GameEntityBuyMissing.commandCode);
		}

		public override string commandName() {
			return ("entity_buy_missing");
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder builder = base.buildJson();
			builder.add(ServerEntityCommand.STATIC_ID_KEY, databaseId);
			builder.add(ServerEntityCommand.ISLAND_ID_KEY, islandId);
			return (builder);
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			databaseId = json.getInt(ServerEntityCommand.STATIC_ID_KEY);
			islandId = json.getInt(ServerEntityCommand.ISLAND_ID_KEY);
		}

		/// <summary>
		/// Applies the offer's diamond reduction to the entity's full diamond price from
		/// dumbDiamondCost.
		/// </summary>
		public static int offerDiamondCost(PlayerState player, EntityStatic entity, Offer offer) {
			int cost = GameDiamondsBuyMissing.dumbDiamondCost(player, entity);
			return offer.applyModDiamondDown(cost);
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			var entity = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			int cost = offerDiamondCost(player, entity, offer);
			// The balance is the player's diamond count; a balance equal to the cost passes.
			long balance = player.getInventory().count(GameServerStateBase.DiamondsID());
			if (balance < cost) {
				return (ValidationCode.INSUFFICIENT_CURRENCY);
			}

			return (ValidationCode.SUCCESS);
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			return null;
		}

		/// <summary>
		/// The price is not exposed through cost or diamondCost; internalProcess removes the
		/// diamonds directly.
		/// </summary>
		public override List<InventoryEntity> cost(PlayerState player) {
			return null;
		}

		public override int diamondCost(PlayerState player) {
			return 0;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("entity staticId:{0} requirements being bought at time: {1}",
					databaseId, when.getLong());
			var entity = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			int cost = offerDiamondCost(player, entity, offer);
			var payCost = new InventoryEntity(GameServerStateBase.DiamondsID(), cost);
			// The missing list is gathered before the diamonds are removed, while the inventory is
			// still as it was when validated.
			var missing = WrappedServerCommand.dumbMissingItems(this, player, databaseId, islandId);
			player.removeItem(PlayerStateBase.InventoryType.Default, payCost);
			player.addItems(PlayerStateBase.InventoryType.Default, missing);

			additionalMetricsData.addItemList("items", missing);
			additionalMetricsData.add(COST_KEY, payCost);
			additionalMetricsData.add(INSTANCE_ID_KEY, entity);
		}
	}
}
