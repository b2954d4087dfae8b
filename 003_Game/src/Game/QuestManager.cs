/*
 * Adds C# events on top of QuestManagerBase. Each override runs the base logic first and then
 * notifies listeners, so handlers see the updated state. Quest updates are raised only on the
 * front end, while achievement updates and quest additions are raised whenever listeners exist.
 * collectQuest also plays the new-quest sound on the front end.
 */
using System.Collections.Generic;
using Game.Shared;
using System.Linq;
#pragma warning disable 0067

namespace Game
{
    public class QuestManager : QuestManagerBase
    {
        public delegate void QuestEventUpdateHandler(Quest quest, QuestGoalBase completedGoal);
        public delegate void AchievementUpdateHandler(Quest quest, QuestGoalBase completedGoal);
        public delegate void QuestAddedHandler(Quest quest);

        public event QuestEventUpdateHandler QuestUpdate;
        public event AchievementUpdateHandler AchievementUpdate;
        public event QuestAddedHandler QuestAdded;

        public QuestStatic CurrentTutorial { get; set; } = null;

        public QuestManager() : base(null) { }
        public QuestManager(PlayerState player) : base(player) { }

        public override void triggerEventUpdate(Quest quest, QuestGoalBase completedGoal)
        {
            base.triggerEventUpdate(quest, completedGoal);
            if (QuestUpdate != null && GameServerState.isForFrontEnd) {
                QuestUpdate(quest, completedGoal);
            }
        }

        public override void triggerAchievementUpdate(Quest quest, QuestGoalBase completedGoal)
        {
            base.triggerAchievementUpdate(quest, completedGoal);
            if (AchievementUpdate != null) {
                AchievementUpdate(quest, completedGoal);
            }
        }

        public override void addQuest(PlayerStateBase player, Quest quest, bool isAchievement = false)
        {
            base.addQuest(player, quest, isAchievement);
            if (QuestAdded != null) {
                QuestAdded(quest);
            }
        }

        public override void collectQuest(PlayerStateBase player, Quest quest)
        {
            // The active count is taken before collecting, so the sound plays only when the count
            // did not drop: 3 active before and 3 after plays it, while 3 then 2 does not.
            var count = player.getActiveQuests().Count;

            base.collectQuest(player, quest);

            if (GameServerState.isForFrontEnd && count <= player.getActiveQuests().Count)
            {
                AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundNewQuest, AudioManager.SoundContext.ANY);
            }
        }

        /// <summary>
        /// Both getters pass straight through to the player's own lists.
        /// </summary>
        public IEnumerable<Quest> getActiveQuests(PlayerState player)
        {
            return player.getActiveQuests();
        }

        public IEnumerable<Quest> getActiveAchievements(PlayerState player)
        {
            return player.getActiveAchievements();
        }
    }
}
