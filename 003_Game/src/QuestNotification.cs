/*
 * Shows one quest notification bar with the localized quest title, sliding it open and closed with
 * width and alpha tweens. Init must run before opening or closing, because it caches both tweens.
 * TweenComplete deactivates the object only after a close, and enabling an open notification
 * starts closing it.
 */
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using UnityCommon.Singleton;
using UnityEngine;

public class QuestNotification : MonoBehaviour
{
    public UILabel questName;
    public QuestEntryObjectiveScript objective;
    TweenWidth tweenWidth;
    TweenAlpha tweenAlpha;

    bool isOpen;

    public void Init(Quest quest, QuestGoalBase completedGoal, int goalIndex)
    {
        tweenWidth = GetComponent<TweenWidth>();
        tweenAlpha = GetComponent<TweenAlpha>();

        questName.text = SOLVEDEXLocalization.Instance.getString(quest.getStaticQuest().Title);
    }
    string Replace(Match m)
    {
        EntityStatic item = GameServerState.Instance.getStaticData().getItemByID(int.Parse(m.Groups["itemID"].Value));
        return item.getName();
    }
    void OnEnable()
    {
        if (isOpen)
        {
            CloseNotification();
        }
    }
    public void OpenNotification()
    {
        gameObject.SetActive(true);
        tweenWidth.PlayForward();
        tweenAlpha.PlayForward();

        isOpen = true;
    }
    public void CloseNotification()
    {
        isOpen = false;
        tweenWidth.PlayReverse();
        tweenAlpha.PlayReverse();
    }
    public void TweenComplete()
    {
        if (!isOpen)
        {
            gameObject.SetActive(false);
        }
    }
}
