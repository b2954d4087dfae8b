/*
 * Base for entities that exist in the world. Each instance carries an instance id and the database
 * id of the island it sits on. Subclasses supply the static data, type and entity database id.
 * Serialization goes through toJson, which builds from the overridable toJsonObjectBuilder, so
 * subclasses can extend the base key pair. An equality comparer for EntityType sits alongside; it
 * compares and hashes by the enum's integer value.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;

using javax.json;

namespace Game.Shared
{
    public abstract class EntityBase
    {
        protected const string DATABASE_ID_KEY = "databasae_id";
        protected const string INSTANCE_ID_KEY = "instance_id";

        [ShowInInspector, ReadOnly]
        protected int islandDatabaseId = 0;
        [ShowInInspector, ReadOnly]
        protected int instanceId = 0;


        #region Abstract methods
        public abstract EntityStatic getStaticData();
        public abstract EntityType getObjectType();
        public abstract int getEntityDatabaseID();
        #endregion

        #region Constructors
        protected EntityBase()
        {
        }

        /// <summary>
        /// Only the instance id comes from JSON. The island id is passed in by the caller, because
        /// toJsonObjectBuilder never writes it.
        /// </summary>
        public EntityBase(int dataFormat, JsonObject json, int islandID)
        {
            instanceId = json.getInt(INSTANCE_ID_KEY);
            islandDatabaseId = islandID;
        }

        /// <summary>
        /// Only the instance id is stored here; the island id keeps its initial 0.
        /// </summary>
        public EntityBase(int databaseId, int instanceID)
        {
            instanceId = instanceID;
        }
        #endregion

        /// <summary>
        /// Looks up the player's limbo island through the global server state on every call, and
        /// compares its database id with this entity's island.
        /// </summary>
        public bool inLimbo()
        {
            return islandDatabaseId == GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland().getDatabaseID();
        }

        public int getIslandDatabaseID()
        {
            return islandDatabaseId;
        }

        public int getInstanceId()
        {
            return instanceId;
        }

        public virtual int getLevel()
        {
            return 0;
        }

        public virtual void setLevel(int level)
        {
        }

        public JsonObject toJson()
        {
            return toJsonObjectBuilder().build();
        }

        /// <summary>
        /// Overrides can add keys to the returned builder before toJson builds it.
        /// </summary>
        protected virtual JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
            builder.add(DATABASE_ID_KEY, getEntityDatabaseID());
            builder.add(INSTANCE_ID_KEY, instanceId);
            return builder;
        }

        /// <summary>
        /// Changes only the stored island id; nothing else is notified or updated.
        /// </summary>
        public void internalSetIsland(int newIsland)
        {
            islandDatabaseId = newIsland;
        }
    }

    public class EntityTypeComparer : IEqualityComparer<EntityType>
    {
        public static readonly EntityTypeComparer Instance = new EntityTypeComparer();

        public bool Equals(EntityType s1, EntityType s2)
        {
            return s1 == s2;
        }

        /// <summary>
        /// Hashes by the enum's underlying integer, so equal values always land in the same bucket.
        /// </summary>
        public int GetHashCode(EntityType obj)
        {
            return (int)obj;
        }
    }

}
