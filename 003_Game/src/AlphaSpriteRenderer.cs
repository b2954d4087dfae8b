using UnityEngine;

/// <summary>
/// Shows an AlphaSprite on the SpriteRenderer beside it; a separate alpha texture goes to the
/// material's "_Alpha" texture.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AlphaSpriteRenderer : MonoBehaviour
{
    [SerializeField]
    private AlphaSprite mSprite;

    private SpriteRenderer mRenderer;

    public SpriteRenderer spriteRenderer
    {
        get
        {
            if (object.ReferenceEquals(mRenderer, null))
            {
                mRenderer = GetComponent<SpriteRenderer>();
            }
            return mRenderer;
        }
    }

    public AlphaSprite sprite
    {
        get { return mSprite; }
        set
        {
            mSprite = value;
            Apply();
        }
    }

    private void Awake()
    {
        Apply();
    }

    private void Apply()
    {
        spriteRenderer.sprite = (mSprite != null) ? mSprite.sprite : null;

        if (mSprite != null && mSprite.alpha != null)
        {
            spriteRenderer.material.SetTexture("_Alpha", mSprite.alpha);
        }
    }
}
