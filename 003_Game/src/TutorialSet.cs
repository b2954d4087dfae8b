using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game;

/// <summary>
/// An ordered list of tutorial steps played by TutorialLauncherScript, with the menu prefab its
/// steps use. A set is complete once the player has collected the quest of every step that has
/// one; it is ready to play once the player has been given those quests.
/// </summary>
public class TutorialSet : ScriptableObject
{
    public GameObject menuPrefab;
    public List<TutorialStatic> tutorialSteps = new List<TutorialStatic>();

    /// <summary>
    /// Raised when the launcher has played the last step of the set.
    /// </summary>
    public event Action TutorialSetDone;

    public bool IsReady()
    {
        for (int i = 0; i < tutorialSteps.Count; i++)
        {
            QuestStatic quest = tutorialSteps[i].TutorialQuest;
            if (quest != null && GameServerState.Instance.getQuest(quest.ID) == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Waits a frame at a time until the set is ready, then calls ready.
    /// </summary>
    public IEnumerator WaitForReady(Action ready)
    {
        while (!IsReady())
        {
            yield return null;
        }

        if (ready != null)
        {
            ready();
        }
    }

    public bool IsComplete()
    {
        PlayerState player = GameServerState.Instance.getActivePlayer();
        for (int i = 0; i < tutorialSteps.Count; i++)
        {
            QuestStatic quest = tutorialSteps[i].TutorialQuest;
            if (quest != null && !GameServerState.Instance.getQuestManager().isQuestCollected(player, quest))
            {
                return false;
            }
        }
        return true;
    }

    public void OnTutorialSetDone()
    {
        if (TutorialSetDone != null)
        {
            TutorialSetDone();
        }
    }
}
