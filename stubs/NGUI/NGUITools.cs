// Stands in for the NGUI package (Tasharen's UI framework for Unity): NGUITools, NGUIMath,
// BetterList and NGUIDebug.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    // A copy of prefab (or a new empty object when prefab is null) as a child of parent, placed at
    // the parent's origin with unit scale and the parent's layer.
    public static GameObject AddChild(this GameObject parent, GameObject prefab)
    {
        GameObject go = prefab != null ? (GameObject)Object.Instantiate((Object)prefab) : new GameObject();
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T[] found = go.GetComponents<T>();
        return found.Length > 0 ? found[0] : go.AddComponent<T>();
    }

    // The first T on go or above it, without adding one.
    internal static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T[] found = t.GetComponents<T>();
            if (found.Length > 0)
            {
                return found[0];
            }
        }
        return null;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }

    // Destroys obj (a transform's game object for a transform); a game object is taken out of its
    // parent right away, so its siblings no longer count it.
    public static void Destroy(Object obj)
    {
        if (obj == null)
        {
            return;
        }
        if (obj is Transform)
        {
            obj = ((Transform)obj).gameObject;
        }
        if (obj is GameObject)
        {
            ((GameObject)obj).transform.parent = null;
        }
        Object.Destroy(obj);
    }

    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount > 0)
        {
            Destroy(t.GetChild(t.childCount - 1).gameObject);
        }
    }

    // The UI camera that draws the layer, else the main camera if it draws it, else the main camera.
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uiCamera in UICamera.list)
        {
            Camera cam = uiCamera.GetComponent<Camera>();
            if (cam != null && (cam.cullingMask & mask) != 0)
            {
                return cam;
            }
        }
        return Camera.main;
    }

    // Widgets keep no cached parent here, so there is nothing to refresh.
    public static void MarkParentAsChanged(GameObject go)
    {
    }
}

public static class NGUIMath
{
    // The box around the widgets in content (and, with considerChildren, its children), in
    // relativeTo's space; empty at the origin when there are none.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return CalculateRelativeWidgetBounds(relativeTo, content, false, true);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive, bool considerChildren)
    {
        UIWidget[] widgets = considerChildren ? content.GetComponentsInChildren<UIWidget>(considerInactive) : content.GetComponents<UIWidget>();
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        bool any = false;
        foreach (UIWidget w in widgets)
        {
            if (!considerInactive && !w.enabled)
            {
                continue;
            }
            foreach (Vector3 corner in w.localCorners)
            {
                Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
                min = any ? Vector3.Min(min, p) : p;
                max = any ? Vector3.Max(max, p) : p;
                any = true;
            }
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }

    // How far to move the rectangle (minRect, maxRect) so it lies inside the area (minArea, maxArea).
    // A rectangle larger than the area along an axis is lined up with the area's left or top edge.
    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        float x = 0f;
        if (maxRect.x - minRect.x > maxArea.x - minArea.x)
        {
            x = minArea.x - minRect.x;
        }
        else if (minRect.x < minArea.x)
        {
            x = minArea.x - minRect.x;
        }
        else if (maxRect.x > maxArea.x)
        {
            x = maxArea.x - maxRect.x;
        }
        float y = 0f;
        if (maxRect.y - minRect.y > maxArea.y - minArea.y)
        {
            y = maxArea.y - maxRect.y;
        }
        else if (minRect.y < minArea.y)
        {
            y = minArea.y - minRect.y;
        }
        else if (maxRect.y > maxArea.y)
        {
            y = maxArea.y - maxRect.y;
        }
        return new Vector2(x, y);
    }
}

// A list with NGUI's size field name.
public class BetterList<T> : List<T>
{
    public int size { get { return Count; } }
}

public static class NGUIDebug
{
    public static void Log(params object[] objs)
    {
        Debug.Log(string.Join(", ", objs));
    }
}
