/*
 * Carries the per-use settings, baked baseline and time scale, and compares them by value,
 * including through == and !=.
 */
namespace UnityCommon.Anim2D
{
    using System;

    [Serializable]
    public class AnimData2DProperties
    {
        public bool bakedBaseline;
        public float timeScale = 1f;

        public override bool Equals(object obj)
        {
            AnimData2DProperties properties = obj as AnimData2DProperties;
            // Equality needs a non-null AnimData2DProperties with the same timeScale and
            // bakedBaseline, so two distinct objects holding 1 and false are equal.
            return ((properties != null) && ((properties.timeScale == this.timeScale) && (properties.bakedBaseline == this.bakedBaseline)));
        }

        public static bool operator ==(AnimData2DProperties left, AnimData2DProperties right)
        {
            // Two nulls are equal and a null never equals a non-null; otherwise the value-based
            // Equals decides.
            return (ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right));
        }

        public static bool operator !=(AnimData2DProperties left, AnimData2DProperties right)
        {
            return (ReferenceEquals(left, null) ? !ReferenceEquals(right, null) : !left.Equals(right));
        }
    }
}
