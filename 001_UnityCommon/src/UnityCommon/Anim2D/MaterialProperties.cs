/*
 * Key for Anim2D material caching: equality checks shader and both textures by identity, plus
 * color and render queue, and the hash mixes the same five fields.
 */
namespace UnityCommon.Anim2D
{
    using UnityEngine;

    /// <summary>
    /// Everything that makes one Anim2D material differ from another; equal properties share one
    /// cached material and one submesh.
    /// </summary>
    public struct MaterialProperties
    {
        public Shader shader;
        public Texture texture;
        public Texture alpha;
        public Color color;
        public int renderQueue;

        public override bool Equals(object obj)
        {
            if (!(obj is MaterialProperties))
            {
                return false;
            }
            MaterialProperties other = (MaterialProperties)obj;
            // ReferenceEquals skips UnityEngine.Object's overloaded ==, so two distinct assets
            // with identical content stay separate keys.
            return ReferenceEquals(shader, other.shader) && ReferenceEquals(texture, other.texture)
                && ReferenceEquals(alpha, other.alpha) && color == other.color && renderQueue == other.renderQueue;
        }

        public override int GetHashCode()
        {
            int hash = renderQueue;
            // Only a true null adds 0. The sum wraps silently on overflow, since C# is unchecked
            // by default; for example, renderQueue 3000 becomes 93000 before the shader's id is
            // added.
            hash = hash * 31 + (ReferenceEquals(shader, null) ? 0 : shader.GetInstanceID());
            hash = hash * 31 + (ReferenceEquals(texture, null) ? 0 : texture.GetInstanceID());
            hash = hash * 31 + (ReferenceEquals(alpha, null) ? 0 : alpha.GetInstanceID());
            return hash * 31 + color.GetHashCode();
        }
    }
}
