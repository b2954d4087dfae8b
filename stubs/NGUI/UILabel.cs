// Stands in for the NGUI package (Tasharen's UI framework for Unity): UILabel and NGUIText's
// alignment. Headless, a label keeps its text and text settings; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
        Outline,
        Outline8,
    }

    public enum Overflow
    {
        ShrinkContent,
        ResizeFreely,
    }

    string mText = "";

    public string text { get { return mText; } set { mText = value ?? ""; } }

    public int fontSize = 16;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
    public Overflow overflowMethod = Overflow.ShrinkContent;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
}

public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Center,
    }
}
