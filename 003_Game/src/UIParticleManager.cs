using UnityEngine;
using UnityCommon.Singleton;

/// <summary>
/// Plays particle effects in the UI: each effect is made from its prefab, either on a UI object or
/// at a point of the screen. The effect prefabs remove themselves when done (ParticleExpiration).
/// </summary>
public class UIParticleManager : SingletonBehaviour<UIParticleManager>
{
    /// <summary>
    /// Plays the effect as a child of parent, so it follows that object.
    /// </summary>
    public GameObject SpawnParticleSystem(GameObject particlePrefab, GameObject parent)
    {
        if (particlePrefab == null || parent == null)
        {
            return null;
        }

        return NGUITools.AddChild(parent, particlePrefab);
    }

    /// <summary>
    /// Plays the effect on the UI root at a viewport point (0..1 across the screen).
    /// </summary>
    public GameObject SpawnParticleSystem(GameObject particlePrefab, Vector3 viewportPosition)
    {
        if (particlePrefab == null || UICamera.mainCamera == null)
        {
            return null;
        }

        GameObject particles = NGUITools.AddChild(UIManager.Instance.gameObject, particlePrefab);
        Vector3 world = UICamera.mainCamera.ViewportToWorldPoint(viewportPosition);
        particles.transform.position = new Vector3(world.x, world.y, particles.transform.position.z);
        return particles;
    }
}
