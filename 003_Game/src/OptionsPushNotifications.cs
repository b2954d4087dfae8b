/*
 * Keeps the push-notification option and its registration in step with a toggle. Init sets the
 * shown value and Start hooks the change event. Each change saves the option, then registers for
 * notifications when ticked or unregisters when not.
 */
using Game;

public class OptionsPushNotifications : UnityEngine.MonoBehaviour
{
    public UIToggle toggle;

    private void Start()
    {
        EventDelegate.Add(toggle.onChange, new EventDelegate.Callback(OnValueChange));
    }

    public void Init(bool ticked)
    {
        toggle.value = ticked;
    }

    public void OnValueChange()
    {
        GameServerState.Instance.getPlayerOptions().SetPushNotificationsEnabled(toggle.value);
        if (toggle.value)
        {
            SOLVEDEXNotifications.registerForNotifications();
        }
        else
        {
            SOLVEDEXNotifications.unregisterForNotifications();
        }
    }
}
