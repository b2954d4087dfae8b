/*
 * Makes an NGUI widget draggable: on press, or on a qualifying drag, it is moved under
 * reparentTarget, shrunk by a selection tween and made to follow the touch. On drag end it is
 * tweened back to its saved origin. Start records the parent, local position and scale that every
 * return restores, so these must be in place before Start runs. A return has two stages:
 * ReturnToOrigin starts the position tween and subscribes ReturnToOriginComplete, which then runs
 * from the tween's onFinished and puts back parent, position, scale and layer. Grab, drop, drag,
 * click and return are published as events, and Locked makes press and drag input be ignored.
 */
#region Includes
using UnityEngine;
using Game;
using Game.Shared;
using System.Linq;
using DG.Tweening;
using UnityCommon.Anim2D;
using System;
using Sirenix.OdinInspector;
#endregion

public class DraggableUIElement : MonoBehaviour
{
    protected const int SELECT_DISTANCE = 0;
    protected const int DRAG_THRESHOLD = 0;
    protected const long SELECT_TIME = 500;

    /// <summary>
    /// Parent the element sits under while held or returning; SendToReparent does nothing when this
    /// is null.
    /// </summary>
    public Transform reparentTarget;
    public bool returnWhenDropped = true;
    /// <summary>
    /// When set, the grab is put off until the first drag delta that points down and is at least as
    /// vertical as horizontal; see OnDrag.
    /// </summary>
    public bool restrictRange;

    /// <summary>
    /// Sum of the drag deltas accepted since the last release; zero means the drag has not started
    /// yet.
    /// </summary>
    protected Vector2 dragDist;
    protected Vector2 trailAnchor;
    protected ServerTime timePressed;
    protected UIDragScrollView dragScrollView;
    private TweenPosition positionTween;

    private Vector3 localOrigin;
    private Vector3 localScale;

    private Transform mParent;
    private LayerMask draggingLayer;
    private Camera uiCamera;

    public Transform MParent { get { return mParent; } }
    public TweenPosition PositionTween { get { return positionTween; } }
    private bool locked;
    public bool Locked { get { return locked; } set { locked = value; } }
    public Vector3 LocalOrigin { get { return localOrigin; } }

    #region Events
    public event EventHandler ElementGrabbed;
    public event EventHandler ElementDropped;

    public delegate void ElementDraggedDelegate(ElementDraggedArgs args);
    public event ElementDraggedDelegate ElementDragged;

    public delegate void ElementSelectedDelegate();
    public event ElementSelectedDelegate ElementSelected;

    public delegate void ElementTweenCompleteDelegate();
    public event ElementTweenCompleteDelegate ElementTweenComplete;

    public class ElementDraggedArgs : EventArgs
    {
        public Vector2 deltaDrag;
        public DraggableUIElement draggedElement;
    }

    public delegate void ElementClickedDelegate();
    public event ElementClickedDelegate ElementClicked;

    public delegate void ElementReturnedToOriginDelegate(DraggableUIElement sender);
    public event ElementReturnedToOriginDelegate ElementReturnedToOrigin;
    #endregion

    #region Event Handlers
    protected virtual void Start()
    {
        uiCamera = UICamera.mainCamera;
        timePressed = ServerTime.InvalidTime();
        dragDist = trailAnchor = Vector2.zero;
        mParent = transform.parent;
        localOrigin = transform.localPosition;
        localScale = transform.localScale;
        locked = false;

        if (positionTween == null)
        {
            positionTween = gameObject.AddComponent<TweenPosition>();
            positionTween.duration = 0.35f;
            positionTween.enabled = false;
        }

        // Layer index the element uses while it follows the touch; ReturnToOriginComplete sets the
        // HUD layer afterwards.
        draggingLayer = LayerMask.NameToLayer("Dragging");

        // Every finish of the position tween, from a group lift or a return, raises
        // ElementTweenComplete.
        EventDelegate.Add(positionTween.onFinished, OnElementTweenComplete);
    }
	
    /// <summary>
    /// Runs before Start, so a TweenPosition already on the object is reused, and Start adds one
    /// only when none exists.
    /// </summary>
    private void Awake()
    {
        positionTween = GetComponent<TweenPosition>();
        dragScrollView = GetComponent<UIDragScrollView>();
    }

    protected virtual void OnPress(bool isDown)
    {
        if (locked)
            return;

        if (isDown)
        {
            AudioManager.PlaySound(AllData.Instance.MenuData.SoundTapItem, AudioManager.SoundContext.ANY);

            timePressed = GameServerState.Instance.getTime();
            // Disables the position tween so a return still in progress stops moving the element
            // while it is held.
            positionTween.enabled = false;

            // Unrestricted elements are grabbed at once; restricted ones wait for OnDrag.
            if (!restrictRange)
            {
                SendToReparent();
                OnElementGrabbed();
            }
        }
        else
        {
            dragDist = Vector2.zero;
            timePressed.internalSetSeconds(0);
            OnElementDropped();

            // Still under its first parent means it was never reparented, for example a restricted
            // element released before a qualifying drag, so only the scale is tweened back here.
            if (this.transform.parent == mParent)
            {
                PlaySelectionTween(false);
            }
        }
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (locked)
            return;

        // && binds tighter than ||, so the delta is taken when unrestricted, when a drag is
        // already under way, or when it points down with |x| <= |y|. For a restricted element, a
        // first delta of (3, -5) starts the drag, while (5, -3) or (0, 4) is ignored.
        if (!restrictRange || dragDist != Vector2.zero || (delta.y < 0) && Mathf.Abs(delta.x) <= Mathf.Abs(delta.y))
        {
            // The first accepted delta of a restricted element performs the grab that OnPress
            // skipped.
            if (restrictRange == true && dragDist == Vector2.zero )
            {
                SendToReparent();
                PlaySelectionTween(true);
                OnElementGrabbed();
            }

            // The element follows the touch only once the accumulated x is nonzero, so the first
            // accepted delta never moves it and a purely vertical drag leaves it in place.
            if (Mathf.Abs(dragDist.x) > 0.0f)
            {
                if( this.gameObject.layer != draggingLayer )
                    this.gameObject.layer = draggingLayer;
                Vector3 worldTouchPoint = uiCamera.ScreenToWorldPoint(InputManager.GetTouchDown(0));
                // The screen touch point goes to world space through the UI camera, then into
                // reparentTarget's local space.
                transform.localPosition = reparentTarget.transform.InverseTransformPoint(worldTouchPoint);
            }

            // Listeners get the raw delta before it is added to dragDist.
            OnElementDragged(delta);
            dragDist += delta;
        }
    }

    /// <summary>
    /// With returnWhenDropped false, the element stays where it was released, under reparentTarget.
    /// </summary>
    protected virtual void OnDragEnd()
    {
        if( returnWhenDropped == true )
            ReturnToOrigin(false);
    }

    protected virtual void OnClick()
    {
        if (ElementClicked != null)
        {
            ElementClicked();
        }
    }
    #endregion

    #region Event Helpers
    protected void OnElementSelected()
    {
        if (ElementSelected != null)
        {
            ElementSelected();
        }
    }

    protected void OnElementDragged(Vector2 deltaDrag)
    {
        if (ElementDragged != null)
        {
            ElementDraggedArgs eventArgs = new ElementDraggedArgs();
            eventArgs.deltaDrag = deltaDrag;
            eventArgs.draggedElement = this;

            ElementDragged(eventArgs);
        }
    }

    /// <summary>
    /// Removing the pending ReturnToOriginComplete stops an interrupted return from restoring the
    /// old parent and position later.
    /// </summary>
    protected void OnElementGrabbed()
    {
        if (ElementTweenComplete != null)
        {
            ElementTweenComplete -= ReturnToOriginComplete;
        }

        PlaySelectionTween(true);

        if (ElementGrabbed != null)
        {
            ElementGrabbed(this, null);
        }
    }

    protected void OnElementDropped()
    {
        if (ElementDropped != null)
        {
            ElementDropped(this, null);
        }
    }

    protected void OnElementTweenComplete()
    {
        if (ElementTweenComplete != null)
        {
            ElementTweenComplete();
        }
    }
    #endregion

    #region Internal Helpers
    /// <summary>
    /// Re-enables the drag scroll view and any UI2DSprite, then tweens the element, still under
    /// reparentTarget, to the point matching localOrigin. The element goes back to its original
    /// parent only in ReturnToOriginComplete, once the tween finishes.
    /// </summary>
    public void ReturnToOrigin(bool restoreScale = false)
    {
        if (dragScrollView != null)
        {
            dragScrollView.enabled = true;
        }

        if (GetComponent<UI2DSprite>() != null)
        {
            GetComponent<UI2DSprite>().enabled = true;
        }

        // Removed again by itself, a new grab or a lift, so the snap-back runs only if this return
        // tween finishes undisturbed.
        ElementTweenComplete += ReturnToOriginComplete;

        transform.parent = reparentTarget;
        positionTween.SetStartToCurrentValue();
        // localOrigin is in mParent's space: TransformPoint lifts it to world space, and
        // InverseTransformPoint brings it into the space of reparentTarget, which the tween
        // animates in.
        positionTween.to = transform.parent.InverseTransformPoint(mParent.transform.TransformPoint(localOrigin));
        positionTween.delay = 0.0f;
        // A return takes 0.2s, overriding the 0.35s set in Start.
        positionTween.duration = 0.2f;
        positionTween.ResetToBeginning();
        positionTween.PlayForward();
        // Scales toward Vector3.one; the saved localScale is applied when the return completes.
        transform.DOScale(Vector3.one, .35f);

        if (restoreScale)
            PlaySelectionTween(false);

        NGUITools.MarkParentAsChanged(gameObject);
    }

    /// <summary>
    /// First raycasts from the UI camera through the element's screen position, against obj's layer
    /// only; failing that, uses per-pixel selection at the last touch-up position, which also
    /// accepts any descendant of obj.
    /// </summary>
    public bool IsOver(GameObject obj)
    {
        Vector3 screenPos = UICamera.mainCamera.WorldToViewportPoint(transform.position);
        Ray ray = UICamera.mainCamera.ViewportPointToRay(screenPos);
        // The mask 1 << obj.layer limits hits to obj's layer; only a hit on obj itself counts.
        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, 1 << obj.layer);
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider != null)
			{
                if (hit.collider.gameObject == obj) {
					return true;
				}
            }
        }

        Vector2 touchPosition = InputManager.GetTouchUp(0);
        GameObject selectedObj = UnityCommon.PolyManager2D.SelectPerPixelManager.Instance.SelectGameObject(null, (int)touchPosition.x, (int)touchPosition.y);
        if (selectedObj != null)
        {
            // GetComponentsInChildren includes obj's own transform, so this covers obj and every
            // descendant.
            if (selectedObj == obj || obj.GetComponentsInChildren<Transform>().Contains(selectedObj.transform))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called when another member of a group is grabbed: without it, a return in progress would
    /// finish and pull this element back out from under the trail anchor.
    /// </summary>
    public void OnLift()
    {
        if (ElementTweenComplete != null)
        {
            ElementTweenComplete -= ReturnToOriginComplete;
        }
    }

    private void ReturnToOriginComplete()
    {
        transform.parent = mParent;
        transform.localPosition = localOrigin;
        transform.localScale = localScale;
        // Sets the HUD layer, not whatever layer the element had before dragging.
        gameObject.layer = LayerMask.NameToLayer("HUD");

        NGUITools.MarkParentAsChanged(gameObject);

        // Unsubscribes itself so the snap-back runs once per ReturnToOrigin.
        ElementTweenComplete -= ReturnToOriginComplete;
        // This runs inside the tween's onFinished, which NGUI has already swapped for a new list:
        // the clear empties only that one, and OnElementTweenComplete is added back after it.
        positionTween.onFinished.Clear();

        if(ElementReturnedToOrigin != null)
        {
            ElementReturnedToOrigin(this);
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        // On resume, an element still under reparentTarget was held or returning when the app
        // paused, so it is sent back to its origin.
        if (!isPaused && this.transform.parent == reparentTarget) 
        {
            ReturnToOrigin(false);
        }
    }

    /// <summary>
    /// ReturnToOrigin re-enables the drag scroll view that this turns off.
    /// </summary>
    private void SendToReparent()
    {
        if (reparentTarget != null)
        {
            if (transform.parent != reparentTarget)
            {
                transform.parent = reparentTarget;

                if (dragScrollView != null && dragScrollView.enabled)
                {
                    dragScrollView.enabled = false;
                }
            }

            NGUITools.MarkParentAsChanged(gameObject);
        }
    }

    private Tween activeTween;

    /// <summary>
    /// Killing the previous tween leaves one selection scale tween running. Forward shrinks to 80%
    /// of the saved scale over 0.15s, for example (1, 1, 1) to (0.8, 0.8, 0.8); backward restores
    /// it.
    /// </summary>
    private void PlaySelectionTween(bool forward)
    {
        if (activeTween != null)
            activeTween.Kill();

        if (forward)
        {
            activeTween = transform.DOScale(localScale * 0.8f, .15f);
        }
        else
        {
            activeTween = transform.DOScale(localScale, .15f);
        }
    }
    #endregion
}
