using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game;

/// <summary>
/// An ordered list of tutorial steps played by TutorialLauncherScript, with the menu prefab its
/// steps use. A set is complete once the player has collected the quest of every step that has
/// one; it is ready to play once the player's state is loaded.
/// </summary>
public class TutorialSet : ScriptableObject
{
    public GameObject menuPrefab;
    public List<TutorialStatic> tutorialSteps = new List<TutorialStatic>();

    /// <summary>
    /// Raised when the launcher has played the last step of the set.
    /// </summary>
    public event Action TutorialSetDone;

    /// <summary>
    /// The launcher plays the first step whose quest the player has and has not collected, and
    /// ends the set when there is none, so a quest the player has not been given (yet) does not
    /// hold the set, and with it the player's input, back.
    /// </summary>
    public bool IsReady()
    {
        return GameServerState.Instance.playerIsSet;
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
