/*
 * Binds one notification preference to a toggle. Init stores the key, sets the toggle, and looks
 * up the label text under LABEL_NOTIFICATION_PREF_ followed by the key. OnToggleChange saves the
 * toggle's value under that same key.
 */
using Game;

public class NotificationPrefToggle : UnityEngine.MonoBehaviour
{
    public UILabel label;
    public UIToggle toggleWidget;

    private string notificationKey;

    public void Init(string key, bool enabled)
    {
        notificationKey = key;
        toggleWidget.value = enabled;
        label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_NOTIFICATION_PREF_" + key);
    }

    public void OnToggleChange()
    {
        GameServerState.Instance.getPlayerOptions().GetNotificationPreferences().SetPref(notificationKey, toggleWidget.value);
    }
}
