/*
 * Places a UI element over a world point. The main camera projects the point to the screen,
 * UICamera's main camera maps it back into world space, and the result is converted into the
 * parent's local space with z set to zero. When useScale is on, the element also shrinks as the
 * CameraScroller zoom grows, within scaleRange. The base class follows the fixed point given to
 * Init, while subclasses override Update to supply a moving target.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFollowPosition : MonoBehaviour
{
    [System.Serializable]
    public struct RangeFloat
    {
        [Sirenix.OdinInspector.PropertyRange(0, 1)]public float min;
        [Sirenix.OdinInspector.PropertyRange(0, 1)]public float max;
    }

    [Sirenix.OdinInspector.ShowInInspector]
    public bool useScale = true;

    [Sirenix.OdinInspector.ShowInInspector]
    [Sirenix.OdinInspector.ShowIf("UseScale")]
    public RangeFloat scaleRange = new RangeFloat() { min = 0, max = 1f };

    /// <summary>
    /// The ShowIf attribute names this method, so scaleRange appears in the inspector only when
    /// useScale is on.
    /// </summary>
    private bool UseScale()
    {
        return this.useScale;
    }

    protected Vector2 localOffset;
    private Vector3 targetPos;

    public void Init(Vector3 target, Vector2 localOffset)
    {
        this.targetPos = target;
        this.localOffset = localOffset;
    }

    protected virtual void Update()
    {
        UpdatePosition(this.targetPos);
    }

    protected void UpdatePosition(Vector3 newPos)
    {
        var screenPt = Camera.main.WorldToScreenPoint(newPos);

        var parentTransform = gameObject.transform.parent;

        var localPt = parentTransform.InverseTransformPoint(UICamera.mainCamera.ScreenToWorldPoint(screenPt));
        localPt.z = 0;

        gameObject.transform.localPosition = localPt;

        if (useScale)
        {
            // always at least 25% gap.
            var scroller = Camera.main.GetComponent<CameraScroller>();
            var totalGap = scroller.maxZoom - scroller.minZoom;
            var curGap = scroller.CurrentZoom;
            // Maps minimum zoom to scale 1 and maximum zoom to 0.25. For example, with minZoom 1,
            // maxZoom 3 and CurrentZoom 2: (2-1)/2 = 0.5, and 0.25 + 0.5*0.75 = 0.625, which is
            // then clamped to scaleRange.
            var newScale = 0.25f + (1f - ((curGap - scroller.minZoom) / totalGap)) * 0.75f;
            newScale = Mathf.Clamp(newScale, this.useScale ? this.scaleRange.min : 0, this.useScale ? this.scaleRange.max : float.MaxValue);
            gameObject.transform.localScale = new Vector3(newScale, newScale, newScale);
        }
    }

    public void ForceUpdate()
    {
        Update();
    }

    public void SetScaleRange(float minScale, float maxScale)
    {
        this.useScale = true;

        this.scaleRange.min = Mathf.Clamp(minScale, 0f, 1f);
        this.scaleRange.max = Mathf.Clamp(maxScale, 0f, 1f);

        // Keeps min no larger than max. For example, (0.8, 0.5) becomes 0.5 to 0.5.
        if (this.scaleRange.min > this.scaleRange.max)
        {
            this.scaleRange.min = this.scaleRange.max;
        }
    }

}
