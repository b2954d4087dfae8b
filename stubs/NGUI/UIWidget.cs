// Stands in for the NGUI package (Tasharen's UI framework for Unity): UIWidget and the sprite and
// texture widgets. Headless, a widget keeps its colour, size, depth and pivot; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public delegate void OnDimensionsChanged();

    public OnDimensionsChanged onChange;

    Color mColor = Color.white;
    int mWidth = 100;
    int mHeight = 100;

    public Color color { get { return mColor; } set { mColor = value; } }

    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

    public int depth { get; set; }

    public Pivot pivot { get; set; } = Pivot.Center;

    public int width { get { return mWidth; } set { SetDimensions(value, mHeight); } }

    public int height { get { return mHeight; } set { SetDimensions(mWidth, value); } }

    public Material material { get; set; }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    internal override Vector2 rectSize { get { return localSize; } }

    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }

    // The widget's corners in its own space: bottom-left, top-left, top-right, bottom-right.
    internal Vector3[] localCorners
    {
        get
        {
            int p = (int)pivot;
            float x0 = -mWidth * (p % 3) * 0.5f;
            float y0 = -mHeight * (2 - p / 3) * 0.5f;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public void SetDimensions(int w, int h)
    {
        if (w == mWidth && h == mHeight)
        {
            return;
        }
        mWidth = w;
        mHeight = h;
        if (onChange != null)
        {
            onChange();
        }
    }

    // Nothing is drawn headless, so there is no geometry to rebuild.
    public void MarkAsChanged()
    {
    }

    public virtual void MakePixelPerfect()
    {
    }

    // One frame's work for this widget right away: its anchors.
    public void Tick()
    {
        if (isAnchored)
        {
            UpdateAnchors();
        }
    }

    public override void UpdateAnchors()
    {
        int w = mWidth;
        int h = mHeight;
        if (leftAnchor.target != null && rightAnchor.target != null)
        {
            w = Mathf.Max(2, Mathf.RoundToInt(AnchorSpan(leftAnchor, rightAnchor, true)));
        }
        if (bottomAnchor.target != null && topAnchor.target != null)
        {
            h = Mathf.Max(2, Mathf.RoundToInt(AnchorSpan(bottomAnchor, topAnchor, false)));
        }
        SetDimensions(w, h);
    }
}

public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }
}
