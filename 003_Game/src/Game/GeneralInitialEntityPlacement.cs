using javax.json;

namespace Game {
    /// <summary>
    /// Game-side free placement location on an island, forwarding the JSON constructor to the shared
    /// base.
    /// </summary>
    public class GeneralInitialEntityPlacement : Shared.GeneralInitialEntityPlacementBase {
        public GeneralInitialEntityPlacement(Shared.IslandStaticBase islandStatic, JsonObject json) : base(islandStatic, json) {
        }
    }
}
