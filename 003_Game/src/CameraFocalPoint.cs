/*
 * Moves the focal object along its own axes: diff.x along its right vector and diff.y along its
 * forward vector. Move always reports true.
 */
using UnityEngine;

public class CameraFocalPoint : MonoBehaviour {

    private const float TWEEN_HEIGHT_THRESHOLD = 0.5f;
    private const float HEIGHT_LERP_TIME = 0.35f;

    public Camera camera;
    public GameObject microphone;
    public Grid grid;

    private TweenPosition positionTween;

    public bool Move(Vector2 diff)
    {
        transform.position += gameObject.transform.right * diff.x + gameObject.transform.forward * diff.y;
        return true;
    }
}
