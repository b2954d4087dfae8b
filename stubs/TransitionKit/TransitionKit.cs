// Stand-in for Prime31 TransitionKit (namespace Prime31.TransitionKit): runs a transition
// delegate's onScreenObscured coroutine on its own camera and material, then raises
// onTransitionComplete.
using System;
using System.Collections;
using UnityEngine;

namespace Prime31.TransitionKit
{
    public interface TransitionKitDelegate
    {
        Shader shaderForTransition();
        IEnumerator onScreenObscured(TransitionKit transitionKit);
    }

    public class TransitionKit : MonoBehaviour
    {
        /// <summary>
        /// Raised when a transition has finished and its camera and material are put away.
        /// </summary>
        public static event Action onTransitionComplete;

        static TransitionKit _instance;

        /// <summary>
        /// The camera that draws the transition; enabled only while one runs.
        /// </summary>
        public Camera transitionKitCamera;

        /// <summary>
        /// The transition's material, made from the delegate's shader when a transition starts.
        /// </summary>
        public Material material;

        /// <summary>
        /// True while the delegate's onScreenObscured coroutine runs.
        /// </summary>
        public bool waitingForDelegate;

        public static TransitionKit instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("TransitionKit");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<TransitionKit>();
                    _instance.transitionKitCamera = go.AddComponent<Camera>();
                    _instance.transitionKitCamera.enabled = false;
                }
                return _instance;
            }
        }

        public void transitionWithDelegate(TransitionKitDelegate transitionKitDelegate)
        {
            transitionKitCamera.enabled = true;
            material = new Material(transitionKitDelegate.shaderForTransition());
            StartCoroutine(runTransition(transitionKitDelegate));
        }

        IEnumerator runTransition(TransitionKitDelegate transitionKitDelegate)
        {
            Material own = material;
            waitingForDelegate = true;
            yield return StartCoroutine(transitionKitDelegate.onScreenObscured(this));
            waitingForDelegate = false;

            // A transition started meanwhile keeps its camera and material.
            if (material == own)
            {
                transitionKitCamera.enabled = false;
                material = null;
            }
            if (onTransitionComplete != null)
            {
                onTransitionComplete();
            }
        }

        /// <summary>
        /// Would clear the grabbed screen so only the material's color shows; nothing is rendered
        /// here, so no screen is grabbed.
        /// </summary>
        public void makeTextureTransparent()
        {
        }

        /// <summary>
        /// Runs the material's _Progress from 0 to 1 (or 1 to 0 when reversed) over duration.
        /// </summary>
        public IEnumerator tickProgressPropertyInMaterial(float duration, bool reverseDirection = false)
        {
            float elapsed = 0;
            while (elapsed < duration)
            {
                float progress = elapsed / duration;
                material.SetFloat("_Progress", reverseDirection ? 1 - progress : progress);
                yield return null;
                elapsed += Time.deltaTime;
            }
            material.SetFloat("_Progress", reverseDirection ? 0 : 1);
        }
    }
}
