/*
 * Buys count units of an item from another user's market slot under its own command code but the
 * same "market_buy" name. The price is exposed as a public property. The space check uses
 * calcRemainingTotalSpace with a client-version branch. Unlike GameMarketBuy, internalProcess
 * itself removes the price in coins from the default inventory.
 */
namespace Game.Shared.Command
{
	public class GameMarketBuy_v2 : global::Game.Shared.Command.UnauthenticatedServerCommand
	{
		public const int commandCode = 324;

		/// <summary>
		/// Readable by any caller but set only here or in subclasses, by the constructor and
		/// fromJson.
		/// </summary>
		public int price
		{
			get;
			protected set;
		}

		protected int slot;
		protected int item;
		protected int count;
		protected string user;        

		public GameMarketBuy_v2(global::Game.Shared.ServerTime when, string user, int slot, int item, int count, int price)
			: base(when)
		{
			this.user = user;
			this.slot = slot;
			this.item = item;
			this.count = count;
			this.price = price;
		}

		public GameMarketBuy_v2()
			: base()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			// Same name as GameMarketBuy, so commandType is the only way to tell the two apart.
			return "market_buy";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder json = base.buildJson();
			json.add(USER_KEY, user);
			json.add(SLOT_KEY, slot);
			json.add(STATIC_ID_KEY, item);
			json.add(COUNT_KEY, count);
			json.add(COST_KEY, price);
			return json;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			user = json.getString(USER_KEY);
			slot = json.getInt(SLOT_KEY);
			item = json.getInt(STATIC_ID_KEY);
			count = json.getInt(COUNT_KEY);
			price = json.getInt(COST_KEY);
		}

		protected override ValidationCode checkValidity(global::Game.PlayerState player)
		{
			//check the requested amounts
			if (count < 1 || price < 0)
				return ValidationCode.UNKNOWN_FAILURE;

			//check player level
			if (player.getLevel() < global::Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel())
				return ValidationCode.INSUFFICIENT_LEVEL;

			//check item level
			EntityStatic buyingEntity = GameServerState.Instance.getStaticData().getItemByID(item);
			// The item is looked up once and reused for both the level check and the space check.
			if (player.getLevel() < buyingEntity.getLevel())
				return ValidationCode.INSUFFICIENT_LEVEL;

			int playerLimit = global::Game.Shared.GameServerStateBase.getPlayerInventoryLimit(player);
			// Clients below version 11895 need room for just one unit; newer ones need room for
			// the whole count. For example, with 3 slots remaining and count 5, the older path
			// passes and the newer one fails.
			if (global::Game.GameServerState.Instance.getClientVersion() < 11895)
			{
				//Excessive storage space check
				if (player.getInventory().calcRemainingTotalSpace(buyingEntity, playerLimit) < 1)
					return ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
			}
			else
			{
				//limit
				if (player.getInventory().calcRemainingTotalSpace(buyingEntity, playerLimit) < count)
					return ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
			}

			//funding
			if (player.getInventory().count(global::Game.Shared.GameServerStateBase.CoinsID()) < price)
				return ValidationCode.INSUFFICIENT_CURRENCY;           

			return ValidationCode.SUCCESS;
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(global::Game.PlayerState player)
		{
			// Grants count units of the item as one entry.
			System.Collections.Generic.IList<InventoryEntity> rewards = global::Game.GameServerState.GetInventoryEntityList();
			rewards.Add(new InventoryEntity(item, count));
			return rewards;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(global::Game.PlayerState player)
		{
			InventoryEntity coinCost = new InventoryEntity(global::Game.Shared.GameServerStateBase.CoinsID(), price);
			System.Collections.Generic.List<InventoryEntity> costs = new System.Collections.Generic.List<InventoryEntity>();
			costs.Add(coinCost);
			return costs;
		}

		public override int diamondCost(global::Game.PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
		{
			global::Game.GameServerState.debugPrintCommand("market buy from player: {0} slot#{1} buying {2} of {3} for $ {4} at time: {5}", user, slot, count, item, price, when.getLong());
			// The price is taken from the default inventory here; validation required a balance of
			// at least the price when it ran.
			InventoryEntity removeCoins = new InventoryEntity(global::Game.Shared.GameServerStateBase.CoinsID(), price);
			player.removeItem(global::Game.Shared.PlayerStateBase.InventoryType.Default, removeCoins);
		}
	}
}
