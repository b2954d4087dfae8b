/*
 * Base class for commands aimed at a grid cell; it holds the island, grid, x and y and serializes
 * them after the base fields.
 */
using javax.json;

namespace Game.Shared.Command
{
    public abstract class ServerLocationCommand : UnauthenticatedServerCommand
    {
        public int islandId;
        public int gridId;
        public int x;
        public int y;

        public ServerLocationCommand(ServerTime when, int islandId, int gridId, int x, int y)
            : base(when)
        {
            this.islandId = islandId;
            this.gridId = gridId;
            this.x = x;
            this.y = y;
        }

        public ServerLocationCommand()
        {
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(ISLAND_ID_KEY, islandId);
            builder.add(GRID_ID_KEY, gridId);
            builder.add("x", x);
            builder.add("y", y);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            // An absent island key reads back as -1, which GameTeleportCollect2.checkValidity
            // replaces with the teleport results island. Grid, x and y must always be present.
            base.fromJson(json);

            // Work around for not actually saving this
            if (json.containsKey(ISLAND_ID_KEY))
                islandId = json.getInt(ISLAND_ID_KEY);
            else
                islandId = -1;

            gridId = json.getInt(GRID_ID_KEY);
            x = json.getInt("x");
            y = json.getInt("y");
        }
    }
}
