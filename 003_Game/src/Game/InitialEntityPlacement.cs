using javax.json;

namespace Game {
    /// <summary>
    /// Game-side initial placement of an entity on a grid, forwarding the JSON constructor to the
    /// shared base.
    /// </summary>
    public class InitialEntityPlacement : Shared.InitialEntityPlacementBase {
        public InitialEntityPlacement(JsonObject obj) : base(obj) {
        }
    }
}
