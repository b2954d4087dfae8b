/*
 * Queues quest-progress notifications and shows them one at a time on a single QuestNotification
 * object. AddNotification drops null goals, does nothing while the HUD goals button is inactive,
 * and finds the goal's index. It queues the entry unless the same quest is already waiting, and
 * starts ProcessQueue only when it is not running. ProcessQueue waits half a second, then
 * repeatedly takes the last entry, plays a complete or progress sound, shows it for two seconds
 * and closes it.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Shared;
using UnityEngine;

public class QuestNotificationManager : MonoBehaviour
{
    public GameObject notification;

    private List <NotificationStruct> queue = new List <NotificationStruct> ();
    private bool isRunning;
    private const float NOTIFICATION_DISPLAY_TIME = 2.0f;

    struct NotificationStruct
    {
        public Quest quest;
        public QuestGoalBase completedGoal;
        public int goalIndex;
    }

    void OnEnable()
    {
        // Resets the flag each time the object is enabled, so a later AddNotification can start
        // ProcessQueue again.
        isRunning = false;
    }

    public void AddNotification(Quest quest, QuestGoalBase completedGoal)
    {
        if (quest == null)
        {
            Debug.LogError("ERROR: Trying to add null quest object to QuestNotificationManager");
            return;
        }

        if (completedGoal == null)
        {
            return;
        }

        if (UIManager.Instance.hud.goalsButton.activeInHierarchy == false)
        {
            return;
        }

        NotificationStruct notification;
        notification.quest = quest;
        notification.completedGoal = completedGoal;
        notification.goalIndex = 0;

        // goalIndex stays 0 unless a goal is the same object as completedGoal; if several match,
        // the last one wins.
        if (quest.getStaticQuest().goals.HasGoals)
        {
            for (int i = 0; i < quest.getStaticQuest().goals.Count; i++)
            {
                if (ReferenceEquals(quest.getStaticQuest().goals.get(i), completedGoal))
                {
                    notification.goalIndex = i;
                }
            }
        }

        if (AddQuest(notification) && !isRunning)
        {
            StartCoroutine(ProcessQueue());
        }
    }

    bool AddQuest(NotificationStruct notification)
    {
        bool shouldAdd = true;

        // A goal with an empty or null description is never queued.
        if (string.IsNullOrEmpty(notification.completedGoal.Description))
        {
            shouldAdd = false;
        }

        if (shouldAdd)
        {
            int questID = notification.quest.getStaticQuest().getDatabaseID();
            // Only quests still waiting are compared, so a quest that was already shown can be
            // queued again.
            for(int i = 0; i < queue.Count; i++)
            {
                if(queue[i].quest.getStaticQuest().getDatabaseID() == questID)
                {
                    shouldAdd = false;
                }
            }

            if (shouldAdd)
            {
                queue.Add(notification);
            }
        }

        return shouldAdd;
    }

    /// <summary>
    /// Entries added while this runs are picked up by the same loop. Because it reads from the end
    /// of the list, the newest waiting notification is shown first.
    /// </summary>
    IEnumerator ProcessQueue()
    {
        isRunning = true;
        yield return new WaitForSeconds(0.5f);
        while (queue.Count > 0)
        {
            NotificationStruct notification = queue[queue.Count - 1];
            queue.RemoveAt(queue.Count - 1);

            QuestNotification qn = this.notification.GetComponent<QuestNotification>();

            if(qn)
            {
                qn.Init(notification.quest, notification.completedGoal, notification.goalIndex);
                qn.OpenNotification();
            }

            if (notification.quest.IsDone)
            {
                AudioManager.PlaySound(AllData.Instance.MenuData.SoundQuestComplete, AudioManager.SoundContext.ANY);
            }
            else
            {
                AudioManager.PlaySound(AllData.Instance.MenuData.SoundQuestProgress, AudioManager.SoundContext.ANY);
            }
            // The close tween starts after the display time, and the next entry is initialised
            // straight away without waiting for that tween.
            yield return new WaitForSeconds(NOTIFICATION_DISPLAY_TIME);

            if (qn)
            {
                qn.CloseNotification();
            }
        }
        isRunning = false;
    }
}
