/*
 * Keeps a UI particle system's size and emission in step with inspector values and drives a die
 * sprite's fill from this object's horizontal position, in edit mode as well. Update compares the
 * public fields with cached copies and pushes settings only when one differs; the fill is set
 * every frame.
 */
using UnityEngine;
using Sirenix.OdinInspector;

[RequireComponent(typeof(UIParticleSystem))]
[ExecuteInEditMode]
public class ZodiacDieSparks : MonoBehaviour
{
    [ShowInInspector]
    public UI2DSprite dieSprite;

    UIParticleSystem _ps;
    [ShowInInspector]
    public float width = 5.0f;
    [ShowInInspector]
    public float height = 100.0f;
    [ShowInInspector]
    public bool emissionEnabled = true;

    /// <summary>
    /// These cached values differ from the field defaults above, so with those defaults the first
    /// Update applies all settings.
    /// </summary>
    float m_width = 0;
    float m_height = 0;
    bool m_emissionEnabled = false;

    void Awake()
    {
        _ps = GetComponent<UIParticleSystem>();
    }

    void Update()
    {
        bool refresh = false;
        if (width != m_width)
        {
            m_width = width;
            refresh = true;
        }
        if (height != m_height)
        {
            m_height = height;
            refresh = true;
        }
        if (emissionEnabled != m_emissionEnabled)
        {
            m_emissionEnabled = emissionEnabled;
            refresh = true;
        }
        if (refresh)
        {
            // The UI system takes whole numbers, so its size is floored; the particle shapes below
            // get the unfloored values.
            _ps.width = Mathf.FloorToInt(m_width);
            _ps.height = Mathf.FloorToInt(m_height);

            ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; ++i)
            {
                ParticleSystem ps = particleSystems[i];
                ParticleSystem.ShapeModule shape = ps.shape;
                Vector3 scale = shape.scale;
                scale.x = m_width;
                scale.y = m_height;
                shape.scale = scale;

                ParticleSystem.EmissionModule emission = ps.emission;
                emission.enabled = m_emissionEnabled;
            }

        }

        // Maps local x across the sprite's width to a fill from 0 to 1. With a width of 100, x =
        // -50 gives 0, x = 0 gives 0.5 and x = 50 gives 1. The value is not clamped here.
        float prog = ((dieSprite.width / 2.0f) + transform.localPosition.x) / dieSprite.width;
        dieSprite.fillAmount = prog;
    }
}
