using System.Collections;
using javax.json;

namespace Game
{
    /// <summary>
    /// Session metrics kept between runs in the session data file: GameServerState hands loadJson
    /// the object that toJson wrote on the last save, and the values come back out unchanged.
    /// </summary>
    public static class MSMSessionMetrics
    {
        private static Hashtable values = new Hashtable();

        public static JsonObject toJson()
        {
            return new JsonObject((Hashtable)values.Clone());
        }

        /// <summary>
        /// Replaces what was held with the loaded object; a null object clears it.
        /// </summary>
        public static void loadJson(int dataFormat, JsonObject json)
        {
            values = json != null ? (Hashtable)json.obj.Clone() : new Hashtable();
        }
    }
}
