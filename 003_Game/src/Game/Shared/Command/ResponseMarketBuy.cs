/*
 * Two server responses settle a market purchase on the buyer's side. ResponseMarketBuy takes the
 * stated coin price from the default inventory and adds the bought items there.
 * ResponseMarketBuy_v2 carries no price and puts the items in the escrow inventory instead. Both
 * use the command name "market_buy_response" with different command codes, and both skip every
 * inventory change unless the item id and count are positive.
 */
namespace Game.Shared.Command {
    /**
     * Purpose: Response from trying to buy resources from a market
     * */
    public class ResponseMarketBuy : ServerCommandResponse {
        public const int commandCode = 302;

        public ResponseMarketBuy(int item, int count, int price, ServerTime when) : base(when) {
            this.item = item;
            this.count = count;
            this.price = price;
        }

        public ResponseMarketBuy() : base() { }

        #region Serializers

        public override int commandType() {
            return ResponseMarketBuy.commandCode;
        }

        public override string commandName() {
            return "market_buy_response";
        }

        /// <summary>
        /// Public getters with private setters, so the values come only from the constructor or
        /// fromJson.
        /// </summary>
        public int item { get; private set; }
        public int count { get; private set; }
        public int price { get; private set; }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(STATIC_ID_KEY, this.item);
            json.add(COUNT_KEY, this.count);
            json.add(COST_KEY, this.price);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.item = json.getInt(STATIC_ID_KEY);
            this.count = json.getInt(COUNT_KEY);
            this.price = json.getInt(COST_KEY);
        }

        #endregion

        #region Server Reward

        public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override System.Collections.Generic.List<InventoryEntity> cost(PlayerState player) {
            return null;
        }

        public override int diamondCost(PlayerState player) {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            GameServerState.debugPrintCommand("market reward {0} of {1} for $ {2} at time: {3}",
                this.count, this.item, this.price, this.when.getLong());

            // If the count or the item id is 0 or below, the inventory is left untouched, coins
            // included.
            if (this.count > 0 && this.item > 0) {
                InventoryEntity entity = new InventoryEntity(this.item, this.count);
                InventoryEntity cost = new InventoryEntity(GameServerStateBase.CoinsID(), this.price);
                // Coins are removed before the items are added, both in the Default inventory. For
                // example, count 5 of item 12 at price 40 takes 40 coins and gives 5 of item 12.
                player.removeItem(PlayerState.InventoryType.Default, cost);
                player.addItem(PlayerState.InventoryType.Default, entity);
                additionalMetricsData.add(COST_KEY, cost);
                additionalMetricsData.add(STATIC_ID_KEY, entity);
            }
        }

        #endregion
    }

    /// <summary>
    /// Purchase response without a price: the items go to escrow instead of the default inventory,
    /// and this class moves no coins.
    /// </summary>
    public class ResponseMarketBuy_v2 : ServerCommandResponse {
        public const int commandCode = 325;

        public ResponseMarketBuy_v2(int item, int count, ServerTime when) : base(when) {
            this.item = item;
            this.count = count;
        }

        public ResponseMarketBuy_v2() : base() { }

        #region Serializers

        public override int commandType() {
            return ResponseMarketBuy_v2.commandCode;
        }

        public override string commandName() {
            // Shares its name with ResponseMarketBuy; only commandType, 325 against 302, tells the
            // two apart.
            return "market_buy_response";
        }

        public int item { get; private set; }
        public int count { get; private set; }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(STATIC_ID_KEY, this.item);
            json.add(COUNT_KEY, this.count);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.item = json.getInt(STATIC_ID_KEY);
            this.count = json.getInt(COUNT_KEY);
        }

        #endregion

        #region Server Reward

        public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override System.Collections.Generic.List<InventoryEntity> cost(PlayerState player) {
            return null;
        }

        public override int diamondCost(PlayerState player) {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            GameServerState.debugPrintCommand("market reward {0} of {1} at time: {2}",
                this.count, this.item, this.when.getLong());

            if (this.count > 0 && this.item > 0) {
                InventoryEntity entity = new InventoryEntity(this.item, this.count);
                // Items go to InventoryType.Escrow, not Default, and no coins are taken here.
                player.addItem(PlayerState.InventoryType.Escrow, entity);
                additionalMetricsData.add(STATIC_ID_KEY, entity);
            }
        }

        #endregion
    }
}
