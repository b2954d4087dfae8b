/*
 * Destroys its GameObject, checking every frame, either once its particle system stops being alive
 * or once a set number of seconds has passed, depending on expirationType.
 */
using UnityEngine;

using Sirenix.OdinInspector;

public class ParticleExpiration : MonoBehaviour
{
    public enum ExpirationType
    {
        SystemLife,
        Time
    }

    [ShowInInspector]
    public ExpirationType expirationType;

    [ShowInInspector]
    [ShowIf("ShowTime")] 
    public float expirationTime;
    public ParticleSystem particleSystem;

    float startTime = -1;
    /// <summary>
    /// Odin's ShowIf uses this, so expirationTime appears in the Inspector only in Time mode.
    /// </summary>
    bool ShowTime()
    {
        return expirationType == ExpirationType.Time;
    }

    private void Awake()
    {
        if(particleSystem == null)
        {
            particleSystem = GetComponent<ParticleSystem>();
        }
    }

    void Update()
    {
        switch(expirationType)
        {
            case ExpirationType.SystemLife:
                {
                    // IsAlive(false) checks only this system and ignores child particle systems.
                    if(particleSystem.IsAlive(false) == false)
                    {
                        Destroy(gameObject);
                    }
                }
            break;
            case ExpirationType.Time:
                {
                    // Timing starts at the first Update rather than at Awake; with expirationTime
                    // 2 and a first Update at 5.0, the object is destroyed at 7.0 or later.
                    if(startTime < 0)
                    {
                        startTime = Time.time;
                    }

                    if(Time.time - startTime >= expirationTime)
                    {
                        Destroy(gameObject);
                    }
                }
            break;
        }
    }
}
