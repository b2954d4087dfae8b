/*
 * Holds the shared static definition of a world entity: footprint width and height, both 1 by
 * default, and a build time, all read from and written to JSON under the size_x, size_y and
 * build_time keys. fromJson reads all three keys with no presence check. getWidth and getHeight
 * ignore their islandId argument and return the stored values. Because they are virtual,
 * subclasses can return different values per island. WorldEntityBase relies on this when it asks
 * the static data for its footprint.
 */
using javax.json;

using AdvancedInspector;

namespace Game.Shared
{
    [AdvancedInspector.AdvancedInspector]
    public abstract class WorldEntityStaticBase : EntityStatic
    {
        protected const string SIZE_X_KEY = "size_x";
        protected const string SIZE_Y_KEY = "size_y";
        protected const string BUILD_TIME_KEY = "build_time";

        [Inspect]
        [Group("Data")]
        [UnityEngine.SerializeField]
        protected int buildTime;
        
        /// <summary>
        /// Inspector visibility is tied to the isMonsterEntity method.
        /// </summary>
        [Inspect (Condition = false, MethodName = "isMonsterEntity")]
        [Group("Data")]
        [UnityEngine.SerializeField]
        protected int width = 1;
        
        [Inspect (Condition = false, MethodName = "isMonsterEntity")]
        [Group("Data")]
        [UnityEngine.SerializeField]
        protected int height = 1;
        
        public WorldEntityStaticBase() {}

        public override void fromJson(int dataFormat, javax.json.JsonObject obj)
        {
            base.fromJson(dataFormat, obj);

            width = obj.getInt(SIZE_X_KEY);
            height = obj.getInt(SIZE_Y_KEY);
            buildTime = obj.getInt(BUILD_TIME_KEY);
        }

        protected override JsonObjectBuilder toJsonObjectBuilder()
        {
            JsonObjectBuilder builder = base.toJsonObjectBuilder();
            builder.add(SIZE_X_KEY, width);
            builder.add(SIZE_Y_KEY, height);
            builder.add(BUILD_TIME_KEY, buildTime);
            return builder;
        }
        
        public virtual int getWidth(int islandId = -1)
        {
            return width;
        }
        
        public virtual int getHeight(int islandId = -1)
        {
            return height;
        }
    }
}
