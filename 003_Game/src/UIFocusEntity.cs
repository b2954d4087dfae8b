/*
 * Asks the main camera's CameraScroller to focus on an entity at the configured offset. It passes
 * the zoom setting, or 0 when useZoom is off, and a null target does nothing.
 */
using UnityEngine;

public class UIFocusEntity : MonoBehaviour
{
    public Vector2 targetCameraOffset;
    [Range(0.4f, 1.5f)]
    public float targetCameraZoom;

    public bool useZoom = true;

    public void Focus(UIGameEntity target)
    {
        var cameraScroller = Camera.main.GetComponent<CameraScroller>();

        if (target != null)
        {
            if (useZoom)
            {
                cameraScroller.FocusOn(target, targetCameraOffset, targetCameraZoom, 1f);
            }
            else
            {
                cameraScroller.FocusOn(target, targetCameraOffset, 0f, 1f);
            }
        }
    }
}
