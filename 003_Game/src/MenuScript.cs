/*
 * Base class for UI menus. It focuses the camera on the target entity, queues the target's
 * context, runs an optional Animator enter and exit, and raises ReadyToPop through MenuReadyToPop
 * when the transition completes. Subclasses call Init after creation and close through PopMenu or
 * Pop, often overriding Pop to add their own teardown. Camera scroller events are subscribed in
 * Awake and dropped in Pop, and the Android back handler registered in Start is unregistered there
 * too. Callbacks added with SetOnCloseCallback run at the end of Pop.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Game;
using Game.Shared;

public class MenuScript : MonoBehaviour, IAndroidBackHandleable // parent class of all UI Screens
{
    public delegate void ReadyToPopEvent(GameObject go);

    /// <summary>
    /// Matters only when there is no Animator. False makes Pop complete the transition at once;
    /// true leaves calling TransitionComplete or MenuReadyToPop to the subclass.
    /// </summary>
    public bool waitForTransition;
    public UIGameEntity target;
    public Vector2 targetCameraOffset;
    [Range(0.4f, 1.5f)]
    public float targetCameraZoom;
    public ZoomBehaviour zoomBehaviour;
    public AudioClip SoundOnEnter;
    public AudioClip SoundOnExit;
    public bool sceneRequired;
    public Game.ContextStatic context;

    protected Animator animator;

    private const float OFFSCREEN_OFFSET = -1.0f;
    private const float ONSCREEN_OFFSET = 0.0f;
    private const float TRANSITION_TIME = 0.5f;

    public event ReadyToPopEvent ReadyToPop;
    public event PopEventDelegate PopEvent;

    /// <summary>
    /// AllowPop(false) makes PopMenu ignore close requests; Pop itself does not check this flag.
    /// </summary>
    private bool allowPop = true;
    private bool backRegistered;
    private List<Action> onCloseCallback = new List<Action>();

    protected virtual void Start()
    {
        Show();

        // The back button registers before a player is set or after the tutorial. Pop unregisters
        // only if it was registered here, so register and unregister stay paired.
        if (!GameServerState.Instance.playerIsSet || (GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete()))
        {
            AndroidInputRouter.Instance.Register(this);
            backRegistered = true;
        }
    }

    protected virtual void Awake()
    {
        SubscribeToCameraScrollerDelegates();
    }

    /// <summary>
    /// Focusing needs both a main camera with a CameraScroller and a target. The context is queued
    /// on the target's object when there is a target, otherwise on this menu's own object.
    /// </summary>
    public virtual void Init()
    {
        if (Camera.main != null)
        {
            var cameraScroller = Camera.main.GetComponent<CameraScroller>();
            if (cameraScroller != null && target != null)
            {
                cameraScroller.FocusOn(target, targetCameraOffset, targetCameraZoom, 1.0f);
            }
        }

        if (UIManager.Instance.hud != null && context != null)
        {
            UIManager.Instance.hud.contextbar_.QueueContext(target != null ? target.gameObject : gameObject, target, context);
        }

        animator = gameObject.GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Enter");
        }
    }

    public virtual void Show() {}

    public virtual void Hide() {}

    public void AllowPop(bool allowPop)
    {
        this.allowPop = allowPop;
    }

    /// <summary>
    /// With an Animator, Pop only fires the Exit trigger and does not call TransitionComplete
    /// itself.
    /// </summary>
    public virtual void Pop()
    {
        if (animator != null)
        {
            animator.SetTrigger("Exit");
        }
        else if (!waitForTransition)
        {
            TransitionComplete();
        }

        //unsubscribe from camera scroller events
        UnsubscribeFromCameraScrollerDelegates();

        //unregister android back button
        if (backRegistered)
        {
            AndroidInputRouter.Instance.Unregister(this);
            backRegistered = false;
        }		

        // Callbacks run in the order they were added, and null entries are skipped.
        for (int i = 0; onCloseCallback != null && i < onCloseCallback.Count; i++) 
        {
            if (onCloseCallback[i] != null) {
                onCloseCallback[i]();
            }
        }
    }

    /// <summary>
    /// Respects AllowPop, raises PopEvent before Pop, then plays the exit sound.
    /// </summary>
    public void PopMenu()
    {
        if (!allowPop)
        {
            return;
        }

        if (PopEvent != null)
        {
            PopEvent();
        }

        Pop();
        AudioManager.PlaySound(SoundOnExit, AudioManager.SoundContext.MENU);
    }

    protected virtual void TransitionComplete()
    {
        MenuReadyToPop();
    }

    protected virtual void OnPopEvent()
    {
        if (PopEvent != null)
        {
            PopEvent();
        }
    }

    protected void MenuReadyToPop()
    {
        if (ReadyToPop != null)
        {
            ReadyToPop(gameObject);
        }
    }

    /// <summary>
    /// Scales uniformly so the widget fits the UI panel. For a 1000x800 widget and a 900x600 panel,
    /// the width ratio gives 0.1. Then 800 x 0.9 = 720 is taller than 600, so the height ratio
    /// 200/800 = 0.25 is used instead, giving a scale of 0.75. A widget smaller than the panel gets
    /// a negative offset and a scale above 1.
    /// </summary>
    protected void ScaleToScreen()
    {
        var panelWidth = UIManager.Instance.GetComponent<UIPanel>().width;
        var panelHeight = UIManager.Instance.GetComponent<UIPanel>().height;

        int widgetPixelWidth = GetComponent<UIWidget>().width;
        int horizontalOffset = widgetPixelWidth - (int)panelWidth;
        float offsetPercentWidth = (float)horizontalOffset / (float)widgetPixelWidth;

        int widgetPixelHeight = GetComponent<UIWidget>().height;
        if (widgetPixelHeight * (1.0f - offsetPercentWidth) > panelHeight)
        {
            horizontalOffset = widgetPixelHeight - (int)panelHeight;
            offsetPercentWidth = (float)horizontalOffset / (float)widgetPixelHeight;
        }

        transform.localScale = new Vector3(1.0f - offsetPercentWidth, 1.0f - offsetPercentWidth, 1.0f - offsetPercentWidth);
    }

    protected void AnchorToEdges()
    {
        var widget = GetComponent<UIWidget>();
        widget.SetAnchor(UIManager.Instance.gameObject);
        widget.MarkAsChanged();
    }

    /// <summary>
    /// Only subscribed under ZoomBehaviour.PopMenu. Zooming deselects the target if it is selected,
    /// and otherwise pops this menu.
    /// </summary>
    private void cameraScroller_HandleZoom()
    {
        if (target != null && target == target.Grid.SelectedEntity) {
            target.Grid.DeselectEntity();
        } else {
            UIManager.Instance.PopSpecificMenu(gameObject);
        }
    }

    /// <summary>
    /// Both this method and UnsubscribeFromCameraScrollerDelegates check the grid and zoomBehaviour
    /// the same way, so each handler added here is removed in Pop.
    /// </summary>
    protected virtual void SubscribeToCameraScrollerDelegates()
    {
        if (Camera.main != null)
        {
            var cameraScroller = Camera.main.GetComponent<CameraScroller>();
            if (cameraScroller != null)
            {
                cameraScroller.CameraTapped += cameraScroller_TouchPassed;
                cameraScroller.CameraDragged += cameraScroller_TouchPassed;

                if (cameraScroller.grid != null) {
                    cameraScroller.grid.GridObjectSelected += cameraScroller_TouchPassed;
                }

                if (zoomBehaviour == ZoomBehaviour.PopMenu)
                {
                    cameraScroller.CameraZoomed += cameraScroller_HandleZoom;
                }
            }
        }
    }

    protected virtual void UnsubscribeFromCameraScrollerDelegates()
    {
        if (Camera.main != null)
        {
            var cameraScroller = Camera.main.GetComponent<CameraScroller>();
            if (cameraScroller != null)
            {
                cameraScroller.CameraTapped -= cameraScroller_TouchPassed;
                cameraScroller.CameraDragged -= cameraScroller_TouchPassed;


                if (cameraScroller.grid != null) {
                    cameraScroller.grid.GridObjectSelected -= cameraScroller_TouchPassed;
                }


                if (zoomBehaviour == ZoomBehaviour.PopMenu)
                {
                    cameraScroller.CameraZoomed -= cameraScroller_HandleZoom;
                }
            }
        }
    }

    /// <summary>
    /// Empty hook run on camera taps, drags and grid selections, for subclasses to override.
    /// </summary>
    protected virtual void cameraScroller_TouchPassed()
    {
    }

    public virtual void CloseMenu()
    {
        UIManager.Instance.PopSpecificMenu(gameObject);
    }

    public virtual void BackButtonPressed() {
        CloseMenu();
    }

    #region IAndroidBackHandleable implementation

    public virtual bool CanHandlePress()
    {
        return true;
    }

    /// <summary>
    /// Same rule as the zoom handler: a selected target is deselected first, and only otherwise is
    /// the menu popped.
    /// </summary>
    public virtual void AndroidBackPressed()
    {
        //if we have a grid selected and this object is selected
        if (target != null && target.Grid.SelectedEntity == target) {
            target.Grid.DeselectEntity();
        } else {
            UIManager.Instance.PopSpecificMenu(gameObject);
        }
    }

    #endregion

    /// <summary>
    /// By default this replaces every registered callback; pass false to append instead.
    /// </summary>
    public void SetOnCloseCallback(Action cb, bool overrideCB = true) {
        if (overrideCB) {
            onCloseCallback.Clear();
        }

        onCloseCallback.Add(cb);
    }

    /// <summary>
    /// Within this class only PopMenu changes behaviour, by subscribing to camera zoom.
    /// </summary>
    public enum ZoomBehaviour
    {
        Block,
        PopMenu,
        Passthrough,
        RESET
    }

    public delegate void PopEventDelegate();

}
