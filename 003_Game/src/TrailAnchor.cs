/*
 * Guarantees that the object has a TweenPosition by reusing one found in Awake or adding one
 * there, and exposes it for other code to drive.
 */
using UnityEngine;

public class TrailAnchor : MonoBehaviour
{
    private TweenPosition positionTween;

	public TweenPosition PositionTween
	{
		get { return positionTween; }
	}
    
    private void Awake()
    {
        positionTween = GetComponent<TweenPosition>();
        if (positionTween == null)
            positionTween = gameObject.AddComponent<TweenPosition>();
    }
}
