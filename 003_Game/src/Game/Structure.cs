/*
 * Game-side structure with no added members; both constructors, from ids and a seed or from JSON,
 * forward to the base.
 */
namespace Game {
    public class Structure : Shared.StructureBase {

        public Structure(int databaseId, int instanceID, int seed) : base(databaseId, instanceID, seed) { }

        public Structure(int dataFormat, javax.json.JsonObject json, int islandID) : base(dataFormat, json, islandID) { }
    }
}
