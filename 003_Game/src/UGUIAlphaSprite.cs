/*
 * Shows an AlphaSprite on the sibling UGUI Image. The sprite's texture and its separate alpha
 * texture are paired in a material taken from Anim2DMaterialCache. Assigning sprite or shader
 * rebuilds that material: the previous one is returned to the cache, the Image's sprite is
 * replaced, and a new material is created only when an alpha texture exists. Awake and OnEnable
 * reapply the stored sprite, and OnDisable gives the material back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Anim2D;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class UGUIAlphaSprite : MonoBehaviour
{
    private Image mRender;
    public Image renderer
    {
        get
        {
            // The Image is fetched on first use, so the property works even when called before
            // Awake.
            if (object.ReferenceEquals(this.mRender, null))
            {
                this.mRender = this.GetComponent<Image>();
            }

            return this.mRender;
        }
    }

    [HideInInspector]
    public AlphaSprite mSprite = null;
    [Sirenix.OdinInspector.ShowInInspector]
    public Shader shader
    {
        get
        {
            return this.mShader;
        }

        set
        {
            this.mShader = value;
            // Assigning the current sprite again runs its setter, which rebuilds the material with
            // the new shader.
            this.sprite = this.mSprite;
        }
    }

    [HideInInspector]
    public Shader mShader = null;
    [Sirenix.OdinInspector.ShowInInspector]
    public AlphaSprite sprite
    {
        get
        {
            return mSprite;
        }

        set
        {
            clearMaterial();
            mSprite = value;
            renderer.sprite = mSprite != null ? mSprite.sprite : null;

            if (mSprite != null && mSprite.sprite != null && mSprite.sprite.texture != null)
            {
                Texture alpha = mSprite.alpha;

                // Without an alpha texture, the Image keeps the null material set by clearMaterial
                // above.
                if (alpha != null)
                {
                    var mat = new MaterialProperties();
                    mat.texture = mSprite.sprite.texture;
                    mat.alpha = alpha;
                    mat.shader = this.mShader;
                    mat.color = Color.white;
                    this.renderer.material = Anim2DMaterialCache.CreateMaterial(mat, false);
                }
            }
        }
    }

    private void clearMaterial()
    {
        if (this.renderer.material != null)
        {
            Anim2DMaterialCache.ReturnMaterial(this.renderer.material, false);
            this.renderer.material = null;
        }
    }

    private void OnDisable()
    {
        this.clearMaterial();
    }

    private void OnEnable()
    {
        this.updateAlpha();
    }

    private void Awake()
    {
        this.updateAlpha();
    }

    private void updateAlpha()
    {
        this.sprite = mSprite;
    }
}
