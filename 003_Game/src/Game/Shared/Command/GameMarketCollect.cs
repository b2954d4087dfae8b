/*
 * Collects the coins earned by a sold listing in the player's own market slot. checkValidity walks
 * a chain of checks: market level, market present, slot in range, listing present and sold.
 * internalProcess fires the MARKET_AD_SELL quest event, clears the slot from both listings and
 * soldItems, and credits the listing price in coins.
 */
namespace Game.Shared.Command
{
    public class GameMarketCollect : global::Game.Shared.Command.UnauthenticatedServerCommand
    {
        public const int commandCode = 303;

        protected int slot;

        public GameMarketCollect(global::Game.Shared.ServerTime when, int slot)
            : base(when)
        {
            this.slot = slot;
        }

        public GameMarketCollect()
            : base()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "market_collect";
        }

        public override javax.json.JsonObjectBuilder buildJson()
        {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(SLOT_KEY, slot);            
            return json;
        }

        public override void fromJson(javax.json.JsonObject json)
        {
            base.fromJson(json);
            slot = json.getInt(SLOT_KEY);            
        }

        protected override ValidationCode checkValidity(global::Game.PlayerState player)
        {
            //check player level
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel())
                return ValidationCode.INSUFFICIENT_LEVEL;

            // make sure the player has a market
            if (player.getMarket() == null)
                return ValidationCode.REQUIREMENTS_NOT_MET;

            // make sure the slot is reachable
            if (slot < 0 || slot >= player.getMarket().size)
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;

            //Check if the slot is active
            if (player.getMarket().listings.ContainsKey(slot) == false)
                return ValidationCode.QUEST_INACTIVE;

            //Check if the item of the slot has been sold
            if (player.getMarket().soldItems.ContainsKey(slot) == false)
                return ValidationCode.QUEST_INCOMPLETE;

            return ValidationCode.SUCCESS;
        }

        public override System.Collections.Generic.IList<InventoryEntity> reward(global::Game.PlayerState player)
        {
            // The reward is the listing's price in coins, or null when the slot has no listing.
            if (player.getMarket().listings.ContainsKey(slot))
            {
                System.Collections.Generic.IList<InventoryEntity> rewards = global::Game.GameServerState.GetInventoryEntityList();
                int amount = player.getMarket().listings[slot].price;
                InventoryEntity reward = new InventoryEntity(global::Game.Shared.GameServerStateBase.CoinsID(), amount);
                rewards.Add(reward);
                return rewards;
            }
            else
                return null;
        }

        public override System.Collections.Generic.List<InventoryEntity> cost(global::Game.PlayerState player)
        {
            return null;
        }

        public override int diamondCost(global::Game.PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
        {
			global::Game.GameServerState.debugPrintCommand("market slot#{0} collecting at time:{1}", slot, when.getLong());

			// The price, item id and count are read before the listing is removed below, which is
			// why these reads come first.
			int amount = player.getMarket().listings[slot].price;

			InventoryEntity collect = new InventoryEntity(global::Game.Shared.GameServerStateBase.CoinsID(), amount);

			QuestEvent questEvent = new QuestEvent(QuestEventName.MARKET_AD_SELL, player.getMarket().listings[slot].itemId);
			// The event carries the item id and the number of units that were listed.
			questEvent.setCount(player.getMarket().listings[slot].count);

			global::Game.GameServerState.Instance.getQuestManager().triggerEvent(player, when, questEvent);

			// remove sell offer from list as soon as it is complete
			player.getMarket().listings.Remove(slot);
			player.getMarket().soldItems.Remove(slot);

			// update player's coins
			player.addItem(global::Game.Shared.PlayerStateBase.InventoryType.Default, collect);
			// The coins are credited after the slot is cleared and recorded in the metrics under
			// STATIC_ID_KEY.
			additionalMetricsData.add(STATIC_ID_KEY, collect);
        }
    }
}
