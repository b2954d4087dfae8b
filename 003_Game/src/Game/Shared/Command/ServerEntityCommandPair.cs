/*
 * Adds two integer entity parameters to an entity command, written after instanceId under
 * ENTITY_PARAM1_ID_KEY and ENTITY_PARAM2_ID_KEY.
 */
using javax.json;

namespace Game.Shared.Command
{
    /// <summary>
    /// This is a server entity command, but has two child entities as well
    /// </summary>
    public abstract class ServerEntityCommandPair : ServerEntityCommand
    {
        public int ent1;
        public int ent2;

        public ServerEntityCommandPair(ServerTime when, int instanceId, int p1, int p2)
            : base(when, instanceId)
        {
            ent1 = p1;
            ent2 = p2;
        }

        public ServerEntityCommandPair()
        {
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(ENTITY_PARAM1_ID_KEY, ent1);
            builder.add(ENTITY_PARAM2_ID_KEY, ent2);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            // Both keys are read unconditionally, so both must be present in the JSON.
            ent1 = json.getInt(ENTITY_PARAM1_ID_KEY);
            ent2 = json.getInt(ENTITY_PARAM2_ID_KEY);
        }
    }
}
