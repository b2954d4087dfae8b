/*
 * Pairs a static-data id with a ServerTime and stores lists of them in JSON as two-element arrays
 * of the id and the time's long value. The constructor and setTime store a ServerTime built from
 * the long value instead of keeping the caller's instance. jsonArrayToList reads the same layout
 * that listToJsonArray writes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using javax.json;

namespace Game.Shared
{
    [Serializable]
    public class TimeStampEntityBase
    {
        [UnityEngine.SerializeField]
        [Sirenix.OdinInspector.ShowInInspector]
        protected ServerTime time;

        public TimeStampEntityBase(ServerTime time)
        {
            this.time = new ServerTime(time.getLong());
        }

        virtual public int getDatabaseID()
        {
            return getStaticData().getDatabaseID();
        }

        /// <summary>
        /// Returns null here, so getDatabaseID throws NullReferenceException unless a subclass
        /// overrides this method.
        /// </summary>
        virtual public TimeStampStatic getStaticData()
        {
            return null;
        }

        public ServerTime getTime()
        {
            return this.time;
        }
        public void setTime(ServerTime c)
        {
            this.time = new ServerTime(c.getLong());
        }

        static public JsonArray listToJsonArray(List<TimeStampEntity> list)
        {
            JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();

            foreach (TimeStampEntity current in list)
            {
                JsonArrayBuilder timeEntityObject = GameServerStateBase.getJsonFactory().createArrayBuilder();
                // Each entry is a two-element array with the id first and the time second.
                // jsonArrayToList depends on this order.
                timeEntityObject.add(current.getDatabaseID());
                timeEntityObject.add(current.getTime().getLong());
                builder.add(timeEntityObject);
            }
            return builder.build();
        }

        static public List<TimeStampEntity> jsonArrayToList(int dataFormat, JsonArray contents)
        {
            List<TimeStampEntity> output = new List<TimeStampEntity>();
            for (int a = 0; a < contents.size(); ++a)
            {
                JsonArray entry = contents.getJsonArray(a);
                // Index 0 is read as an int id and index 1 as a long time. Each entry must hold
                // both.
                output.Add(new TimeStampEntity(entry.getInt(0), new ServerTime(entry.getJsonNumber(1).longValue())));
            }
            return output;
        }
    }
}
