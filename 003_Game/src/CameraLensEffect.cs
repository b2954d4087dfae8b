/*
 * Runs every rendered camera frame through a material built from the assigned shader, and pushes
 * the lens diameter, fade diameter and blocking colour into it on each frame.
 */
using UnityEngine;

public class CameraLensEffect : MonoBehaviour
{
    public Shader cameraLensShader;
    public float lensDiameter;
    public float fadeDiameter;
    public Color lensBlockingColor; // includes alpha

    private Material material;

    void Awake()
    {
        // The material is built once, so cameraLensShader must be assigned before this component
        // wakes.
        material = new Material(cameraLensShader);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_LensDiameter", lensDiameter);
        material.SetFloat("_FadeDiameter", fadeDiameter);
        material.SetVector("_LensBlockingColor", lensBlockingColor);
        Graphics.Blit(source, destination, material);
    }
}
