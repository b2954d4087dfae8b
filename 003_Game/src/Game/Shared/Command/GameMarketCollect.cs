namespace Game.Shared.Command
{
    public class GameMarketCollect : global::Game.Shared.Command.UnauthenticatedServerCommand
    {
        public const int commandCode = 303;

        protected int slot;

        public GameMarketCollect(global::Game.Shared.Command.ServerTime when, int slot)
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

        protected override ValidationCode checkValidity(global::PlayerState player)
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

        public override System.Collections.Generic.IList<InventoryEntity> reward(global::PlayerState player)
        {
            if (player.getMarket().listings.ContainsKey(slot))
            {
                System.Collections.Generic.IList<InventoryEntity> rewards = global::GameServerState.GetInventoryEntityList();
                int amount = player.getMarket().listings[slot].price;
                InventoryEntity reward = new InventoryEntity(global::GameServerStateBase.CoinsID(), amount);
                rewards.Add(reward);
                return rewards;
            }
            else
                return null;
        }

        public override System.Collections.Generic.List<InventoryEntity> cost(global::PlayerState player)
        {
            return null;
        }

        public override int diamondCost(global::PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(global::PlayerState player, MetricsData additionalMetricsData)
        {
			global::GameServerState.debugPrintCommand("market slot#{0} collecting at time:{1}", slot, when.getLong());

			int amount = player.getMarket().listings[slot].price;

			InventoryEntity collect = new InventoryEntity(global::GameServerStateBase.CoinsID(), amount);

			QuestEvent questEvent = new QuestEvent(QuestEventName.MARKET_AD_SELL, player.getMarket().listings[slot].itemId);
			questEvent.setCount(player.getMarket().listings[slot].count);

			global::GameServerState.Instance.getQuestManager().triggerEvent(player, when, questEvent);

			// remove sell offer from list as soon as it is complete
			player.getMarket().listings.Remove(slot);
			player.getMarket().soldItems.Remove(slot);

			// update player's coins
			player.addItem(global::PlayerStateBase.InventoryType.Default, collect);
			additionalMetricsData.add(STATIC_ID_KEY, collect);
        }
    }
}
