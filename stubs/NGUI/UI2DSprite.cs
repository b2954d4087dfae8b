// Stands in for the NGUI package (Tasharen's UI framework for Unity): UI2DSprite. The project's copy
// of NGUI shows the game's AlphaSprite (a sprite with a separate alpha texture, stubs/GameTypes)
// rather than a plain Sprite.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
    public AlphaSprite sprite2D;

    public Shader shader { get; set; }

    // Sizes the widget to its sprite's pixels.
    public override void MakePixelPerfect()
    {
        if (sprite2D != null && sprite2D.sprite != null)
        {
            SetDimensions(Mathf.RoundToInt(sprite2D.sprite.rect.width), Mathf.RoundToInt(sprite2D.sprite.rect.height));
        }
    }
}
