/*
 * Buys one more market listing slot for a diamond price taken from static data. checkValidity and
 * internalProcess both build the price through cost(), so the check and the charge use the same
 * list. Processing removes that cost, credits its sell value to the piggybank and raises the
 * market's size by one. The command adds no JSON fields of its own.
 */
using System.Collections.Generic;

namespace Game.Shared.Command {
    /**
     * Purpose: Player market unlocking a listing slot.
     * */
    public class GameMarketUnlockSlot : UnauthenticatedServerCommand {
        public const int commandCode = 304;

        public GameMarketUnlockSlot(ServerTime when) : base(when) { }

        public GameMarketUnlockSlot() : base() { }

        #region Serializers

        public override int commandType() {
            return GameMarketUnlockSlot.commandCode;
        }

        public override string commandName() {
            return "market_unlock_slot";
        }

        #endregion

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            if (player.getLevel() < GameServerState.Instance.getStaticData().getPlayerStaticState().getMarket().getLevel()) {
                return ValidationCode.INSUFFICIENT_LEVEL;
            }
            if (player.getMarket() == null) {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }
            // Size is capped at marketMaxSlots; at the cap the request fails with
            // INSUFFICIENT_CRAFTING_SLOTS.
            if (player.getMarket().size >= GameServerState.Instance.getStaticData().getPlayerStaticState().marketMaxSlots) {
                return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
            }
            System.Collections.Generic.List<InventoryEntity> cost = this.cost(player);
            // Each cost entry is checked against the inventory separately; with a slot cost of 50
            // diamonds and 40 held, the result is INSUFFICIENT_CURRENCY.
            foreach(InventoryEntity entity in cost) {
                if(player.getInventory().count(entity.getDatabaseID()) < entity.getCount()) {
                    return ValidationCode.INSUFFICIENT_CURRENCY;
                }
            }
            return ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player) {
            return new List<InventoryEntity>() { new InventoryEntity(GameServerStateBase.DiamondsID(), GameServerState.Instance.getStaticData().getPlayerStaticState().marketSlotCost) };
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            System.Collections.Generic.List<InventoryEntity> cost = this.cost(player);
            player.removeItems(PlayerState.InventoryType.Default, cost);
            int coinValue = 0;
            foreach(InventoryEntity entity in cost) {
                // Sums the sell price of what was spent, here the diamonds' sellPrice for the
                // charged count, and adds it to the piggybank under MARKET_ADD_SLOT.
                coinValue += entity.getStaticData().sellPrice((int)entity.getCount());
            }
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.MARKET_ADD_SLOT, coinValue);
            player.getMarket().size++;
        }

        #endregion
    }
}
