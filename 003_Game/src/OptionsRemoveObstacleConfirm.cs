/// <summary>
/// Shows the remove-obstacle confirmation option in a toggle, reading it once in Start, and saves
/// the toggle's value whenever ToggleValueChanged is called.
/// </summary>
public class OptionsRemoveObstacleConfirm : UnityEngine.MonoBehaviour
{
    public UIToggle toggle;

    private void Start()
    {
        Options.PlayerOptions options = Game.GameServerState.Instance.getPlayerOptions();
        toggle.value = options.RemoveObstacleConfirmation;
    }

    public void ToggleValueChanged()
    {
        Game.GameServerState.Instance.getPlayerOptions().SetRemoveObstacleConfirmation(toggle.value);
    }
}
