/*
 * Receives ReplayKit status strings, logs each one and forwards it to any OnStatusEvent
 * subscribers. Awake destroys this listener's game object.
 */
using UnityEngine;

public class ReplayKitListener : MonoBehaviour
{
	void Awake()
	{
		NGUITools.Destroy(this.gameObject);
	}

	public delegate void ReplayKitStatusDelegate( string message );
	public ReplayKitStatusDelegate OnStatusEvent;

    void ReplayKitMessage( string message )
	{
		Debug.Log ("Got ReplayKit Message: " + message);
		if( OnStatusEvent != null )
		{
			OnStatusEvent(message);
		}
	}
}
