/*
 * Buys with diamonds the items a player lacks for an island's teleport cost, using the static
 * helpers of GameTeleportPrep. checkValidity compares the diamonds held with the price.
 * internalProcess takes the diamonds, grants exactly the missing items and logs them together with
 * the island's fee. No monster is passed, which works because GameTeleportPrep derives this cost
 * from the island and the offer alone.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
	[Obsolete("User GameDiamondsBuyMissing instead.")]
	public class GameTeleportPrepBuyMissing : ServerEntityCommand {
		public const int commandCode = 1212;

		/// <summary>
		/// Destination island whose teleport cost is being completed.
		/// </summary>
		protected int islandId;

		public GameTeleportPrepBuyMissing(ServerTime when, int instanceId, int islandId) : base(when, instanceId) {
			this.islandId = islandId;
		}

		public GameTeleportPrepBuyMissing() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override String commandName() {
			return "teleport_prep_buy_missing";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(ISLAND_ID_KEY, islandId);
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			islandId = json.getInt(ISLAND_ID_KEY);
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			WorldEntity monster = null;
			// For example, a price of 40 fails with 35 diamonds held and passes with 40.
			int diamondCost = GameTeleportPrep.teleportPrepDiamondCost(player, monster, islandId, this);
			long diamonds = player.getInventory().count(GameServerStateBase.DiamondsID());
			
			if (diamonds < diamondCost)
			{
				return ValidationCode.INSUFFICIENT_CURRENCY;
			}

			return ValidationCode.SUCCESS;
		}

		public override List<InventoryEntity> cost(PlayerState player) {
			WorldEntity monster = null;
			int diamondCost = GameTeleportPrep.teleportPrepDiamondCost(player, monster, islandId, this);
			// A single diamond entry covers the whole price.
			InventoryEntity cost = new InventoryEntity(GameServerStateBase.DiamondsID(), diamondCost);
			return new List<InventoryEntity> {cost};
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameTeleportPrepBuyMissing command = this;
			GameServerState.debugPrintCommand("entity #{0} teleport requirements for island#{1} being bought at time: {2}", command.instanceId, command.islandId, command.when.getLong());
			
			WorldEntity ancientSwamp = null;
			// The price and the missing list are both computed before any inventory change;
			// removing the diamonds first would change the shortfall whenever diamonds are part of
			// the teleport cost.
			int diamondCost = GameTeleportPrep.teleportPrepDiamondCost(player, ancientSwamp, islandId, command);
			InventoryEntity cost = new InventoryEntity(GameServerStateBase.DiamondsID(), diamondCost);
			List<InventoryEntity> missingItems = GameTeleportPrep.missingTeleportPrepItems(player, ancientSwamp, islandId, command);

			player.removeItem(PlayerStateBase.InventoryType.Default, cost);
			player.addItems(PlayerStateBase.InventoryType.Default, missingItems);

			additionalMetricsData.addItemList("items", missingItems);
			additionalMetricsData.add(COST_KEY, cost);
			additionalMetricsData.addItemList("island_fee", GameTeleportPrep.costTeleportPrep(ancientSwamp, islandId, command));
		}

	}
}
