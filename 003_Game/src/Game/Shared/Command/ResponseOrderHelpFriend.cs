/*
 * Applies the server's answer to an order-help action, with item, count and price read from JSON.
 * A positive price grants one airship assist ticket and one monthly ticket to the default
 * inventory. It also puts the reward list from GameOrderHelpFriend.rewardList into escrow.
 * Otherwise a positive item and count go straight into escrow. The response has no cost or reward
 * of its own.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command {
/*
	called when a player has helped a puppet (using a ticket or cash),
	when current player's order is complete succesfully
*/
	public class ResponseOrderHelpFriend : ServerCommandResponse {
		public const int commandCode = 1407;
		protected int item;
		protected int count;
		protected int price;

		public ResponseOrderHelpFriend(ServerTime when, int item, int count, int price) : base(when) {
			this.item = item;
			this.count = count;
			this.price = price;
		}

		public ResponseOrderHelpFriend() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "order_help_friend_response";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(STATIC_ID_KEY, item);
			json.add(COUNT_KEY, count);
			json.add(COST_KEY, price);
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			item = json.getInt(STATIC_ID_KEY);
			count = json.getInt(COUNT_KEY);
			price = json.getInt(COST_KEY);
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			return null;
		}

		public override List<InventoryEntity> cost(PlayerState player) {
			return null;
		}

		public override int diamondCost(PlayerState player) {
			return 0;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("boat help reward: used {0} of {1} for ${2} at time: {3}", count, item, price, when.getLong());
			// Price takes precedence: when it is above zero, item and count are not added even if
			// they are set.
			if(price > 0) {
				player.addItem(PlayerStateBase.InventoryType.Default, GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipAssistTicket().getDatabaseID(), 1);
				player.addItem(PlayerStateBase.InventoryType.Default, GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipAssistTicketMonthly().getDatabaseID(), 1);
				// The list built from price and this response is used for escrow and metrics
				// before it goes to ReturnInventoryEntityList, so those uses must stay above that
				// call.
				IList<InventoryEntity> itemsReceived = GameOrderHelpFriend.rewardList(price, this);
				player.addItems(PlayerStateBase.InventoryType.Escrow, itemsReceived);
				additionalMetricsData.addItemList("rewards", itemsReceived);
				GameServerState.ReturnInventoryEntityList(itemsReceived, true);
			} else if ((count > 0) && (item > 0)) {  // code kept for packaged version before downloadable content (need client to send airship assist progress)
				// With count 3 and a positive item id, 3 of that item go to escrow; when price is
				// not positive and either count or item is 0, nothing is added.
				player.addItem(PlayerStateBase.InventoryType.Escrow, item, (long) count);
			}
		}
	}  // public class ResponseOrderHelpFriend
}  // namespace Game.Shared.Command
