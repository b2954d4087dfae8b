/*
 * Base class for commands aimed at one entity, identified by instanceId, which is serialized under
 * INSTANCE_ID_KEY after the base fields.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public abstract class ServerEntityCommand : UnauthenticatedServerCommand
    {
        public int instanceId;

        public ServerEntityCommand(ServerTime when, int instanceId)
            : base(when)
        {
            this.instanceId = instanceId;
        }

        public ServerEntityCommand()
        {
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(INSTANCE_ID_KEY, instanceId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            instanceId = json.getInt(INSTANCE_ID_KEY);
        }

        /// <summary>
        /// Resolves the instance through the active player and returns its database id, or a single
        /// 0 when it is not found, so the list always has exactly one entry.
        /// </summary>
        public override List<int> getTargetEntityIDs()
        {
            List<int> serverIDs = new List<int>();
            WorldEntity targetEnt = GameServerState.Instance.getActivePlayer().findItemInstance(instanceId);
            if (targetEnt != null)
                serverIDs.Add(targetEnt.getEntityDatabaseID());
            else
                serverIDs.Add(0);	// we couldn't find the entity ... caller will need to deal with this

            return serverIDs;
        }
    }
}
