/*
 * Base notification popup: Init scales it to the screen, the string overload shows localized text,
 * and Pop raises NotificationDismissed before finishing the transition.
 */
using UnityEngine;
using UnityCommon;
using UnityCommon.Singleton;

public class NotificationScript : MenuScript
{
    public UILabel notificationText_;

    override public void Init()
    {
		ScaleToScreen();
        base.Init();
    }

    public void Init(string notificationText)
    {
        Init();
        // The given string is used as a localization key; an empty result falls back to showing
        // the string itself.
        notificationText_.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(notificationText);
        if (notificationText_.text.Length == 0)
        {
            notificationText_.text = notificationText;
        }
    }

    public override void Pop()
    {
        base.Pop();

        // Raised after base.Pop and before TransitionComplete.
        if (NotificationDismissed != null)
        {
            NotificationDismissed(this);
        }

        TransitionComplete();
    }

    public void SetText(string text)
    {
        notificationText_.text = text;
    }

    public void PopNotification()
    {
        UIManager.Instance.PopSpecificMenu(this.gameObject);
    }

    public delegate void NotificationDismissedDelegate(NotificationScript sender);
    public event NotificationDismissedDelegate NotificationDismissed;
}
