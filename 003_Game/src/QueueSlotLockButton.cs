/// <summary>
/// Holds the cost label and icon that QueueSlotScript.ShowUnlockButton fills in for unlocking a
/// slot.
/// </summary>
public class QueueSlotLockButton : UnityEngine.MonoBehaviour
{
    public UILabel costLabel;
    public UI2DSprite costItemSprite;
}
