/// <summary>
/// Weak reference to an AlphaSprite asset (item icons), loaded through the DLC lookup.
/// </summary>
[System.Serializable]
public class AlphaSpriteRef : DLC.ObjectRef<AlphaSprite>
{
    /// <summary>
    /// True when no icon is set.
    /// </summary>
    public bool IsNull
    {
        get { return !this; }
    }
}
