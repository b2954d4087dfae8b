// Stands in for the NGUI package (Tasharen's UI framework for Unity): UIRect, the base of widgets
// and panels, with its four edge anchors.
using UnityEngine;

public class UIRect : MonoBehaviour
{
    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart,
    }

    // One edge anchor: the edge sits at relative * the target's size + absolute pixels.
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public virtual float alpha { get; set; } = 1f;

    public bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    public UIRect parent { get { return transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent.gameObject) : null; } }

    public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }

    // Size of the rectangle in its own pixels; widgets have a width and height, panels a view size.
    internal virtual Vector2 rectSize { get { return Vector2.zero; } }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go != null ? go.transform : null);
    }

    public void SetAnchor(Transform t)
    {
        leftAnchor.Set(t, 0f, 0f);
        rightAnchor.Set(t, 1f, 0f);
        bottomAnchor.Set(t, 0f, 0f);
        topAnchor.Set(t, 1f, 0f);
        UpdateAnchors();
    }

    public virtual void UpdateAnchors()
    {
    }

    public void ResetAndUpdateAnchors()
    {
        UpdateAnchors();
    }

    protected virtual void OnEnable()
    {
        if (updateAnchors == AnchorUpdate.OnEnable && isAnchored)
        {
            UpdateAnchors();
        }
    }

    protected virtual void Start()
    {
        if (isAnchored)
        {
            UpdateAnchors();
        }
    }

    protected virtual void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate && isAnchored)
        {
            UpdateAnchors();
        }
    }

    // The anchored size along one axis: (far edge) - (near edge), measured on the anchor targets.
    protected static float AnchorSpan(AnchorPoint near, AnchorPoint far, bool horizontal)
    {
        return Edge(far, horizontal) - Edge(near, horizontal);
    }

    static float Edge(AnchorPoint a, bool horizontal)
    {
        UIRect[] rects = a.target.GetComponents<UIRect>();
        Vector2 size = rects.Length > 0 ? rects[0].rectSize : Vector2.zero;
        return (horizontal ? size.x : size.y) * a.relative + a.absolute;
    }
}
