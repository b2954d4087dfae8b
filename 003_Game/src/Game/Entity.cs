/*
 * Client entity that fetches its EntityStatic from GameServerState's static data by database ID at
 * construction and answers type and ID queries from that cached object.
 */
using UnityEngine;
using Game.Shared;
using javax.json;

namespace Game
{
    public class Entity : EntityBase
    {
        private EntityStatic staticData_;

        protected Entity() : base() { }

        public Entity(int dataFormat, JsonObject json, int islandID)
            : base(dataFormat, json, islandID)
        {
            staticData_ = GameServerState.Instance.getStaticData().getItemByID(json.getInt(DATABASE_ID_KEY));
        }

        public Entity(int databaseId, int instanceID) : base(databaseId, instanceID)
        {
            staticData_ = GameServerState.Instance.getStaticData().getItemByID(databaseId);
        }

        /// <summary>
        /// These getters dereference the cached static data, so they assume the ID lookup found an
        /// item.
        /// </summary>
        public override EntityStatic getStaticData()
        {
            return staticData_;
        }

        public override Shared.EntityType getObjectType()
        {
            return staticData_.getType();
        }

        public override int getEntityDatabaseID()
        {
            return staticData_.getDatabaseID();
        }
    }
}
