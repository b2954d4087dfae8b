/*
 * Sells a count of one item from the default inventory for a coin price carried in the command.
 * The id, count and price are written to JSON. checkValidity limits the count to what the player
 * holds and the price to the range from zero to maxSellPrice. reward turns the price into a single
 * coin entry, and internalProcess credits that reward, feeds the coin total to the piggybank, and
 * then takes the sold items away.
 */
using System.Collections.Generic;

namespace Game.Shared.Command
{
	/// <summary>
	/// Sell something from our inventory
	/// </summary>
	public class GameInventorySell : UnauthenticatedServerCommand
	{
		public const int commandCode = 1121;
		protected int databaseId;
		protected int count;
		protected int price;

		public GameInventorySell(ServerTime when, int databaseId, int count, int price)
			: base(when)
		{
			this.databaseId = databaseId;
			this.count = count;
			this.price = price;
		}

		public GameInventorySell()
			: base()
		{
		}

		public override int commandType()
		{
			return GameInventorySell.commandCode;
		}

		public override string commandName()
		{
			return "inventory_sell";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();
			objectBuilder.add(STATIC_ID_KEY, this.databaseId);
			objectBuilder.add(COUNT_KEY, this.count);
			objectBuilder.add(COST_KEY, this.price);
			return objectBuilder;
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			if (this.count < 1)
			{
				return ServerCommand.ValidationCode.INV_SELL_INVALID_COUNT;
			}

			if (this.count > player.getInventory().count(this.databaseId))
			{
				return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
			}

			// The client's price is only bounded, not required to match: any value from 0 up to
			// maxSellPrice passes.
			if (this.price < 0 || this.price > maxSellPrice(this.databaseId, this.count))
			{
				return ServerCommand.ValidationCode.INV_SELL_INVALID_PRICE;
			}

			return ServerCommand.ValidationCode.SUCCESS;
		}

		/// <summary>
		/// Static sell price of the item for the count, scaled by the inventorySell factor and
		/// truncated toward zero by the int cast; for example a sell price of 100 and a factor of
		/// 0.5 give 50.
		/// </summary>
		public static int maxSellPrice(int databaseId, int count)
		{
			return (int)(GameServerState.Instance.getStaticData().getItemByID(databaseId).sellPrice(count)
					* GameServerState.Instance.getStaticData().getPlayerStaticState().inventorySell);
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			this.databaseId = json.getInt(STATIC_ID_KEY);
			this.count = json.getInt(COUNT_KEY);
			this.price = json.getInt(COST_KEY);
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player)
		{
			// A price of zero yields null rather than an empty list, so internalProcess skips both
			// the coin credit and the piggybank for a free sale.
			if (price == 0)
			{
				return null;
			}

			InventoryEntity returnIe = new InventoryEntity(GameServerStateBase.CoinsID(), price);
			System.Collections.Generic.IList<InventoryEntity> rewardList = GameServerState.GetInventoryEntityList();
			rewardList.Add(returnIe);
			return rewardList;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("inventorySell {0} instances of {1} at time: {2}", this.count, this.databaseId, when.getLong());

			System.Collections.Generic.IList<InventoryEntity> rewardList = reward(player);

			if (rewardList != null)
			{
				// First pass.. add all of our items
				player.addItems(PlayerStateBase.InventoryType.Default, rewardList);
				additionalMetricsData.addItemList("rewards", rewardList);

				int toPiggyBank = 0;
				foreach (InventoryEntity inventoryEntity in rewardList)
				{
					toPiggyBank += ((int)inventoryEntity.getCount());
				}

				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.INVENTORY_SELL, toPiggyBank);
			}

			// Second pass.. take the items
			additionalMetricsData.add(STATIC_ID_KEY, new InventoryEntity(this.databaseId, this.count));
			// Items are removed by adding a negative count of the sold id, after the coins were
			// credited.
			player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(this.databaseId, -this.count));

			GameServerState.ReturnInventoryEntityList(rewardList, true);
		}
	}
}
