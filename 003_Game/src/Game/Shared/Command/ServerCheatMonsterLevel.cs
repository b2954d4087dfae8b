/*
 * Debug command that sets every monster on the player's core island to a single level read from
 * the JSON under PLAYER_LEVEL_KEY.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    public class ServerCheatMonsterLevel : UnauthenticatedServerCommand
    {
        public const int commandCode = 3582;

        /// <summary>
        /// Level written to each monster, serialized under PLAYER_LEVEL_KEY.
        /// </summary>
        protected int level;

        public ServerCheatMonsterLevel(ServerTime when, int level)
            : base(when)
        {
            this.level = level;
        }

        public ServerCheatMonsterLevel()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "cheat_monster_level";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder json = base.buildJson();
            json.add(PLAYER_LEVEL_KEY, level);
            return json;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            level = json.getInt(PLAYER_LEVEL_KEY);
        }

        /// <summary>
        /// The core island comes from static data, and its ID selects the player's island. Monsters
        /// elsewhere and entities that are not monsters keep their levels.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            IslandStatic islandStatic = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
            IEnumerable<WorldEntity> items = player.getIslandByID(islandStatic.getDatabaseID()).getInstanceItems();

            foreach (WorldEntity w in items)
            {
                if (EntityType.MONSTER == w.getObjectType())
                {
                    w.setLevel(level);
                }
            }
        }
    }
}
