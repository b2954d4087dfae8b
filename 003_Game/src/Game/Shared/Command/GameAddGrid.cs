/*
 * Unlocks one grid on an island for the player, carrying the island and grid IDs as JSON fields.
 * checkValidity rejects IDs outside 0 to 127, grids the player already has, islands or grids
 * missing from the static data, and level shortfalls. internalProcess then adds the grid and calls
 * addPiggybank with the ADD_GRID entry and an amount of 0, repeating none of those checks.
 */
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameAddGrid : UnauthenticatedServerCommand
    {
        public const int commandCode = 451;
        protected int islandId;
        protected int gridId;

        public GameAddGrid(ServerTime when, int islandId, int gridId) : base(when)
        {
            this.islandId = islandId;
            this.gridId = gridId;
        }

        public GameAddGrid()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "grid_add";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(ISLAND_ID_KEY, islandId);
            builder.add(GRID_ID_KEY, gridId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            islandId = json.getInt(ISLAND_ID_KEY);
            gridId = json.getInt(GRID_ID_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            // The range check comes first so the later (byte) casts keep the value; without it a
            // gridId of 300 would cast to 44 and look up a different grid.
            if (gridId > 127 || gridId < 0 || islandId > 127 || islandId < 0)
            {
                return ValidationCode.INVALID_ISLAND;
            }

            if (player.hasGrid(islandId, gridId))
            {
                return ValidationCode.ALREADY_HAS_ISLAND;
            }

            if (GameServerState.Instance.getStaticData().island(islandId) == null)
            {
                return ValidationCode.INVALID_ISLAND;
            }

            if (!GameServerState.Instance.getStaticData().island(islandId).getGrids().ContainsKey((byte) gridId))
            {
                return ValidationCode.INVALID_ISLAND;
            }

            if (GameServerState.Instance.getStaticData().island(islandId).getLevel() > player.getLevel())
            {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }

            // Both the island's level and the grid's UnlockAtLevel must be at most the player's
            // level: with island level 5, grid unlock level 8 and player level 6, the island check
            // passes and this one returns REQUIREMENTS_NOT_MET.
            if (GameServerState.Instance.getStaticData().island(islandId).getGrids()[(byte) gridId].UnlockAtLevel >
                player.getLevel())
            {
                return ValidationCode.REQUIREMENTS_NOT_MET;
            }

            return ValidationCode.SUCCESS;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("grid #{0} being added to island #{1} at time: {2}", gridId, islandId,
                when.getLong());

            player.addGridPopulated(islandId, gridId, when);

            // and we need to reward the command here
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ADD_GRID, 0);
        }

    }
}
