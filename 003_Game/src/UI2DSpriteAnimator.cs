/*
 * Picks the UI2DSprite frame from a float. Each Update floors spriteValue, and it swaps in that
 * frame only when the index has changed and lies inside sprites.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UI2DSprite))]
public class UI2DSpriteAnimator : MonoBehaviour
{
    [Sirenix.OdinInspector.ShowInInspector]
    public AlphaSprite[] sprites;
    private int spriteIndex;

    [Sirenix.OdinInspector.ShowInInspector]
    public float spriteValue;

    /// <summary>
    /// Whether the sprite should be made pixel-perfect when its frame changes.
    /// </summary>
    [Sirenix.OdinInspector.ShowInInspector]
    public bool pixelPerfect;

    private UI2DSprite sprite;

    void Awake()
    {
        this.sprite = GetComponent<UI2DSprite>();
        // The index is seeded from the starting value, so the first Update assigns nothing unless
        // the value has moved to another index.
        spriteIndex = Mathf.FloorToInt(spriteValue);
    }

    void Update()
    {
        if (sprite == null)
        {
            return;
        }
        var indexer = Mathf.FloorToInt(spriteValue);

        // Out-of-range values leave the current frame showing. For example, a spriteValue of -0.5
        // floors to -1 and is ignored.
        if (spriteIndex != indexer &&
            indexer >= 0 &&
            indexer < this.sprites.Length)
        {
            spriteIndex = indexer;
            sprite.sprite2D = sprites[spriteIndex];

            if (pixelPerfect)
            {
                sprite.MakePixelPerfect();
            }
        }
    }
}
