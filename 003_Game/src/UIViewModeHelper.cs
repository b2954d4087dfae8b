using UnityEngine;

/// <summary>
/// Shows or hides a HUD element for view mode without deactivating it, so its own scripts keep
/// running: the widget fades out and its colliders stop taking touches.
/// </summary>
public class UIViewModeHelper : MonoBehaviour
{
    public void Toggle(bool enabled)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = enabled ? 1f : 0f;
        }

        foreach (BoxCollider box in GetComponentsInChildren<BoxCollider>(true))
        {
            box.enabled = enabled;
        }
    }
}
