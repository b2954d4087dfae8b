using System.Runtime.CompilerServices;

/// <summary>
/// Lets an NGUI 2D sprite show an icon given by its DLC reference. Each sprite keeps its own
/// loader, so a newer load replaces one still pending.
/// </summary>
public static class UI2DSpriteExtensions
{
    private static ConditionalWeakTable<UI2DSprite, AlphaSpriteLoader> loaders = new ConditionalWeakTable<UI2DSprite, AlphaSpriteLoader>();

    public static void load(this UI2DSprite sprite, AlphaSpriteRef spriteRef)
    {
        AlphaSpriteLoader loader = loaders.GetValue(sprite, s => new AlphaSpriteLoader());
        loader.load(sprite, spriteRef, (AlphaSprite loaded) =>
        {
            if (sprite != null)
            {
                sprite.sprite2D = loaded;
            }
        });
    }
}
