namespace UnityCommon.Anim2D
{
    using UnityEngine;

    /// <summary>
    /// World axes the 2D animations are laid out on: x of the animation runs along GlobalDirRight,
    /// y along GlobalDirUp, and the animation faces GlobalDirForward.
    /// </summary>
    public static class Anim2DConstants
    {
        public static readonly Vector3 GlobalDirRight = Vector3.right;
        public static readonly Vector3 GlobalDirUp = Vector3.up;
        public static readonly Vector3 GlobalDirForward = Vector3.forward;
    }
}
