/*
 * Holds a per-achievement platform mask and ID, stored as an int and a string and round-tripped
 * through JSON. Platforms exposes the int as the flags enum for the inspector.
 */
using System;
using Game;
using javax.json;

namespace Game.Shared
{
    [Serializable]
    public class AchievementStaticBase
    {
        protected const string PLATFORM_KEY = "platform";
        protected const string ACHIEVEMENT_ID_KEY = "achievement_id";

        public const Int32 PLATFORM_IOS = 0;
        public const Int32 PLATFORM_GOOGLE = 1;
        public const Int32 PLATFORM_AMAZON = 2;

        [Flags]
        public enum PlatformEnum
        {
            iOS = PLATFORM_IOS,
            Google = PLATFORM_GOOGLE,
            Amazon = PLATFORM_AMAZON,
        }

        public int platforms;
        [Sirenix.OdinInspector.ShowInInspector]
        public String id;
        
        public AchievementStaticBase()
        {
            platforms = 0;
            id = String.Empty;
        }

        /// <summary>
        /// Both keys are read without a containsKey check.
        /// </summary>
        public AchievementStaticBase(javax.json.JsonObject obj)
        {
            platforms = obj.getInt(PLATFORM_KEY);
            id = obj.getString(ACHIEVEMENT_ID_KEY);
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
            json.add(PLATFORM_KEY, platforms);
            json.add(ACHIEVEMENT_ID_KEY, id);
            return json.build();
        }

        [Sirenix.OdinInspector.ShowInInspector]
        public PlatformEnum Platforms
        {
            get
            {
                // Formats the int with the enum names and parses the result back, which yields the
                // same number: 1 gives Google, 0 gives iOS, 3 gives a comma list of Google and
                // Amazon, and 4, which has no name, formats as "4".
                var platform = Enum.Format(typeof(PlatformEnum), platforms, "g");
                return (PlatformEnum)Enum.Parse(typeof(PlatformEnum), platform);
            }

            set
            {
                platforms = (int)value;
            }
        }
    }
}
