/*
 * Mirrors the mute-ambience player option in a toggle. Init sets the shown value, and Start hooks
 * the toggle's change event so that each change is written back through SetMuteAmbience.
 */
using Game;

public class OptionsMuteAmbiance : UnityEngine.MonoBehaviour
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
        GameServerState.Instance.getPlayerOptions().SetMuteAmbience(toggle.value);
    }
}
