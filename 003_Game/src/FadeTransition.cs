/*
 * A TransitionKit delegate that fades the screen to a solid color, runs an optional load coroutine
 * while the screen is covered, then fades back. onScreenObscured drives the whole sequence and
 * raises OnTransitionStarted, OnScreenObscured and OnTransitionComplete in that order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using Prime31.TransitionKit;


// Fade in, fade out transition to a solid color.

public class FadeTransition : TransitionKitDelegate
{
	/// <summary>
	/// Passed as the duration of both the fade out and the fade back.
	/// </summary>
	public float duration = 1f;
	public Color fadeToColor = Color.black;
	public IEnumerator loadCoroutine;
	
	public delegate void OnTransitionStartedDelegate();
	public OnTransitionStartedDelegate OnTransitionStarted;

	public delegate void OnScreenObscuredDelegate();
	public OnScreenObscuredDelegate OnScreenObscured;

	public delegate void OnTransitionCompleteDelegate();
	public OnTransitionCompleteDelegate OnTransitionComplete;	
	
	

	public Shader shaderForTransition()
	{
        return Shader.Find( "FadeTransition" );
	}

	public Mesh meshForDisplay()
	{
		return null;
	}

	public Texture2D textureForDisplay()
	{
		return null;
	}

	public IEnumerator onScreenObscured( TransitionKit transitionKit )
	{
		if(OnTransitionStarted != null)
			OnTransitionStarted();
		
		transitionKit.material.color = fadeToColor;
		transitionKit.makeTextureTransparent();
		
		yield return transitionKit.StartCoroutine( transitionKit.tickProgressPropertyInMaterial( duration, false ) );
		
		if(OnScreenObscured != null)
			OnScreenObscured();
		
		transitionKit.makeTextureTransparent();

		if( loadCoroutine != null) //if we were passed a loadCoroutine to load an level
			yield return transitionKit.StartCoroutine( loadCoroutine );

		yield return transitionKit.StartCoroutine( transitionKit.tickProgressPropertyInMaterial( duration, true ) );

		// Hooked up only after the fade back ends, so the completion callback belongs to this
		// transition. The handler unhooks itself on its first call, so later transitions do not
		// reach this instance.
		TransitionKit.onTransitionComplete += TransitionKit_onTransitionComplete;
	}

	void TransitionKit_onTransitionComplete ()
	{
		TransitionKit.onTransitionComplete -= TransitionKit_onTransitionComplete;
		
		if(OnTransitionComplete != null)
			OnTransitionComplete();
	}	
}
