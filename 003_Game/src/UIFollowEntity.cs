/*
 * Keeps a UI element over a UIGameEntity. Each frame it is placed at the entity's world position,
 * shifted by localOffset along Anim2DConstants' global right and up directions.
 */
using UnityEngine;
using UnityCommon.Anim2D;

public class UIFollowEntity : UIFollowPosition
{
    private UIGameEntity targetEntity;
    private AnimRenderer2D animRenderer;

    /// <summary>
    /// Follows the entity at the offset already set on this component.
    /// </summary>
    public void Init(UIGameEntity targetEntity)
    {
        Init(targetEntity, localOffset);
    }

    public void Init(UIGameEntity targetEntity, Vector2 localOffset)
    {
        this.targetEntity = targetEntity;
        this.localOffset = localOffset;
        // Places the element immediately rather than waiting for the next frame.
        this.Update();
    }

    /// <summary>
    /// targetEntity must be set through Init first, because it is dereferenced here without a
    /// check.
    /// </summary>
    protected override void Update()
    {
        var newPos = targetEntity.transform.position + 
            localOffset.x * Anim2DConstants.GlobalDirRight + 
            localOffset.y * Anim2DConstants.GlobalDirUp;

        UpdatePosition(newPos);
    }

}
