/*
 * Deprecated command that spends diamonds to get every item a recipe still lacks, with the recipe
 * looked up from instanceId. checkValidity, cost, diamondCost and internalProcess each work out
 * the price again through GameDiamondsBuyMissing.offerDiamondCost with the current offer. They
 * agree as long as the player's inventory does not change between the calls. internalProcess then
 * takes the diamonds and adds the items from WrappedServerCommand.dumbMissingItems.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{

    /// <summary>
    /// Marked obsolete, so any code that still builds this command gets a compiler warning that
    /// points to GameDiamondsBuyMissing.
    /// </summary>
    [System.Obsolete("Use GameDiamondsBuyMissing instead.")]
    public class GameCraftBuyMissing : ServerEntityCommand
    {
        public const int commandCode = 1604;

        public GameCraftBuyMissing(ServerTime when, int instanceId)
            : base(when, instanceId)
        {
        }

        public GameCraftBuyMissing()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "craft_buy_missing";
        }

        /// <summary>
        /// Only the diamond balance is checked: a price of 30 against 25 held diamonds fails with
        /// INSUFFICIENT_CURRENCY, while 30 against 30 passes.
        /// </summary>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(instanceId);
            int diamondCost = GameDiamondsBuyMissing.offerDiamondCost(this, player, recipe, offer);
            long currentCurrency = player.getInventory().count(GameServerState.DiamondsID());
            if (currentCurrency < diamondCost)
            {
                return ValidationCode.INSUFFICIENT_CURRENCY;
            }

            return ValidationCode.SUCCESS;
        }

        /// <summary>
        /// There is no reward list; the bought items are added directly inside internalProcess.
        /// </summary>
        public override IList<InventoryEntity> reward(PlayerState player)
        {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(instanceId);
            var diamonds = GameDiamondsBuyMissing.offerDiamondCost(this, player, recipe, offer);

            var cost = new InventoryEntity(GameServerState.DiamondsID(), diamonds);
            return new List<InventoryEntity> { cost };
        }

        public override int diamondCost(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(instanceId);
            return GameDiamondsBuyMissing.offerDiamondCost(this, player, recipe, offer);
        }

        public override List<InventoryEntity> missingItems(PlayerState player)
        {
            var recipe = GameServerState.Instance.getStaticData().recipe(instanceId);
            return WrappedServerCommand.dumbMissingItems(player, recipe);
        }

        /// <summary>
        /// The price and the missing list are both taken before the inventory changes, so neither
        /// sees the diamonds removed or the items added by this call.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("recipe #{0} requirements being bought at time: {1}", instanceId, when.getLong());
            var recipe = GameServerState.Instance.getStaticData().recipe(instanceId);
            var diamondCost = GameDiamondsBuyMissing.offerDiamondCost(this, player, recipe, offer);
            var cost = new InventoryEntity(GameServerState.DiamondsID(), diamondCost);

            var missingItems = WrappedServerCommand.dumbMissingItems(player, recipe);
            player.removeItem(PlayerState.InventoryType.Default, cost);
            player.addItems(PlayerState.InventoryType.Default, missingItems);

            // Metrics record the bought items, the diamond cost entity and the recipe object under
            // RECIPE_ID_KEY.
            additionalMetricsData.addItemList("items", missingItems);
            additionalMetricsData.add(COST_KEY, cost);
            additionalMetricsData.add(RECIPE_ID_KEY, recipe);
        }
    }

}
