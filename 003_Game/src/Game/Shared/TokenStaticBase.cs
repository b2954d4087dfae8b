/*
 * Defines a token by its maximum count, its duration and the database id of a linked time-stamp
 * static, on top of EntityStatic's fields. Create makes a TokenStatic asset and fills it through
 * fromJson. toJsonObjectBuilder extends the base builder with the same three keys, and
 * getTimeStamp resolves the stored id through the game server's static data.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Game.Shared {
    public class TokenStaticBase : EntityStatic {
        protected const string MAXCOUNT_KEY = "max_count";
        protected const string DURATION_KEY = "duration";
        protected const string TIMESTAMP_ID_KEY = "timeStamp";

        [ShowInInspector][FoldoutGroup("Token Data")]
        public int                          maxCount;
        [ShowInInspector][FoldoutGroup("Token Data")][ServerTimeType(ServerTimeType.TimeType.Duration)]
        public ServerTime                   duration;
        [ShowInInspector][FoldoutGroup("Token Data")][EntityField(typeof(TimeStampStatic))]
        public int                          timeStamp;


        public static TokenStatic Create(int dataFormat, javax.json.JsonObject obj) {
            TokenStatic rtn = ScriptableObject.CreateInstance<TokenStatic>();

            rtn.fromJson(dataFormat, obj);
            return rtn;
        }

        public override void fromJson(int dataFormat, javax.json.JsonObject obj) {
            base.fromJson(dataFormat, obj);

            maxCount = obj.getInt(MAXCOUNT_KEY);
            duration = new ServerTime(DURATION_KEY, obj);

            // The time-stamp key is optional on read, but toJsonObjectBuilder always writes it, so
            // a load and save adds the key with 0 to JSON that lacked it.
            if(obj.containsKey(TIMESTAMP_ID_KEY)) {
                timeStamp = obj.getInt(TIMESTAMP_ID_KEY);
            }
            else {
                timeStamp = 0;
            }
        }

        protected override javax.json.JsonObjectBuilder toJsonObjectBuilder() {
            javax.json.JsonObjectBuilder builder = base.toJsonObjectBuilder();

            builder.add(MAXCOUNT_KEY, maxCount);
            duration.SaveToJson(DURATION_KEY, builder);
            builder.add(TIMESTAMP_ID_KEY, timeStamp);

            return builder;
        }

        public TimeStampStatic getTimeStamp() {
            // The id is looked up on every call, with no cache.
            return GameServerState.Instance.getStaticData().timeStamp(timeStamp);
        }
    }
}
