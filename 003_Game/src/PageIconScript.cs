/// <summary>
/// Marks a page indicator as current or not. The sprite on the same object is drawn at 0.5 alpha
/// when selected and 0.25 otherwise, and selecting restarts its scale tween from the beginning.
/// </summary>
public class PageIconScript : UnityEngine.MonoBehaviour
{
    static private float SELECTED_OPACITY = 0.5f;
    static private float DESELECTED_OPACTITY = 0.25f;

    UISprite sprite;
    TweenScale scaleTween;

    void Awake()
    {
        sprite = GetComponent<UISprite>();
        scaleTween = GetComponent<TweenScale>();
    }

    public void SetSelected(bool selected)
    {
        sprite.alpha = selected ? SELECTED_OPACITY : DESELECTED_OPACTITY;

        if (selected)
        {
            scaleTween.ResetToBeginning();
            scaleTween.PlayForward();
        }
    }
}
