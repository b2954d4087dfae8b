/*
 * Puts a quantity of one item up for sale in a chosen market slot. checkValidity requires the
 * market level, an existing market, a slot index inside the unlocked size with no listing, enough
 * of the item in inventory, a price inside a band derived from the item's coin value, and a count
 * within configured stack limits. internalProcess then creates the listing, takes the items from
 * the default inventory, raises the MARKET_AD_CREATE quest event and records the item in metrics.
 * GameMarketModifyListing also uses the static price helpers.
 */
using System;

namespace Game.Shared.Command {
    /**
     * Purpose: Player market selling a quantity of an item for a given price.
     * */
    public class GameMarketSell : UnauthenticatedServerCommand {
        public const int commandCode = 300;

        protected int slot;
        protected int item;
        protected int count;
        protected int price;
        /// <summary>
        /// Stored on the listing as given; fromJson treats it as optional and defaults it to 0.
        /// </summary>
        protected int advertise;

        public GameMarketSell(ServerTime when, int slot, int item, int count, int price, int advertise) : base(when) {
            this.slot = slot;
            this.item = item;
            this.count = count;
            this.price = price;
            this.advertise = advertise;
        }

        public GameMarketSell() : base() { }

        #region Serializers

        public override int commandType() {
            return GameMarketSell.commandCode;
        }

        public override string commandName() {
            return "market_sell";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(SLOT_KEY, this.slot);
            json.add(STATIC_ID_KEY, this.item);
            json.add(COUNT_KEY, this.count);
            json.add(COST_KEY, this.price);
            json.add(ADVERTISE_KEY, this.advertise);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.slot = json.getInt(SLOT_KEY);
            this.item = json.getInt(STATIC_ID_KEY);
            this.count = json.getInt(COUNT_KEY);
            this.price = json.getInt(COST_KEY);
            if (json.containsKey(ADVERTISE_KEY)) {
                this.advertise = json.getInt(ADVERTISE_KEY);
            } else { this.advertise = 0; }
        }

        #endregion

        /// <summary>
        /// The reference price is the item's calculated coin value times the count, kept as a
        /// double so the band factors apply before any rounding. For example, a value of 2.5 for 10
        /// items gives 25.
        /// </summary>
        public static double defaultPrice(int item, int count) {
            EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(item);
            return entity.getCalculatedCoinValue() * count;
        }

        public static int minPrice(int item, int count) {
            // Rounds up after scaling. With a default of 25 and a factor of 0.5 the floor is
            // ceil(12.5) = 13.
            return (int)Math.Ceiling(defaultPrice(item, count) * GameServerState.Instance.getStaticData().getPlayerStaticState().marketMinPrice);
        }

        public static int maxPrice(int item, int count) {
            // Also rounded up, so the limit is never below the exact scaled value; a default of 25
            // with a factor of 2 gives 50.
            return (int)Math.Ceiling(defaultPrice(item, count) * GameServerState.Instance.getStaticData().getPlayerStaticState().marketMaxPrice);
        }

        public static int minQuantity() {
            return GameServerState.Instance.getStaticData().getPlayerStaticState().marketMinStackSize;
        }
        public static int maxQuantity() {
            return GameServerState.Instance.getStaticData().getPlayerStaticState().marketMaxStackSize;
        }

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }
            if(player.getMarket() == null) {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }
            // Slots are numbered 0 to size - 1, so only unlocked slots accept a listing.
            if(this.slot < 0 || this.slot >= player.getMarket().size) {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }
            if(player.getMarket().listings.ContainsKey(this.slot)) {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }
            // Too few items, a price below the band and a price above it all return
            // INSUFFICIENT_CURRENCY, so the code alone does not show which rule failed.
            if(player.getInventory().count(this.item) < this.count) {
                return ValidationCode.INSUFFICIENT_CURRENCY;
            }
            if(this.price < GameMarketSell.minPrice(this.item, this.count)) {
                return ValidationCode.INSUFFICIENT_CURRENCY;
            }
            if(this.price > GameMarketSell.maxPrice(this.item, this.count)) {
                return ValidationCode.INSUFFICIENT_CURRENCY;
            }
            // Stack size is checked last, after the price band, even though the band is computed
            // from this same count.
            if(this.count < GameMarketSell.minQuantity() || this.count > GameMarketSell.maxQuantity()) {
                return ValidationCode.INV_SELL_INVALID_COUNT;
            }

            return ValidationCode.SUCCESS;
        }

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
            GameServerState.debugPrintCommand("market slot#{0}" + this.slot + " selling {1}" + this.count + " of {2}" + this.item + " for ${3}" + this.price + " at time: {4}",
                this.slot, this.count, this.item, this.price, this.when.getLong());

            // The listing records the item and count directly, and the same call takes the
            // matching items from the default inventory, so the stock moves from inventory into
            // the market slot.
            Market.MarketListing listing = new Market.MarketListing(this.slot, this.item, this.count, this.price, this.advertise);
            InventoryEntity entity = new InventoryEntity(this.item, this.count);
            player.getMarket().listings.Add(this.slot, listing);
            player.removeItem(PlayerState.InventoryType.Default, entity);
            // The quest event carries a value of 0L; only the event name marks that an ad was
            // created.
            GameServerState.Instance.getQuestManager().triggerEvent(player, this.when, new QuestEvent[] { new QuestEvent(QuestEventName.MARKET_AD_CREATE, 0L) });
            additionalMetricsData.add(STATIC_ID_KEY, entity);
        }

        #endregion
    }
}
