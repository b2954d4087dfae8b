/*
 * Plays a particle system on request, defaulting to the one on the same GameObject, and does
 * nothing if there is none.
 */
using UnityEngine;

public class PlayParticleSystem : MonoBehaviour
{
    public ParticleSystem particleSystem;

    private void Awake()
    {
        if (particleSystem == null) particleSystem = GetComponent<ParticleSystem>();
    }

    public void Play()
    {
        if(particleSystem != null)
        {
            particleSystem.Play();
        }
    }
}
