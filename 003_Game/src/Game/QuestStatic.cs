using UnityEngine;
using javax.json;
using Game.Shared;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Game
{
    //Class for the quest scriptable object that contains quest data that populates quest infomation in the in-game Quest Book
    [HideMonoScript]
    [DataBindable]
    public class QuestStatic : QuestStaticBase
    {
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
