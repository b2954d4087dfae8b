/*
 * Holds an instance id and an island id, read from or written to JSON under the keys instance and
 * island, both required when reading. toJson(builder) adds both fields to a builder supplied by
 * the caller and returns it, so other keys can share the same object. The parameterless toJson
 * starts from a fresh builder.
 */
using javax.json;

namespace Game.Shared
{
    public class StorageMetaBase
    {
        protected const string INSTANCE_ID_KEY = "instance";
        protected const string ISLAND_ID_KEY = "island";

        protected int instanceId;
        protected int islandId;

        public StorageMetaBase() { }
        public StorageMetaBase(int instance, int island)
        {
            this.instanceId = instance;
            this.islandId = island;
        }
        public StorageMetaBase(int dataFormat, JsonObject json)
        {
            this.instanceId = json.getInt(INSTANCE_ID_KEY);
            this.islandId = json.getInt(ISLAND_ID_KEY);
        }

        public JsonObjectBuilder toJson(JsonObjectBuilder json)
        {
            json.add(INSTANCE_ID_KEY, instanceId);
            json.add(ISLAND_ID_KEY, islandId);

            return json;
        }

        public JsonObject toJson()
        {
            return toJson(GameServerStateBase.getJsonFactory().createObjectBuilder()).build();
        }

        public int getInstanceId()
        {
            return instanceId;
        }
        public int getIslandId()
        {
            return islandId;
        }
    }
}
