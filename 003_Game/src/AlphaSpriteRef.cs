/// <summary>
/// Weak reference to an AlphaSprite asset (item icons), loaded through the DLC lookup.
/// </summary>
[System.Serializable]
public class AlphaSpriteRef : DLC.ObjectRef<AlphaSprite> { }
