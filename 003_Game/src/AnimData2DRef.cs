/// <summary>
/// Weak reference to a 2D animation asset, loaded through the DLC lookup.
/// </summary>
[System.Serializable]
public class AnimData2DRef : DLC.ObjectRef<UnityCommon.Anim2D.AnimData2D> { }
