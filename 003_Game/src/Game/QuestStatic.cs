using UnityEngine;
using javax.json;
using Game.Shared;
using Sirenix.OdinInspector;

namespace Game
{
    //Class for the quest scriptable object that contains quest data that populates quest infomation in the in-game Quest Book
    [HideMonoScript]
    [DataBindable]
    public class QuestStatic : QuestStaticBase
    {
        /// <summary>
        /// Quest property bits the quest manager checks by name; they sit above the bits of
        /// PropertiesEnum.
        /// </summary>
        public static class Property
        {
            /// <summary>
            /// Announced but not yet playable; the quest manager skips such quests.
            /// </summary>
            public const int comingSoon = 1 << 5;
        }

        /// <summary>
        /// Shown in the inspector only while isEditing is true.
        /// </summary>
        [ShowIf("isEditing", true)]
        public AlphaSpriteRef IconRef = new AlphaSpriteRef();

        /// <summary>
        /// Makes an empty quest definition; init is not called, so fields keep their defaults.
        /// </summary>
        public static QuestStatic Create()
        {
            var quest = ScriptableObject.CreateInstance<QuestStatic>();
            return quest;
        }
        
        /// <summary>
        /// Builds a quest definition from server JSON through the base init.
        /// </summary>
        public static QuestStatic Create(int dataFormat, JsonObject obj)
        {
            var questStatic = ScriptableObject.CreateInstance<QuestStatic>();
            questStatic.init(dataFormat, obj);
            return questStatic;
        }

        protected override void init(int dataFormat, JsonObject obj)
        {
            base.init(dataFormat, obj);
        }
    }
}
