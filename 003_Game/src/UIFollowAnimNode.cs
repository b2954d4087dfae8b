/*
 * Pins this UI element to a named node of a UIGameEntity's 2D animation. Update picks up the
 * entity's AnimRenderer2D once one exists and resolves the node name to an ID. The ID is resolved
 * again after each animation change that brings new data. While the ID is not -1, the node's local
 * position is transformed into world space and passed to UpdatePosition.
 */
using UnityEngine;
using UnityCommon.Anim2D;

public class UIFollowAnimNode : UIFollowPosition
{
    private UIGameEntity target;
    private int nodeId = -1;
    private string nodeString;

    private AnimRenderer2D animRenderer;

    public void Init(UIGameEntity target, string animNodeName)
    {
        this.target = target;
        this.nodeString = animNodeName;
        // Runs Update at once, so the element is placed without waiting for the next frame.
        this.Update();
    }

    private void FetchAnimRenderer()
    {
        this.animRenderer = this.target.GetAnimRenderer();
        this.animRenderer.OnAfterAnimChange += animRenderer_OnAnimChange;
        UpdateNodeID();
    }

    private void UpdateNodeID()
    {
        this.nodeId = this.animRenderer.AnimController.FindNodeIDByName(this.nodeString);
    }

    void animRenderer_OnAnimChange(AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata)
    {
        if (newanimdata == null)
        {
            return;
        }

        UpdateNodeID();
    }

    protected override void Update()
    {
        if (this.animRenderer == null && this.target.GetAnimRenderer() != null)
        {
            FetchAnimRenderer();
        }

        if (nodeId != -1 &&
            this.animRenderer != null)
        {
            var localPosition = this.animRenderer.GetNodeLocalPosition(nodeId, -0.01f);
            var localPt = this.target.transform.TransformPoint(localPosition);
            UpdatePosition(localPt);
        }
    }
}
