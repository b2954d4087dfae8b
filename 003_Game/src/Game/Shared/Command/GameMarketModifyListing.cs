/*
 * Lets a player reprice an existing market listing and change its advertise value, using
 * GameMarketSell's JSON keys and price bounds. checkValidity checks, in order, the market level,
 * that a market exists, a cooldown measured from the market's lastModified time, that a listing
 * exists, and the price rules. internalProcess then writes the new values into the stored listing
 * and stamps lastModified with this command's time, which starts the next cooldown.
 */
namespace Game.Shared.Command {
    /**
     * Purpose: Allows players to modify their listings.
     * */
    public class GameMarketModifyListing : UnauthenticatedServerCommand {
        public const int commandCode = 307;

        protected int slot;
        protected int price;
        protected int advertise;

        public GameMarketModifyListing(ServerTime when, int slot, int price, int advertise) : base(when) {
            this.slot = slot;
            this.price = price;
            this.advertise = advertise;
        }

        public GameMarketModifyListing() : base() { }

        #region Serializers

        public override int commandType() {
            return GameMarketModifyListing.commandCode;
        }

        public override string commandName() {
            return "market_modify_listing";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(GameMarketSell.SLOT_KEY, this.slot);
            json.add(GameMarketSell.COST_KEY, this.price);
            json.add(GameMarketSell.ADVERTISE_KEY, this.advertise);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.slot = json.getInt(GameMarketSell.SLOT_KEY);
            this.price = json.getInt(GameMarketSell.COST_KEY);
            // A payload without the advertise key deserializes with advertise 0 instead of failing
            // in getInt.
            if(json.containsKey(GameMarketSell.ADVERTISE_KEY)) {
                this.advertise = json.getInt(GameMarketSell.ADVERTISE_KEY);
            } else { this.advertise = 0; }
        }

        #endregion

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            if(player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }
            Market.PlayerMarket market = player.getMarket();
            if(market == null) {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }
            // The listing is looked up here but used only after the cooldown check, so within the
            // cooldown even a missing or sold slot returns TIMER_DELAYED rather than
            // NO_ITEMS_FOUND.
            Market.MarketListing listing = market.listings.ContainsKey(slot) ? market.listings[slot] : null;
            // The seconds elapsed from lastModified to this command's time must reach
            // marketModifyTimer. With a 60 s timer, a change 45 s after the last one is refused.
            if(player.getMarket().lastModified.elapsedSeconds(this.when) < GameServerState.Instance.getStaticData().getPlayerStaticState().marketModifyTimer) {
                return ValidationCode.TIMER_DELAYED;
            }
            // A slot already present in soldItems counts as having nothing to modify, even if its
            // listing entry is still there.
            if(listing == null || market.soldItems.ContainsKey(slot)) {
                return ValidationCode.NO_ITEMS_FOUND;
            }
            // A price can only stay the same or go down: a listing at 100 accepts 80 or 100 but
            // rejects 120.
            if (this.price > listing.price) {
                return ValidationCode.INV_SELL_INVALID_PRICE;
            }
            // The new price must also fall inside the band GameMarketSell enforces, computed from
            // this listing's own item and count.
            if (this.price > GameMarketSell.maxPrice(listing.itemId, listing.count) ||
                this.price < GameMarketSell.minPrice(listing.itemId, listing.count)) {
                    return ValidationCode.INV_SELL_INVALID_PRICE;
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
            // Indexes the slot with no presence check, relying on checkValidity having found a
            // listing there; the listing object is then changed in place.
            Market.MarketListing listing = player.getMarket().listings[this.slot];
            listing.price = this.price;
            listing.advertise = this.advertise;

            player.getMarket().lastModified = when;
            // The same listing object is removed and re-added under the same slot; removing it
            // first means Add does not meet an existing key.
            player.getMarket().listings.Remove(this.slot);
            player.getMarket().listings.Add(this.slot, listing);
        }

        #endregion
    }
}
