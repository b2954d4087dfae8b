// Stands in for the NGUI package (Tasharen's UI framework for Unity): UIPanel, UIRoot, UICamera and
// UIAnchor. Headless there is no clipping region and no input, so a panel's view is the screen in
// UI units and the UI cameras are the enabled UICamera components.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;
    public int sortingOrder;
    public Vector2 clipSoftness = new Vector2(4f, 4f);

    public float width { get { return GetViewSize().x; } }

    public float height { get { return GetViewSize().y; } }

    internal override Vector2 rectSize { get { return GetViewSize(); } }

    public Vector2 GetViewSize()
    {
        float scale = UIRoot.GetPixelSizeAdjustment(gameObject);
        return new Vector2(Screen.width * scale, Screen.height * scale);
    }

    // Nothing is drawn headless, so there are no draw calls to rebuild.
    public void Refresh()
    {
    }

    public void RebuildAllDrawCalls()
    {
    }
}

public class UIRoot : MonoBehaviour
{
    // The height of the screen in UI units.
    int mManualHeight = 720;

    public int activeHeight { get { return mManualHeight; } }

    // UI units per screen pixel under the root above go.
    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        if (root == null || Screen.height <= 0)
        {
            return 1f;
        }
        return (float)root.activeHeight / Screen.height;
    }
}

public class UICamera : MonoBehaviour
{
    internal static readonly List<UICamera> list = new List<UICamera>();

    public bool useMouse = true;
    public bool useTouch = true;

    // The camera of the first enabled UICamera, or null when there is none.
    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera uiCamera in list)
            {
                Camera cam = uiCamera.GetComponent<Camera>();
                if (cam != null)
                {
                    return cam;
                }
            }
            return null;
        }
    }

    // The camera of the event being handled; no event runs headless, so the main UI camera.
    public static Camera currentCamera
    {
        get { return mainCamera; }
    }

    // True when a ray from the screen point through a UI camera hits a collider that camera sees.
    public static bool Raycast(Vector3 inPos)
    {
        foreach (UICamera uiCamera in list)
        {
            Camera cam = uiCamera.GetComponent<Camera>();
            RaycastHit hit;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(inPos), out hit, float.PositiveInfinity, cam.cullingMask))
            {
                return true;
            }
        }
        return false;
    }

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }
}

public class UIAnchor : MonoBehaviour
{
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;
}
