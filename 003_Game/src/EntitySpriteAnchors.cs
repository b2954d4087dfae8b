/*
 * Turns the drop points of every anchor set into world positions once in Start, in list order, and
 * exposes them through WorldPoints; later movement of the object does not update them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityCommon.Anim2D;
using Sirenix.OdinInspector;

public class EntitySpriteAnchors : MonoBehaviour
{

    public List<EntityAnchorSet> anchorSets;
    public AnimRenderer2D animRenderer;

    private List<Vector3> worldPoints;

    public List<Vector3> WorldPoints { get{ return worldPoints; } }

	// Use this for initialization
	void Start()
    {
        worldPoints = new List<Vector3>();

        if (animRenderer == null)
            animRenderer = GetComponent<AnimRenderer2D>();

        foreach(EntityAnchorSet anchor in anchorSets)
        {
            foreach(Vector2 point in anchor.dropPoints)
            {
                worldPoints.Add(DropPointToWorldPos(point));
            }
        }
    }

    /// <summary>
    /// Offsets the object's position by x along GlobalDirRight and by y along GlobalDirUp, so (2,
    /// 3) gives position + 2·right + 3·up. Without an AnimRenderer2D, the position is returned
    /// unchanged.
    /// </summary>
    public Vector3 DropPointToWorldPos(Vector2 dropPoint)
    {
        Vector3 worldPos = this.gameObject.transform.position;

        if(animRenderer)
        {
            worldPos += dropPoint.x * Anim2DConstants.GlobalDirRight;
            worldPos += dropPoint.y * Anim2DConstants.GlobalDirUp;
        }

        return worldPos;
    }
}
