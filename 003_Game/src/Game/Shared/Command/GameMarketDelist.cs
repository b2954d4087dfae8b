
/*
 * Handles a player's request to take back an item they have listed on the market, carrying the
 * user id and the market slot. The user and slot are written to JSON on top of the base command
 * fields and read back from it. checkValidity sets the conditions: player level, an unsold listing
 * in that slot, the market modify timer, a matching user, room in the inventory and enough coins.
 * cost charges coins based on the listing's price, and reward gives back the listed item in its
 * listed count. Both index the slot directly, so the slot must exist, as checkValidity checks.
 */
namespace Game.Shared.Command
{

	public class GameMarketDelist : global::Game.Shared.Command.UnauthenticatedServerCommand
	{
		public const int commandCode = 305;

		protected string user;
		protected int slot;

		public GameMarketDelist(global::Game.Shared.ServerTime when, string user, int slot)
			: base(when)
		{
			this.user = user;
			this.slot = slot;
		}

		public GameMarketDelist()
			: base()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "market_delist";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder json = base.buildJson();
			// These keys must match the ones fromJson reads, so that a round trip restores the
			// same user and slot.
			json.add(USER_KEY, user);
			json.add(SLOT_KEY, slot);
			return json;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			user = json.getString(USER_KEY);
			slot = json.getInt(SLOT_KEY);
		}

		protected override ValidationCode checkValidity(global::Game.PlayerState player)
		{
			//check player level
			if (player.getLevel() < global::Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel())
				return ValidationCode.INSUFFICIENT_LEVEL;

			// An empty slot and an already sold listing both give the same failure code.
			if (!player.getMarket().listings.ContainsKey(slot) || player.getMarket().isSold(slot))
				return ValidationCode.UNKNOWN_FAILURE;
			Market.MarketListing listing = player.getMarket().listings[slot];

			//check for time limits
			if (player.getMarket().lastModified.elapsedSeconds(@when) < global::Game.GameServerState.Instance.getStaticData().getPlayerStaticState().marketModifyTimer)
				return ValidationCode.TIMER_DELAYED;

			if (!user.Equals(player.getUserId()))
				return ValidationCode.UNKNOWN_FAILURE;

			// Space needed to take the item back; under the newer static data, spaces the
			// inventory already requires are added before the total is compared with the limit.
			int requiredCapacity = player.getInventory().calcInventoryRequired(listing.itemId, listing.count);
			if (GameServerState.Instance.getStaticDataVersion() > 11722)
			{
				requiredCapacity += player.getInventory().getRequiredSpaces();
			}

			if (requiredCapacity > GameServerStateBase.getPlayerInventoryLimit(player))
			{
				return ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
			}

			// Uses the same buyback value that cost charges, so the check passes only if the
			// charge can be paid.
			if (player.getInventory().count(global::Game.Shared.GameServerStateBase.CoinsID()) < buybackCoinCost(player.getMarket().listings[slot]))
			{
				return ValidationCode.INSUFFICIENT_CURRENCY;
			}


			return ValidationCode.SUCCESS;
		}

		public override System.Collections.Generic.IList<InventoryEntity> reward(global::Game.PlayerState player)
		{
			Market.MarketListing listing = player.getMarket().listings[slot];
			System.Collections.Generic.IList<InventoryEntity> rewards = global::Game.GameServerState.GetInventoryEntityList();
			rewards.Add(new InventoryEntity(listing.itemId, listing.count));
			return rewards;
		}

		/// <summary>
		/// The buyback price is the listing price scaled by the static delist percentage.
		/// </summary>
		public static long buybackCoinCost(Market.MarketListing listing)
		{
			return GameServerState.Instance.getStaticData().getPlayerStaticState().multiplyMarketDelistPercent(listing.price);
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(global::Game.PlayerState player)
		{
			Market.MarketListing listing = player.getMarket().listings[slot];
			return new System.Collections.Generic.List<InventoryEntity>() { new InventoryEntity(global::Game.Shared.GameServerStateBase.CoinsID(), buybackCoinCost(listing)) };
		}

		public override void internalProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
		{
			global::Game.GameServerState.debugPrintCommand("market delist from player: {0} slot#{1} at time: {2}", user, slot, when.getLong());
		}
	}
}
