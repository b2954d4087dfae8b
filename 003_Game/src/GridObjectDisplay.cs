/*
 * Forwards a BeginDrag message to the parent, which may ignore it without error.
 */
using UnityEngine;

public class GridObjectDisplay : MonoBehaviour 
{
    private void BeginDrag()
    {
        transform.parent.SendMessage("BeginDrag", SendMessageOptions.DontRequireReceiver);
    }
}
