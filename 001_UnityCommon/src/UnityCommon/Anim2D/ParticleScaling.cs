namespace UnityCommon.Anim2D
{
    using UnityEngine;

    /// <summary>
    /// Marks a particle prefab spawned by an animation's particle node; AnimRenderer2D keeps a
    /// reference to it beside the particle system.
    /// </summary>
    public class ParticleScaling : MonoBehaviour
    {
    }
}
