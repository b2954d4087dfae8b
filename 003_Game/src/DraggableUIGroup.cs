/*
 * Moves a set of draggable elements together. When any member is grabbed, a trail anchor is
 * spawned under the UIManager at its position, and every other member is reparented to the anchor
 * and tweened onto it. While that member is dragged, the anchor trails it at most
 * DRAGGABLE_GROUP_RADIUS away; when that same member is dropped, the others return to their
 * origins and the anchor is destroyed. Members must be added with AddMember before their grabs are
 * seen, and each needs the TweenPosition that DraggableUIElement adds in Start.
 */
#region Includes
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;
#endregion

public class DraggableUIGroup : MonoBehaviour
{
    public GameObject trailAnchorPrefab;

    private const float DRAGGABLE_GROUP_RADIUS = 100;

    private List<DraggableUIElement> members;
    /// <summary>
    /// The member whose grab started the current group drag; null when none is held.
    /// </summary>
    private DraggableUIElement grabbedElement;
    private Vector2 trailAnchorLocation;
    private TrailAnchor trailAnchorInstance;

    private void Awake()
    {
        members = new List<DraggableUIElement>();
    }

    #region Group Manage Methods
    /// <summary>
    /// Adds it to the group internal list, and adds all its required event handlers.
    /// </summary>
    public void AddMember(DraggableUIElement member)
    {
        // Duplicates are ignored so the handlers are never subscribed twice.
        if (members.Contains(member))
            return;

        members.Add(member);
        member.ElementGrabbed += DraggableUIElement_ElementGrabbed;
        member.ElementDropped += DraggableUIElement_ElementDropped;
        member.ElementDragged += DraggableUIElement_ElementDragged;
    }

    /// <summary>
    /// Removes the element from the internal list, and removes all event handlers it adds.
    /// </summary>
    public void RemoveMember(DraggableUIElement member)
    {
        if (!members.Contains(member))
            return;

        member.ElementGrabbed -= DraggableUIElement_ElementGrabbed;
        member.ElementDropped -= DraggableUIElement_ElementDropped;
        member.ElementDragged -= DraggableUIElement_ElementDragged;
        members.Remove(member);
    }

    /// <summary>
    /// Removes all members from the group.
    /// </summary>
    public void RemoveAll()
    {
        // Each member's handlers are unsubscribed before the list is cleared.
        foreach (DraggableUIElement member in members)
        {
            member.ElementGrabbed -= DraggableUIElement_ElementGrabbed;
            member.ElementDropped -= DraggableUIElement_ElementDropped;
            member.ElementDragged -= DraggableUIElement_ElementDragged;
        }

        members.Clear();
    }

    /// <summary>
    /// Destroys all references to members, destroys all GameObject member instances, and destroys the trail anchor. Call before discarding this object, to avoid
    /// any memory leak.
    /// </summary>
    public void DestroyGroup()
    {
        foreach (DraggableUIElement member in members)
        {
            NGUITools.Destroy(member.gameObject);
        }

        members.Clear();

        if (trailAnchorInstance != null)
            NGUITools.Destroy(trailAnchorInstance.gameObject);
    }
    #endregion Group Manage Methods

    public void UnlockGroup()
    {
        for (int i = 0; i < members.Count; ++i)
        {
            members[i].Locked = false;
        }
    }

    /// <summary>
    /// Locked members ignore press and drag, so a locked group cannot be picked up.
    /// </summary>
    public void LockGroup()
    {
        for (int i = 0; i < members.Count; ++i)
        {
            members[i].Locked = true;
        }
    }

    #region Event Handlers
    private void DraggableUIElement_ElementGrabbed(object sender, System.EventArgs args)
    {
        if (sender is DraggableUIElement)
        {
            grabbedElement = sender as DraggableUIElement;

            // A fresh anchor is created for each grab, placed at the grabbed element's world
            // position, and destroyed on the matching drop.
            trailAnchorInstance = NGUITools.AddChild(UIManager.Instance.gameObject, trailAnchorPrefab.gameObject).GetComponent<TrailAnchor>();
            trailAnchorInstance.transform.position = grabbedElement.transform.position;

            LiftAllElementsBut(grabbedElement);
        }
    }

    private void DraggableUIElement_ElementDropped(object sender, System.EventArgs args)
    {
        if (sender is DraggableUIElement)
        {
            // Only the drop of the element that started the drag ends it. The grabbed element
            // returns through its own OnDragEnd, since DropAllElements skips it.
            if ((sender as DraggableUIElement) == grabbedElement)
            {
                DropAllElements();

                NGUITools.Destroy(trailAnchorInstance.gameObject);
                grabbedElement = null;
            }
        }
    }

    private void DraggableUIElement_ElementDragged(DraggableUIElement.ElementDraggedArgs e)
    {
        // Zero deltas leave the anchor where it is.
        if (e.deltaDrag != Vector2.zero)
        {
            trailAnchorInstance.transform.localPosition = ComputeTrailAnchor();
        }
    }
    #endregion

    #region Helper Methods
    private void LiftAllElementsBut(DraggableUIElement element)
    {
        foreach (DraggableUIElement member in members)
        {
            if (member != element)
            {
                LiftElement(member);
            }
        }
    }

    private void LiftElement(DraggableUIElement element)
    {
        // OnLift first cancels any pending snap-back; otherwise a finishing return would pull the
        // member out of the anchor again.
        element.OnLift();
        element.transform.parent = trailAnchorInstance.transform;

        TweenPosition posTween = element.GetComponent<TweenPosition>();
        posTween.SetStartToCurrentValue();
        // Local zero under the anchor is its centre, so the members converge on it.
        posTween.to = Vector3.zero;
        posTween.ResetToBeginning();
        posTween.PlayForward();
    }

    private void DropAllElements()
    {
        foreach (DraggableUIElement element in members)
        {
            if (element != null && element != grabbedElement)
            {
                DropElement(element);
            }
        }
    }

    private void DropElement(DraggableUIElement element)
    {
        // Taken out of the anchor before ReturnToOrigin starts its tween.
        element.transform.parent = element.reparentTarget;
        element.ReturnToOrigin();
    }

    /// <summary>
    /// Both points are in the UIManager's local space, since the anchor is its child. Within the
    /// radius the anchor stays put; beyond it, Lerp with t = radius / distance gives the point
    /// radius units from the drag position toward the anchor. A drag at (0, 0) and an anchor at
    /// (250, 0) give t = 0.4 and (100, 0).
    /// </summary>
    private Vector2 ComputeTrailAnchor()
    {
        Vector2 dragPos = UIManager.Instance.transform.InverseTransformPoint(grabbedElement.transform.position);

        Vector2 trailMaxLocal = trailAnchorInstance.transform.localPosition;

        float distance = Vector2.Distance(dragPos, trailMaxLocal);

        if (distance <= DRAGGABLE_GROUP_RADIUS)
            return trailAnchorInstance.transform.localPosition;
        else
        {
            Vector2 scaledVector = Vector2.Lerp(dragPos, trailMaxLocal, DRAGGABLE_GROUP_RADIUS / distance);
            return scaledVector;
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        // On resume mid-drag, the other members are sent back to their origins.
        if (!isPaused && grabbedElement != null)
        {
            DropAllElements();
        }
    }
    #endregion Helper Methods
}
