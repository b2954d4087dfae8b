/*
 * Removes one of the player's own market listings by slot. Validation requires the market level,
 * an existing market, a slot inside the unlocked size and an entry in listings at that slot.
 * Processing deletes that entry and does nothing else.
 */
namespace Game.Shared.Command {
    /**
     * Purpose: Allows players to remove their listings.
     * */
    public class GameMarketTrash : UnauthenticatedServerCommand {
        public const int commandCode = 308;

        protected int slot;
        
        public GameMarketTrash(ServerTime when, int slot) : base(when) {
            this.slot = slot;
        }

        public GameMarketTrash() : base() { }

        #region Serializers

        public override int commandType() {
            return GameMarketTrash.commandCode;
        }

        public override string commandName() {
            return "market_trash";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(SLOT_KEY, this.slot);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.slot = json.getInt(SLOT_KEY);
        }

        #endregion

        #region Server Validation and Reward

        /// <summary>
        /// Unlike GameMarketModifyListing, no cooldown and no soldItems check apply here.
        /// </summary>
        protected override ValidationCode checkValidity(PlayerState player) {
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }
            if (player.getMarket() == null) {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }
            // Uses the same 0 to size - 1 range as GameMarketSell, with the same
            // INSUFFICIENT_CRAFTING_SLOTS code for a slot outside it.
            if (this.slot < 0 || this.slot >= player.getMarket().size) {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }
            // An in-range slot with no listing is rejected, so once validation has passed, the
            // Remove in internalProcess targets a slot that holds a listing.
            if (!player.getMarket().listings.ContainsKey(this.slot)) {
                return ValidationCode.REQUIREMENTS_NOT_MET;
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
            player.getMarket().listings.Remove(this.slot);
        }

        #endregion
    }
}
