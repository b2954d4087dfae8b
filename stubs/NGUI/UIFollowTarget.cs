// Stands in for UIFollowTarget from NGUI's HUD Text add-on (Tasharen, shipped beside NGUI): keeps
// this object over its target. The game uses it between UI objects under the same camera, so the
// object simply takes the target's position each frame.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.position;
        }
    }
}
