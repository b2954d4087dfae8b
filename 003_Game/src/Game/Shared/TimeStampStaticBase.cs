/*
 * Holds the database id for a time-stamp static asset and moves it to and from JSON under the
 * "database_id" key. Create makes a TimeStampStatic through ScriptableObject.CreateInstance and
 * fills it with fromJson. toJson builds its output through the overridable toJsonObjectBuilder, so
 * subclasses add their fields after the id.
 */
using UnityEngine;

namespace Game.Shared {

    [System.Serializable]
    public class TimeStampStaticBase : ScriptableObject, DatabaseIDHolder {
        protected const string DATABASE_ID_KEY = "database_id";

        [SerializeField][Sirenix.OdinInspector.ShowInInspector][Sirenix.OdinInspector.ReadOnly]
        protected int databaseId;

        public static TimeStampStatic Create(int dataFormat, javax.json.JsonObject obj) {
            TimeStampStatic rtn = ScriptableObject.CreateInstance<TimeStampStatic>();
            rtn.fromJson(dataFormat, obj);
            return rtn;
        }

        public int getDatabaseID() { return databaseId; }


        public void setDatabaseID(int id) { databaseId = id; }

        public void fromJson(int dataFormat, javax.json.JsonObject json) {

            // dataFormat is accepted but not read; only the id is restored.
            databaseId = json.getInt(DATABASE_ID_KEY);
        }

        /// <summary>
        /// Subclasses override this, call base first and then add their own keys; toJson only calls
        /// build on the result.
        /// </summary>
        protected virtual javax.json.JsonObjectBuilder toJsonObjectBuilder() {
            javax.json.JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

            builder.add(DATABASE_ID_KEY, databaseId);
            return builder;
        }


        public virtual javax.json.JsonObject toJson() {
            return toJsonObjectBuilder().build();
        }
    }
}
