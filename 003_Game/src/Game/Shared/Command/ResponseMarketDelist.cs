/*
 * Response for delisting a listing, carrying an item id, a count and a price. When the item and
 * count are positive, processing removes the price in coins from the default inventory, adds the
 * items there and records both in metrics, the same steps ResponseMarketBuy takes.
 */
namespace Game.Shared.Command {
    /**
     * Purpose: Response for the player delisting their own listing.
     * */
    public class ResponseMarketDelist : ServerCommandResponse {
        public const int commandCode = 306;

        protected int item;
        protected int count;
        /// <summary>
        /// Number of coins removed in internalProcess; a value of 0 moves the items without
        /// changing coins.
        /// </summary>
        protected int price;

        public ResponseMarketDelist(ServerTime when, int item, int count, int price) : base(when) {
            this.item = item;
            this.count = count;
            this.price = price;
        }

        public ResponseMarketDelist() : base() { }

        #region Serializers

        public override int commandType() {
            return ResponseMarketDelist.commandCode;
        }

        public override string commandName() {
            return "market_delist_response";
        }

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
            // All three keys are required: getInt is called with no presence check.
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
            // A non-positive item or count skips both the coin removal and the item addition.
            if (this.count > 0 && this.item > 0) {
                InventoryEntity entity = new InventoryEntity(this.item, this.count);
                InventoryEntity cost = new InventoryEntity(GameServerStateBase.CoinsID(), this.price);
                // For example, item 7, count 3, price 0 adds 3 of item 7 and takes nothing; with
                // price 20 it also takes 20 coins.
                player.removeItem(PlayerState.InventoryType.Default, cost);
                player.addItem(PlayerState.InventoryType.Default, entity);
                additionalMetricsData.add(COST_KEY, cost);
                additionalMetricsData.add(STATIC_ID_KEY, entity);
            }
        }

        #endregion
    }
}
