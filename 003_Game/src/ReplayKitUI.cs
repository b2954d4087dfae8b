/*
 * Drives a screen-recording button from a small state machine: unavailable, ready, recording and
 * preview. Start picks UNAVAILABLE or READY from ReplayKitIsAvailable, subscribes to the scene's
 * ReplayKitListener and draws the button. Each status string the listener forwards changes the
 * state and redraws the button through UpdateReplayKitStatus. Start and stop requests are sent
 * back through the same listener delegate as "Start" and "Stop", so every state change takes one
 * path. While recording, a Pulse coroutine scales the recording light. Awake destroys the game
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReplayKitUI : MonoBehaviour
{
	enum State
	{
		REPLAYKIT_UNAVAILABLE,
		REPLAYKIT_READY,
		REPLAYKIT_RECORDING,
		REPLAYKIT_PREVIEW,
	}

	State state;
	public AlphaSprite readySprite;
	public AlphaSprite recordingSprite;
	public UI2DSprite recordingLight;
	private Vector3 recordingLightScale;
	public UILabel recordingLabel;
	public GameObject statusIcon;

	public ReplayKitListener listener;

	public bool hideWhenNotRecording;

	private Coroutine pulseCoroutine;

	void Awake()
	{
		NGUITools.Destroy(this.gameObject);
	}

	// Use this for initialization
	void Start () 
	{
		listener = GameObject.FindObjectOfType<ReplayKitListener>();
		if(recordingLight != null)
		{
			recordingLightScale = recordingLight.transform.localScale;
		}


		if(ReplayKitIsAvailable() == false)
		{
			Debug.Log ("ReplayKit Unavailable");
			state = State.REPLAYKIT_UNAVAILABLE;
		}
		else
		{
			Debug.Log ("ReplayKit Ready");
			state = State.REPLAYKIT_READY;
		}

		if(listener != null)
		{
			listener.OnStatusEvent += OnStatusEvent;
		}
		else
		{
			Debug.LogError("ReplayKit object does not have a ReplayKitListener Component attached to it; ReplayKit will be disabled");
		}

		UpdateReplayKitStatus();
	}

	void OnDestroy()
	{
		if(this != null && listener != null && listener.OnStatusEvent != null)
		{
			listener.OnStatusEvent -= OnStatusEvent;
		}
	}

	void OnStatusEvent( string message )
	{
		if( message.Equals("Start"))
		{
			state = State.REPLAYKIT_RECORDING;
		}
		else if( message.Equals ("Stop") )
		{
			state = State.REPLAYKIT_READY;
		}
		else if ( message.Equals ( "PreviewStart"))
		{
			state = State.REPLAYKIT_PREVIEW;
			// Game audio is paused while the recording preview is open and resumed when the
			// preview is done.
			AudioListener.pause = true;
		}
		else if( message.Equals( "PreviewDone" ) )
		{
			state = State.REPLAYKIT_READY;
			AudioListener.pause = false;
		}
		else if ( message.Equals ("Available") )
		{
			// possibly being recalled by unblocked user input
			if(state == State.REPLAYKIT_UNAVAILABLE)
			{
				state = State.REPLAYKIT_READY;
			}
		}

		UpdateReplayKitStatus();
	}

	void UpdateReplayKitStatus()
	{
		UIWidget myWidget = GetComponent<UIWidget>();
		if(myWidget != null)
		{
			// The widget is invisible only in the unavailable state.
			myWidget.alpha = state == State.REPLAYKIT_UNAVAILABLE ? 0 : 1.0f;
			BoxCollider myCollider = GetComponentInChildren<BoxCollider>();
			if(state == State.REPLAYKIT_UNAVAILABLE && myCollider != null)
			{
				myCollider.enabled = false;
			}
		}

		if(statusIcon != null)
		{
			// Each redraw first disables the child collider, stops any pulse and restores the
			// light's original scale, so the switch below starts from the same baseline; only
			// READY, when not hidden, and RECORDING turn the collider back on.
			GetComponentInChildren<BoxCollider>().enabled = false;
			if(pulseCoroutine != null)
			{
				StopCoroutine(pulseCoroutine);
			}

			pulseCoroutine = null;
			if(recordingLight != null)
			{
				recordingLight.transform.localScale = recordingLightScale;
			}

			switch(state)
			{
			// PREVIEW falls to default, which keeps that baseline: the collider stays off and the
			// icon is left unchanged.
			default:
				break;
			case State.REPLAYKIT_UNAVAILABLE:
				Destroy(this.gameObject);
				break;
			case State.REPLAYKIT_READY:
				myWidget.alpha = hideWhenNotRecording ? 0f : 1f;
				if(recordingLabel != null)
				{
					recordingLabel.alpha = 0;
				}

				if(recordingLight != null )
				{
					recordingLight.alpha = 0;
				}
				UpdateStatusIcon(readySprite);
				GetComponentInChildren<BoxCollider>().enabled = !hideWhenNotRecording;
				break;
			case State.REPLAYKIT_RECORDING:
				myWidget.alpha = 1.0f;
				if(recordingLabel != null)
				{
					recordingLabel.alpha = 1.0f;
				}

				if(recordingLight != null )
				{
					recordingLight.alpha = 1.0f;
				}
				UpdateStatusIcon(recordingSprite);
				GetComponentInChildren<BoxCollider>().enabled = true;
				pulseCoroutine = StartCoroutine(Pulse());
				break;
			}
		}
	}

	IEnumerator Pulse()
	{
		float pulseTime = 0.0f;
		while(true)
		{
			// The phase advances 4 radians per second and wraps at 360, so the scale factor swings
			// between 0.7 and 0.9; for example, a phase of pi/2 gives 0.9.
			pulseTime = Mathf.Repeat(pulseTime + Time.deltaTime*4.0f, 360);
			float pulseValue = 0.8f + Mathf.Sin(pulseTime)*0.1f;
			if(recordingLight != null)
			{
				recordingLight.transform.localScale = recordingLightScale * pulseValue;
			}
			yield return null;
		}
	}

	void UpdateStatusIcon(AlphaSprite sprite)
	{
		if(statusIcon != null)
		{
			SpriteRenderer spriteRenderer = statusIcon.GetComponent<SpriteRenderer>();
			// A SpriteRenderer takes priority and receives the AlphaSprite's inner sprite;
			// otherwise a UI2DSprite receives the AlphaSprite itself.
			if(spriteRenderer)
			{
				spriteRenderer.sprite = sprite.sprite;

			}
			else
			{
				UI2DSprite uiSprite = statusIcon.GetComponent<UI2DSprite>();
				if(uiSprite)
				{
					uiSprite.sprite2D = sprite;
				}
			}
		}
	}

	public void ToggleRecording()
	{
        Debug.Log("Toggle Recording!");
        // A toggle in the unavailable or preview state does nothing.
        if ( state == State.REPLAYKIT_READY )
		{
			StartRecording();
		}
		else if ( state == State.REPLAYKIT_RECORDING )
		{
			StopRecording();
		}
	}

	public void StartRecording()
	{
		ReplayKitStartRecording(true);
	}

	public void StopRecording()
	{
		ReplayKitStopRecording();
	}


	private void ReplayKitStartRecording(bool useMic)
	{
		// Invokes the listener's delegate directly, so OnStatusEvent runs at once; listener must
		// be set for this call.
		listener.OnStatusEvent("Start");
	}

	private void ReplayKitStopRecording()
	{
		listener.OnStatusEvent("Stop");
	}

	private bool ReplayKitIsAvailable()
	{ 
		return false;

    }
}
