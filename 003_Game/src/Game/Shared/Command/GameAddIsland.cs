/*
 * Adds an island to the player in exchange for coins. checkValidity tests, in order, that the
 * player lacks the island, that the static data defines it, that the player's level reaches the
 * island's level and that the coins held cover the island's coin cost; unlike GameAddGrid there is
 * no 0 to 127 range check on the ID. internalProcess then removes the coins, calls addPiggybank
 * and adds the island.
 */
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameAddIsland : UnauthenticatedServerCommand
    {
        public const int commandCode = 450;
        protected int islandId;

        public GameAddIsland(ServerTime when, int islandId) : base(when)
        {
            this.islandId = islandId;
        }

        public GameAddIsland()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "island_add";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(ISLAND_ID_KEY, islandId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            islandId = json.getInt(ISLAND_ID_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            if (player.hasIsland(islandId))
            {
                return ValidationCode.ALREADY_HAS_ISLAND;
            }

            if (GameServerState.Instance.getStaticData().island(islandId) == null)
            {
                return ValidationCode.INVALID_ISLAND;
            }
            
            if (GameServerState.Instance.getStaticData().island(islandId).getLevel() > player.getLevel())
            {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }            
            
            // The player needs at least getCoinCost coins: with a cost of 500 and 400 coins held,
            // this returns INSUFFICIENT_CURRENCY.
            if (player.getInventory().count(GameServerState.CoinsID()) < GameServerState.Instance.getStaticData().island(islandId).getCoinCost())
            {
                return ValidationCode.INSUFFICIENT_CURRENCY;
            }

            return ValidationCode.SUCCESS;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("island #{0} being added at time: {1}", islandId, when.getLong());


            // Coins are taken before the island is added; the same coin cost, widened to long for
            // removal, is the amount passed to addPiggybank under ADD_ISLAND.
            player.removeItem(PlayerState.InventoryType.Default, new InventoryEntity(GameServerState.CoinsID(), (long) GameServerState.Instance.getStaticData().island(islandId).getCoinCost()));
            // and we need to reward the command here
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ADD_ISLAND,
                GameServerState.Instance.getStaticData().island(islandId).getCoinCost());

            player.addIslandPopulated(islandId, when);
        }
    }
}
