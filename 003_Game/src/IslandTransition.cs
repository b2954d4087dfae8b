/*
 * TransitionKit delegate for island changes that renders with the IslandTransitionRipple shader
 * and supplies no mesh or texture of its own.
 */
using UnityEngine;
using System.Collections;
using Prime31.TransitionKit;

public class IslandTransition : TransitionKitDelegate
{
    public delegate void OnScreenObscuredDelegate();
    public OnScreenObscuredDelegate OnScreenObscured;
    public delegate void OnTransitionCompleteDelegate();
    public OnTransitionCompleteDelegate OnTransitionComplete;

    public float duration = 3f;
    public float speed = 2;
    public float amplitude = 80;

    public Shader shaderForTransition()
    {
        return Shader.Find("IslandTransitionRipple");
    }

    public Mesh meshForDisplay()
    {
        return null;
    }

    public Texture2D textureForDisplay()
    {
        return null;
    }

    /// <summary>
    /// Raises OnScreenObscured, freezes the captured frame by stopping the camera from clearing,
    /// runs the material's progress over duration seconds, then subscribes to the static completion
    /// event.
    /// </summary>
    public IEnumerator onScreenObscured(TransitionKit transitionKit)
    {
        if (OnScreenObscured != null)
        {
            OnScreenObscured();
        }

        // turn off the external camera and grab the backbuffer.
        transitionKit.transitionKitCamera.clearFlags = CameraClearFlags.Nothing;
        yield return transitionKit.StartCoroutine(transitionKit.tickProgressPropertyInMaterial(duration, false));
        TransitionKit.onTransitionComplete += TransitionKit_onTransitionComplete;
    }

    /// <summary>
    /// Unsubscribes itself first, so OnTransitionComplete fires once per transition.
    /// </summary>
    void TransitionKit_onTransitionComplete()
    {
        TransitionKit.onTransitionComplete -= TransitionKit_onTransitionComplete;
        if (OnTransitionComplete != null)
        {
            OnTransitionComplete();
        }
    }
}
