/*
 * Holds one placement of an entity: float coordinates, a referenced entity id and an optional
 * grid, read from and written to JSON. JSON stores each coordinate as an integer count of
 * thousandths, so the constructor divides by 1000 and toJsonObjectBuilder multiplies by 1000 and
 * truncates. A grid id of -1 in either direction means no grid.
 */
using javax.json;

namespace Game.Shared {
    public class GeneralInitialEntityPlacementBase {
        [Sirenix.OdinInspector.ShowInInspector]
        [Sirenix.OdinInspector.ReadOnly]
        public float x;

        [Sirenix.OdinInspector.ShowInInspector]
        [Sirenix.OdinInspector.ReadOnly]
        public float y;

        [Sirenix.OdinInspector.ShowInInspector]
        [Sirenix.OdinInspector.ReadOnly]
        public float z;

        [Sirenix.OdinInspector.ShowInInspector]
        public GridStatic gridStatic;

        [Sirenix.OdinInspector.ShowInInspector]
        public EntityStaticDbRef entity = new EntityStaticDbRef(0);

        public GeneralInitialEntityPlacementBase() { }

        public GeneralInitialEntityPlacementBase(IslandStaticBase islandStatic, JsonObject json) {
            // For example, a stored x of 1500 becomes 1.5f.
            x = json.getInt("x") / 1000f;
            y = json.getInt("y") / 1000f;
            z = json.getInt("z") / 1000f;

            int entityId = json.getInt("entity");
            entity.Id = entityId;

            int gridId = json.getInt("grid");
            gridStatic = null;
            if (gridId != -1) {
                // The id is cast to byte before indexing, so only its low 8 bits are used.
                gridStatic = islandStatic.getGrids()[(byte)gridId];
            }
        }

        public JsonObjectBuilder toJsonObjectBuilder() {
            JsonObjectBuilder job = GameServerStateBase.getJsonFactory().createObjectBuilder();
            job.add("x", (int)(x * 1000f));
            job.add("y", (int)(y * 1000f));
            job.add("z", (int)(z * 1000f));
            // The fields are truncated to match what was written, so building JSON also changes
            // them: x = 1.23456 is written as 1234 and becomes 1.234.
            x = (int)(x * 1000f) / 1000f;
            y = (int)(y * 1000f) / 1000f;
            z = (int)(z * 1000f) / 1000f;
            job.add("entity", entity.Id);
            // A null grid is written as -1, which the JSON constructor turns back into null.
            job.add("grid", (gridStatic == null) ? -1 : gridStatic.gridId);
            return job;
        }
    }
}
