// Stands in for the NGUI package (Tasharen's UI framework for Unity): UIScrollView, UIDragScrollView
// and UICenterOnChild. Headless nothing is dragged: the view moves only when code moves it, and a
// panel has no clipping region, so content never lies outside it.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public bool restrictWithinPanel = true;
    public float momentumAmount = 35f;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public UIProgressBar horizontalScrollBar;
    public OnDragNotification onDragStarted;

    Vector3 mStartPosition;
    bool mStarted;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // Nothing sets a movement, so the view keeps NGUI's default: horizontal only.
    public bool shouldMoveVertically { get { return false; } }

    // The point of the content (in this object's parent space) that sits at the view's centre.
    internal Vector3 viewCenter
    {
        get
        {
            KeepStart();
            return mStartPosition - transform.localPosition;
        }
    }

    void Awake()
    {
        KeepStart();
    }

    void KeepStart()
    {
        if (!mStarted)
        {
            mStarted = true;
            mStartPosition = transform.localPosition;
        }
    }

    // Moves the content back to where it started.
    public void ResetPosition()
    {
        KeepStart();
        MoveRelative(mStartPosition - transform.localPosition);
    }

    public void MoveRelative(Vector3 relative)
    {
        KeepStart();
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null && p.onClipMove != null)
        {
            p.onClipMove(p);
        }
    }

    // Content never lies outside a panel without a clipping region, so nothing moves.
    public bool RestrictWithinBounds(bool instant)
    {
        return false;
    }

    // Content bounds are measured when needed, so there is nothing cached to drop.
    public void InvalidateBounds()
    {
    }

    // The scroll bars follow the content only while dragging, which doesn't happen headless.
    public void UpdateScrollbars()
    {
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public delegate void OnFinished();

    public OnCenterCallback onCenter;
    public OnFinished onFinished;

    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    // Centres on the child nearest to the view's centre.
    public void Recenter()
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        Transform best = null;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!t.gameObject.activeInHierarchy)
            {
                continue;
            }
            Vector3 offset = sv != null ? sv.transform.InverseTransformPoint(t.position) - sv.viewCenter : t.localPosition;
            float distance = offset.sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = t;
            }
        }
        if (best != null)
        {
            CenterOn(best);
        }
    }

    // Moves the scroll view so target sits at the view's centre, at once (there is no spring
    // motion headless), then reports it through onCenter and onFinished.
    public void CenterOn(Transform target)
    {
        if (target == null)
        {
            return;
        }
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (sv != null)
        {
            Vector3 offset = sv.transform.InverseTransformPoint(target.position) - sv.viewCenter;
            offset.y = 0f;
            offset.z = 0f;
            sv.MoveRelative(-offset);
        }
        mCenteredObject = target.gameObject;
        if (onCenter != null)
        {
            onCenter(mCenteredObject);
        }
        if (onFinished != null)
        {
            onFinished();
        }
    }
}
