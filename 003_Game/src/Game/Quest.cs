/*
 * Game-side quest built on QuestBase. Its instances are ScriptableObjects, so they are made
 * through the Create factories, which call CreateInstance and then init from either a QuestStatic
 * or JSON.
 */
using System;
using javax.json;
using UnityEngine;
using Game.Shared;

namespace Game
{
    [Serializable]
    public class Quest : QuestBase
    {
        protected Quest() : base() {}

        public static Quest Create(QuestStatic questStatic)
        {
            var quest = ScriptableObject.CreateInstance<Quest>();
            quest.init(questStatic);
            return quest;
        }
        
        public static Quest Create(int dataFormat, javax.json.JsonObject json, bool achievment)
        {
            var quest = ScriptableObject.CreateInstance<Quest>();
            quest.init(dataFormat, json, achievment);
            return quest;
        }

        protected override void init(QuestStatic questStatic)
        {
            base.init(questStatic);
        }

        public string Description
        {
            get 
            {
                // Returns null while no data is attached, instead of throwing.
                return data != null ? data.goals.Description : null;
            }
        }
    } //End of class Quest
}
