// Not a stand-in for an outside package: the game's own AlphaSprite asset type (003_Game). It sits in
// the stubs project because the NGUI stand-in shows it (UI2DSprite.sprite2D,
// UIButton.normalSprite2D) and the stubs project cannot reference the game.
using UnityEngine;

/// <summary>
/// A sprite with an optional separate alpha texture (the colour texture then carries no alpha).
/// </summary>
public class AlphaSprite : ScriptableObject
{
    public Sprite sprite;
    public Texture2D alpha;

    /// <summary>
    /// Drops the sprite and alpha texture it holds.
    /// </summary>
    public void clear()
    {
        sprite = null;
        alpha = null;
    }

    /// <summary>
    /// A plain sprite, which has no separate alpha texture, wrapped on the fly.
    /// </summary>
    public static implicit operator AlphaSprite(Sprite sprite)
    {
        if ((object)sprite == null)
        {
            return null;
        }

        AlphaSprite alphaSprite = ScriptableObject.CreateInstance<AlphaSprite>();
        alphaSprite.sprite = sprite;
        alphaSprite.name = sprite.name;
        return alphaSprite;
    }
}
