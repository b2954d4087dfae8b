/// <summary>
/// A notification with a resend choice. Resend raises OnResend and pops the notification, and any
/// later Pop only completes the transition.
/// </summary>
public class EmailResendNotificationScript : NotificationScript
{
    private bool resendPicked = false;

    public event NotificationDismissedDelegate OnResend;

    public void Resend()
    {
        resendPicked = true;

        if (OnResend != null)
        {
            OnResend(this);
        }
        base.Pop();
    }

    public override void Pop()
    {
        if (!resendPicked)
            base.Pop();
        else
            TransitionComplete();
    }
}
