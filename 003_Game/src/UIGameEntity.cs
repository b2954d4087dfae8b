/*
 * Presents one grid-placed world entity in the scene and turns player actions on it into
 * game-server commands. Footprint, sorting order, flip, scale and overlay offsets (notification,
 * camera centre, progress bar) come from the entity's static data, its instance data and its
 * parent GridObject. Awake hooks animation changes, Start registers with UIEntityManager, and
 * assigning InstanceItem refreshes the visuals and plays a one-time intro scale. Tick, which the
 * class never calls itself, runs Poll, reads the animation control points once and moves the
 * entity while it is dragged. Mute, volume, sell, speed-up and placement follow one pattern: build
 * a command, find and apply an offer, validate, then execute.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityCommon;
using UnityCommon.Util;
using UnityCommon.Singleton;
using UnityCommon.Anim2D;
using UnityCommon.Midi;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class UIGameEntity :  MonoBehaviour, IAndroidBackHandleable
{

  public delegate void OnAnimationsLoadedDelegate(UIGameEntity entity);
  public delegate void OnDeselectDelegate();
  public delegate void OnDestroyDelegate(EntityStatic entityStatic);
  public delegate void OnEntityFlippedDelegate(UIGameEntity entity);
  public delegate void OnIntroScaleCompleteDelegate(UIGameEntity entity);
  public delegate void OnSelectDelegate();
  public delegate void OnStartMovingDelegate();
  public delegate void OnStopMovingDelegate();
  public delegate void OnTickDelegate();

  /// <summary>
  /// Measured in the same units as ServerTime.getLong(). Tick compares it against the time elapsed
  /// since lastPoll.
  /// </summary>
  protected const long POLL_INTERVAL = 1000; //1 second

  public const string DEFAULT_SORTING_LAYER = "Default";
  public const string MOVING_SORTING_LAYER = "Moving Objects";

  [ShowInInspector]
  public GameObject placeholderPrefab;

  [ShowInInspector]
  public string speedUpAdPlacement = null;
  /// <summary>
  /// Stored when the player picks the video speed-up option and run only after the ad is dismissed.
  /// Both ad handlers set it back to null.
  /// </summary>
  protected GameStructureSpeedupAd speedUpAdCommand = null;

  [ShowInInspector]
  public GameObject collectedItemPrefab;

  [ShowInInspector]
  [ReadOnly]
  private WorldEntity instanceItem;

  [ShowInInspector]
  public ContextStatic selectedContext;

  [ShowInInspector]
  public ContextStatic activeContext;

  [ShowInInspector]
  public ContextStatic movingContext;

  [ShowInInspector]
  public List<StatBase> statEntries;

  //When selected and not opened by a menu should the progress be hidden?
  [ShowInInspector]
  public bool hideProgressWhenSelected = true;

  /// <summary>
  /// Start sets it to true. Nothing else in this class reads or changes it.
  /// </summary>
  protected bool selectable;
  protected bool movable;
  protected bool dragging;
  /// <summary>
  /// While true, the flip shown and reported comes from localFlip rather than from the instance
  /// item. InitOnGrid clears it.
  /// </summary>
  public bool Draggable;
  /// <summary>
  /// Set once by Init. It is the source of the footprint size, name, tap sound and type, so those
  /// members need Init to have run first.
  /// </summary>
  protected WorldEntityStatic staticData;
  protected GameObject activeMenu;

  protected ObjectProgressBar progressBar;
  protected List<int> componentEntities;

  protected GameObject notificationIcon;

  protected BoxCollider boxCollider;
  /// <summary>
  /// Offsets in animation-local 2D units. Tick fills them from the animation control points, and
  /// Start zeroes them before that happens.
  /// </summary>
  protected Vector2 notificationOffset = Vector2.zero;
  protected Vector2 cameraCenterOffset = Vector2.zero;
  protected Vector2 progressBarOffset = Vector2.zero;
  protected Grid grid;
  protected UIPlaceholder activePlaceholder;

  /// <summary>
  /// Becomes true after Tick reads the control points. From then on, OnAnimChange stops correcting
  /// the vertical position.
  /// </summary>
  protected bool gotControlPoints = false;
  /// <summary>
  /// Stamped with the server time in Awake and moved forward by Tick, so that Poll runs at most
  /// once per Tick.
  /// </summary>
  private ServerTime lastPoll;
  /// <summary>
  /// Flip state while moving or dragging. OnEntityLifted copies it from the instance, and
  /// FlipLocally toggles it without sending a command.
  /// </summary>
  private bool localFlip = false;

  public Vector2 VisualExtraScale = Vector2.one;

  private bool initializedOnGrid = false;
  private bool animationsLoaded = false;

  private bool allowTouch = true;

  /// <summary>
  /// Parent chunk and local position saved while a drag leaves the grid. On release they restore
  /// the entity when it has no parent.
  /// </summary>
  private Transform lastGoodParent;
  private Vector3 lastGoodLocalPosition;

  protected AnimRenderer2D animRenderer;

  protected Offer sellEntityOffer;
  protected Offer speedUpOffer;

  protected Offer craftQueueCollectOffer;
  protected Offer craftQueueAddOffer;

  /// <summary>
  /// Pending volume (0–100) set by setVolume. It reaches the server only when commitVolume is
  /// called without cancel.
  /// </summary>
  public int uiVolume = 100;

  public event OnDestroyDelegate onDestroyEvent;
  public event OnSelectDelegate onSelectEvent;
  public event OnDeselectDelegate onDeselectEvent;
  public event OnStartMovingDelegate onStartMovingEvent;
  public event OnStopMovingDelegate onStopMovingEvent;
  public event OnTickDelegate onTickEvent;
  public event OnAnimationsLoadedDelegate OnAnimationsLoaded;
  public event OnIntroScaleCompleteDelegate OnIntroScaleComplete;
  public event OnEntityFlippedDelegate onEntityFlipped;

  protected int getCurrentIslandId()
  {
    return GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
  }

  /// <summary>
  /// Footprint size depends on the current island, so the same static data can report different
  /// sizes on different islands.
  /// </summary>
  public int width {
    get {
      return staticData.getWidth(getCurrentIslandId());
    }
  }

  public int height {
    get {
      return staticData.getHeight(getCurrentIslandId());
    }
  }

  /// <summary>
  /// Footprint after a local flip swaps the axes. For example, a 2×3 entity flipped with localFlip
  /// reports flippedWidth 3 and flippedHeight 2.
  /// </summary>
  public int flippedWidth {
    get {
      return localFlip ? staticData.getHeight(getCurrentIslandId()) : staticData.getWidth(getCurrentIslandId());
    }
  }

  public int flippedHeight {
    get {
      return localFlip ? staticData.getWidth(getCurrentIslandId()) : staticData.getHeight(getCurrentIslandId());
    }
  }

  public bool AllowTouch
  {
    get
    {
      return allowTouch;
    }

    set
    {
      allowTouch = value;
    }
  }

  public virtual WorldEntity InstanceItem 
  {
    get
    {
      return instanceItem;
    }
    set
    {
      // Refreshes only when the reference actually changes. Show still plays the intro at most
      // once in this object's life.
      if (this.instanceItem != value)
      {
        instanceItem = value;
        UpdateAnimScale();
        UpdateAnimFlip();
        UpdateAnimSortOrder();
        RefreshMidiState();

        Show();
      }
    }
  }

  /// <summary>
  /// Lowers the entity by the animation baseline so the baseline sits at the parent's origin.
  /// Without a parent or a loaded animation controller the offset is 0.
  /// </summary>
  public virtual float GetLocalPosY()
  {
    if (transform.parent != null && GetAnimRenderer() != null && GetAnimRenderer().AnimController != null)
    {
      return -GetAnimRenderer().AnimController.Baseline.y;
    }
    return 0;
  }

  /// <summary>
  /// Projects (x, y) onto the grid diagonal by multiplying (x + y) by sin 45°. For example, (3, 4)
  /// gives 7 × 0.7071 ≈ 4.95.
  /// </summary>
  private float pointDistance(float x, float y)
  {
    float sin45 = 0.70710677f;
    return Mathf.Abs(x + y) * sin45;
  }

  /// <summary>
  /// Uses the footprint centre. For example, GridX 2 with Width 3 gives 2 + 1 = 3, because the
  /// shift halves with truncation.
  /// </summary>
  private float getGridObjDistance(GridObject gobj)
  {
    GridChunk gc = gobj.GridChunk;
    int gridX = gobj.GridX + (gobj.Width >> 1);
    int gridY = gobj.GridY + (gobj.Height >> 1);
    // The result is the chunk's sortingMod, plus the chunk's own diagonal position unless the grid
    // ignores positional sorting, plus the gap between the chunk's far corner and the object's
    // centre. On a 10×10 chunk, a centre of (3, 3) adds 14.14 − 4.24 = 9.90, so objects nearer the
    // far corner get smaller values.
    return gc.sortingMod + 
      (gobj.GridChunk.Owner.ignorePositionalGridSorting ? 0.0f : pointDistance(gc.transform.position.x, gc.transform.position.z)) +
    (pointDistance(gc.gridWidth, gc.gridHeight) - pointDistance(gridX, gridY));
  }

  public virtual void SetAnimSortingLayer(string sortingLayerName)
  {
    if (GetAnimRenderer() != null)
    {
      GetAnimRenderer().SortingLayerName = sortingLayerName;
    }
  }

  /// <summary>
  /// Does nothing until the entity sits under a GridObject. The notification icon and HUD progress
  /// bar get the order plus one so they draw over the sprite.
  /// </summary>
  public virtual void UpdateAnimSortOrder()
  {
    GridObject gridObj = GridObj;
    if (gridObj != null)
    {
      int sortingLayerOrder = GetAnimSortOrder();
      if (GetAnimRenderer() != null)
      {
        GetAnimRenderer().SortingLayerOrder = sortingLayerOrder;
      }

      if (notificationIcon != null)
      {
        notificationIcon.GetComponent<NotificationIcon>().SetOrder(sortingLayerOrder + 1);
      }

      ObjectProgressBar progressBar = UIManager.Instance.hud.GetProgressBar(this);
      if (progressBar != null)
      {
        progressBar.OrderInLayer = sortingLayerOrder + 1;
      }
    }
  }

  protected int GetAnimSortOrder()
  {
    GridObject gridObj = GridObj;
    if (gridObj != null)
    {
      // Scales by 100 before truncating so fractional distances still separate objects, then
      // subtracts GridY to break ties. A distance of 9.90 with GridY 2 gives 990 − 2 = 988.
      return (int)(getGridObjDistance(gridObj) * 100) - gridObj.GridY;
    }
    return 0;
  }

  public virtual void UpdateAnimFlip()
  {
    if (GetAnimRenderer() != null)
    {
      // Uses localFlip while draggable or before an instance is assigned, and the instance's
      // stored flip otherwise.
      GetAnimRenderer().Flipped = Draggable || instanceItem == null ? localFlip : instanceItem.getFlip();
    }
  }

  public virtual void UpdateAnimScale()
  {
    if (GetAnimRenderer())
    {
      // Missing instance data counts as scale 1. For example, VisualExtraScale (2, 2) with an
      // instance scale of 0.5 gives a local scale of (1, 1, 1).
      float animRendererScaleX = instanceItem != null ? instanceItem.getFloatScaleX() : 1.0f;
      float animRendererScaleY = instanceItem != null ? instanceItem.getFloatScaleY() : 1.0f;
      GetAnimRenderer().transform.localScale = new Vector3(VisualExtraScale.x * animRendererScaleX, 
        VisualExtraScale.y * animRendererScaleY, 1);
    }
  }

  public bool getLocalFlip()
  {
    return localFlip;
  }

  public EntityStatic EntityStatic
  {
    get
    {
      return staticData;
    }
  }

  public int EntityId
  {
    get
    {
      // Narrows the database ID to int. InstanceId below does the same and needs InstanceItem to
      // be set.
      return (int)staticData.getDatabaseID();
    }
  }

  public int InstanceId
  {
    get
    {
      return (int)InstanceItem.getInstanceId();
    }
  }

  public int Width
  {
    get
    {
      return width;
    }
  }

  public int Height
  {
    get
    {
      return height;
    }
  }

  public GameObject ActiveMenu
  {
    get
    {
      return activeMenu;
    }
    set
    {
      activeMenu = value;
    }
  }

  public virtual EntityType Type
  {
    get
    {
      return EntityType.GENERIC;
    }
  }

  public virtual string EntityName
  {
    get
    {
      return SOLVEDEXLocalization.Instance.getString(staticData.getName());
    }
  }

  public virtual Grid Grid
  {
    get
    {
      return grid;
    }
    set
    {
      grid = value;
      UpdateAnimSortOrder();
    }
  }

  public bool Dragging
  {
    get
    {
      return dragging;
    }
    set
    {
      dragging = value;
    }
  }

  public bool LocalFlip
  {
    get
    {
      return localFlip;
    }
  }

  public bool InitializedOnGrid
  {
    get
    {
      return initializedOnGrid;
    }
  }

  public bool AnimationsLoaded
  {
    get
    {
      return animationsLoaded;
    }
  }

  public Offer SellEntityOffer
  {
    get
    {
      return sellEntityOffer;
    }
  }

  public Offer SpeedUpOffer
  {
    get
    {
      return speedUpOffer;
    }
  }

  public Offer CraftQueueCollectOffer
  {
    get
    {
      return craftQueueCollectOffer;
    }
  }

  public Offer CraftQueueAddOffer
  {
    get
    {
      return craftQueueAddOffer;
    }
  }

  public Offer BuyEntityOffer
  {
      get;
      set;
  }

  public UIPlaceholder ActivePlaceholder
  {
    get
    {
      return activePlaceholder;
    }
  }

  public bool Flipped
  {
    get
    {
      // Unlike UpdateAnimFlip, this reads instanceItem with no null check when Draggable is false.
      return Draggable ? localFlip : instanceItem.getFlip();
    }
  }

  public Vector3 NotificationOffset
  {
    get
    {
      return new Vector3(notificationOffset.x, notificationOffset.y, 0);
    }
  }

  public virtual Vector3 CameraCenterOffset
  {
    get
    {
      // Maps the 2D control-point offset into world space along the global animation right and up
      // directions.
      return Anim2DConstants.GlobalDirRight * cameraCenterOffset.x + Anim2DConstants.GlobalDirUp * cameraCenterOffset.y;
    }
  }

 public virtual Vector3 ProgressBarOffset
  {
    get
    {
      return Anim2DConstants.GlobalDirRight * progressBarOffset.x + Anim2DConstants.GlobalDirUp * progressBarOffset.y;
    }
  }

  public GridObject GridObj
  {
    get
    {
      // The entity counts as placed on the grid only when its direct parent carries a GridObject.
      // Otherwise this is null.
      return transform.parent != null ? transform.parent.GetComponent<GridObject>() != null ?
        transform.parent.GetComponent<GridObject>() : null : null;
    }
  }

  protected virtual void Start()
  {
    // Registers with UIEntityManager, and OnDestroy removes it again. Zeroing the scale hides the
    // entity until the intro animation grows it.
    SingletonBehaviour<UIEntityManager>.Instance.Add(this);
    selectable = true;
    notificationOffset = cameraCenterOffset = progressBarOffset = Vector2.zero;
    transform.localScale = Vector3.zero;
  }

  /// <summary>
  /// Back ease-out curve with overshoot constant s = 1.70158. With d = 0.6 and t = 0.3 it returns
  /// about 1.088, so the scale overshoots before settling at 1 when t = d.
  /// </summary>
  private float BackEaseOut(float t, float b, float c, float d)
  {
    float s = 1.70158f;
    return c * ((t=t/d-1) * t * ((s+1) * t + s) + 1) + b;
  }

  private bool showing = false;
  /// <summary>
  /// The showing flag makes repeated calls, such as each new InstanceItem assignment, play the
  /// intro only once.
  /// </summary>
  public void Show()
  {
    if (showing)
    {
      return;
    }
    showing = true;
    StartCoroutine(IntroScale(transform));
  }

  protected virtual System.Collections.IEnumerator IntroScale(Transform transform)
  {
    // The target is whatever scale the transform has when the coroutine begins. The transform is
    // then grown from zero to that scale.
    Vector3 targetScale = transform.localScale;
    transform.localScale = Vector3.zero;
    
    float scale = 0.0f;
    float t = 0.0f;
    while (t < 0.6f)
    {
      // Caps each step at 0.16 s so that a long frame does not jump most of the 0.6 s animation in
      // one go.
      t += Mathf.Min(Time.deltaTime, 0.16f);
      scale = BackEaseOut(t, 0, 1, 0.6f);
      transform.localScale = targetScale * scale;

      yield return null;
    }
    if (OnIntroScaleComplete != null)
    {
      OnIntroScaleComplete(this);
    }
    yield return null;
  }

  /// <summary>
  /// Raises onDestroyEvent first, while listeners can still read EntityStatic. After that it tears
  /// down the overlays, unhooks the animation callback and leaves the entity manager.
  /// </summary>
  protected virtual void OnDestroy()
  {
    if (onDestroyEvent != null)
    {
      onDestroyEvent(EntityStatic);
    }
    DestroyNotification();
    DestroyProgressBar();
    if (GetAnimRenderer())
    {
      GetAnimRenderer().OnAfterAnimChange -= OnAnimChange;
    }

    SingletonBehaviour<UIEntityManager>.Instance.Remove(this);
  }

  protected virtual void Awake()
  {
    // Stamps lastPoll with the server time so the first Poll waits a full interval.
    lastPoll = new ServerTime(GameServerState.Instance.getTime());
    boxCollider = GetComponent<BoxCollider>();
    dragging = false;
    if (GetAnimRenderer())
    {
      GetAnimRenderer().OnAfterAnimChange += OnAnimChange;
    }
  }

  /// <summary>
  /// Re-applies the baseline height after each animation swap. Once the control points are cached,
  /// the height set by Tick and dragging is left alone.
  /// </summary>
  protected virtual void OnAnimChange(AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata)
  {
    if (newanimdata == null)
    {
      return;  // nothing to do
    }

    if (!gotControlPoints)
    {
      transform.localPosition = new Vector3(transform.localPosition.x, GetLocalPosY(), transform.localPosition.z);
    }
  }

  /// <summary>
  /// Looks up the renderer lazily and caches it. It can still be null when the object has no
  /// AnimRenderer2D.
  /// </summary>
  public virtual AnimRenderer2D GetAnimRenderer()
  {
    if (animRenderer == null)
    {
      animRenderer = GetComponent<AnimRenderer2D>();
    }

    return animRenderer;
  }

  public virtual void Tick()
  {
    ServerTime time = GameServerState.Instance.getTime();
    // When time jumps by several intervals, lastPoll moves forward by exactly one interval per
    // Tick. For example, with lastPoll 1000 and time 3500, lastPoll becomes 3500 − (2500 − 1000) =
    // 2000, so the next Tick polls again.
    if (lastPoll.isValid() && time.getLong() - lastPoll.getLong() >= POLL_INTERVAL)
    {
      Poll();
      long diff = time.getLong();
      lastPoll.internalSetTime(diff - ((diff - lastPoll.getLong()) - POLL_INTERVAL));
    }

    AnimRenderer2D renderer = GetAnimRenderer();
    // Runs once, as soon as an animation controller exists. The effect-centre and camera-centre
    // nodes are read from frame 0 as they are, while the status-bar node falls back to a zero
    // offset when it is not found.
    if (renderer != null && renderer.AnimController != null && !gotControlPoints)
    {
      notificationOffset = (Vector2)GetAnimRenderer().AnimController.GetNodePosition(
        GetAnimRenderer().AnimController.FindNodeIDByName("controlpoint_effectcenter"), 0);
      cameraCenterOffset = (Vector2)GetAnimRenderer().AnimController.GetNodePosition(
        GetAnimRenderer().AnimController.FindNodeIDByName("controlpoint_cameracenter"), 0);
      int statusBarNode = GetAnimRenderer().AnimController.FindNodeIDByName("controlpoint_statusbar");
      if (statusBarNode >= 0)
      {
        progressBarOffset = (Vector2)GetAnimRenderer().AnimController.GetNodePosition(statusBarNode, 0);
      }
      else
      {
        progressBarOffset = Vector2.zero;
      }
      transform.localPosition = new Vector3(transform.localPosition.x, GetLocalPosY(), transform.localPosition.z);
      animationsLoaded = true;
      gotControlPoints = true;
      // InitOnGrid relies on this event to create the notification icon when the animations finish
      // after the entity was placed.
      if (OnAnimationsLoaded != null)
      {
        OnAnimationsLoaded(this);
      }
    }

    if (dragging)
    {
      // Keeps dragging only while the first touch is held and no second touch is down or just
      // released, so a pinch gesture does not move the entity.
      if (!InputManager.IsNewTouchDown(0) && InputManager.IsTouchDown(0) && !InputManager.IsNewTouchDown(0) &&  
          !InputManager.IsTouchDown(1) && !InputManager.IsNewTouchUp(1))
      {
        int gridX = -1;
        int gridY = -1;
        GridChunk chunk = null;
        Vector3 screenPos = (Vector3) InputManager.GetTouchDown(0);
        float worldX, worldZ;
        // Converts the touch into a chunk, tile coordinates and a world position. chunk stays null
        // when the touch is off the grid.
        grid.ScreenPointToGrid(screenPos, out chunk, out gridX, out gridY, out worldX, out worldZ, true);

        if (chunk != null)
        {
          if (transform.localPosition.x != gridX || transform.localPosition.z != gridY)
          {
            if (transform.parent != chunk.transform)
            {
              // Entering a different chunk discards the saved off-grid parent, so a later release
              // restores to the most recent chunk.
              transform.parent = chunk.transform;
              lastGoodParent = null;
            }
            grid.UpdateGridOverlay(chunk, gridX, gridY);
          }
          // Lifted 0.1 above the baseline while dragged. The same offset is kept after the release
          // snap.
          transform.localPosition = new Vector3(worldX, GetLocalPosY() + 0.1f, worldZ);
        }
        else if (Camera.main != null)
        {
          // On the first frame off the grid, remembers the chunk and local position. On later
          // frames the entity is placed at its last world-equivalent position before detaching.
          if (transform.parent != null)
          {
            lastGoodParent = transform.parent;
            lastGoodLocalPosition = transform.localPosition;
          }
          else if (lastGoodParent != null)
          {
            transform.position = lastGoodParent.position + lastGoodParent.TransformVector(lastGoodLocalPosition);
          }
          transform.parent = null;
          Ray camRay = Camera.main.ScreenPointToRay(screenPos);
          RaycastHit hit = new RaycastHit();
          // Off the grid, the entity follows the touch across whatever lies on the "Camera Mesh"
          // layer. If nothing is hit, it stays where it was.
          if (Physics.Raycast(camRay, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Camera Mesh")))
          {
            transform.localPosition = hit.point + new Vector3(0, GetLocalPosY(), 0);
          }
        }
      }
      else if (!InputManager.IsTouchDown(0))
      {
        // Release: reattaches to the last chunk if the drag ended off the grid, then snaps to
        // whole tiles by truncation. For example, x 5.7 with tileWidth 1 becomes 5.
        dragging = false;
        if (transform.parent == null)
        {
          transform.parent = lastGoodParent;
          transform.localPosition = lastGoodLocalPosition;
        }
        int gridXPosition = (int)(transform.localPosition.x / grid.tileWidth);
        int gridYPosition = (int)(transform.localPosition.z / grid.tileHeight);
        transform.localPosition = new Vector3(gridXPosition, GetLocalPosY() + 0.1f, gridYPosition);
        EndDrag();
      }
    }

    if (onTickEvent != null)
    {
      onTickEvent();
    }
  }

  /// <summary>
  /// Has no effect unless Draggable is set. Tick does the actual movement while dragging is true.
  /// </summary>
  public virtual void BeginDrag()
  {
    if (!Draggable)
    {
      return;  //this is an invalid entity and cannot be dragged
    }
    dragging = true;
  }

  public virtual void EndDrag()
  {
  }

  public virtual void Init(EntityStatic entityStatic)
  {
    // Only the first call stores data. Static data that is not a WorldEntityStatic leaves
    // staticData null.
    if (staticData == null)
    {
      staticData = entityStatic as WorldEntityStatic;
    }
  }

  public virtual void InitOnGrid()
  {
    // Must be called after the entity is parented under a GridObject, because GridObj is
    // dereferenced without a check.
    grid = GridObj.GridChunk.Owner;
    Draggable = false;
    initializedOnGrid = true;

    UpdateAnimSortOrder();

    // Creates the icon right away if the animations have already loaded. The subscription below
    // covers the case where they load later.
    if (animationsLoaded)
    {
      CreateNotificationObject();
    }
    OnAnimationsLoaded += UIGameEntity_OnAnimationsLoaded;
  }

  public bool IsSelected
  {
    get
    {
      return GridObj ? GridObj.GridChunk.Owner.SelectedEntity == this : false;
    }
  }

  public virtual bool CanSelect()
  {
    // Touch must be allowed, and selection is refused while visiting another player.
    return AllowTouch && !GameServerState.Instance.isVisiting();
  }

  public virtual void Select()
  {
    // The back-button router only takes this entity when no player is set yet or the tutorial is
    // complete. Deselect, StartMoving and StopMoving use the same condition for their router
    // calls.
    if (!GameServerState.Instance.playerIsSet || GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete())
    {
      AndroidInputRouter.Instance.Register(this);
    }

    if (onSelectEvent != null)
    {
      onSelectEvent();
    }

    // Queues the selected context only when the grid's previously selected entity is not this one,
    // so reselecting the same entity does not queue the context again. OnContextInit unsubscribes
    // itself after the first callback.
    if (selectedContext != null && Grid.PreviouslySelectedEntity != this)
    {
      UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());
      UIManager.Instance.hud.contextbar_.ContextInitialized += OnContextInit;
    }

    if (staticData != null && staticData.SoundOnTap != null)
    {
      AudioManager.PlaySound(staticData.SoundOnTap, AudioManager.SoundContext.ENTITY);
    }
  }

  public virtual void Deselect()
  {
    // Ends any move first so the sorting layer, progress bar and back-button registration are
    // restored before the menu closes.
    if (isMoving)
    {
      StopMoving();
    }

    UIManager.Instance.hud.contextbar_.ShowDefault();
    if (ActiveMenu != null)
    {
      // Pops normally when this entity's menu is on top, and otherwise removes it from inside the
      // menu stack.
      if (ActiveMenu == UIManager.Instance.TopMenu())
      {
        UIManager.Instance.PopMenu();
      }
      else
      {
        UIManager.Instance.PopSpecificMenu(ActiveMenu);
      }
      ActiveMenu = null;
    }

    if (onDeselectEvent != null)
    {
      onDeselectEvent();
    }
    if (!GameServerState.Instance.playerIsSet || GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete())
    {
      AndroidInputRouter.Instance.Unregister(this);
    }
  }

  private bool isMoving = false;
  public bool Moving
  {
    get
    {
      return isMoving;
    }
  }

  public virtual void StartMoving()
  {
    if (!GameServerState.Instance.playerIsSet || GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete())
    {
      AndroidInputRouter.Instance.Register(this);
    }
    // Moving puts the sprite on its own sorting layer and fades out the HUD progress bar.
    // StopMoving reverses both.
    isMoving = true;
    SetAnimSortingLayer(MOVING_SORTING_LAYER);
    if (onStartMovingEvent != null)
    {
      onStartMovingEvent();
    }

    ObjectProgressBar progressBar = UIManager.Instance.hud.GetProgressBar(this);
    if (progressBar != null)
    {
      progressBar.FadeOut();
    }
  }

  public virtual void StopMoving()
  {
    if (!GameServerState.Instance.playerIsSet || GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete())
    {
      AndroidInputRouter.Instance.Unregister(this);
    }
    isMoving = false;
    SetAnimSortingLayer(DEFAULT_SORTING_LAYER);
    // Recomputes the order because the entity may now sit on a different chunk or tile than when
    // it was lifted.
    UpdateAnimSortOrder();
    if (onStopMovingEvent != null)
    {
      onStopMovingEvent();
    }

    ObjectProgressBar progressBar = UIManager.Instance.hud.GetProgressBar(this);
    if (progressBar != null)
    {
      progressBar.FadeIn();
    }
  }

  protected virtual ContextStatic SelectedContext()
  {
    return selectedContext;
  }

  public virtual GameObject CreateNotificationObject()
  {
    return null;
  }

  protected void ReparentNotifiation(GameObject notificationObj)
  {
    // Parents the icon under WorldHUDRoot, which is the entity itself unless a subclass overrides
    // it. The icon is placed at the effect-centre offset and draws one order above the sprite.
    notificationObj.transform.parent = WorldHUDRoot() as Transform;
    notificationObj.transform.localPosition = NotificationOffset;
    notificationObj.transform.localRotation = Quaternion.identity;
    notificationObj.transform.localScale = Vector3.one;

    NotificationIcon notification = notificationObj.GetComponent<NotificationIcon>();
    if (GetAnimRenderer() != null)
    {
      notification.SetOrder(GetAnimRenderer().SortingLayerOrder + 1);
    }
  }

  protected void RegisterNotification(NotificationIcon notification)
  {
    UIManager.Instance.hud.RegisterNotificationIcon(this, notification);
  }

  public virtual void DestroyNotification()
  {
    // The UIManager and hud checks let this run from OnDestroy even when the HUD is already gone.
    // The field is cleared in every case.
    if (UIManager.Instance != null && UIManager.Instance.hud != null)
    {
      UIManager.Instance.hud.DeregisterNotificationIcon(this);
    }
    if (notificationIcon != null)
    {
      Destroy(notificationIcon);
    }
    notificationIcon = null;
  }

  public virtual Transform WorldHUDRoot()
  {
    return gameObject.transform as Transform;
  }

  protected virtual void DisplayMenu() {}
  protected virtual void CollectRewards() {}
  public virtual void SyncToClient() {}

  #region Mute / Volume
  /// <summary>
  /// Without an instance, the entity reports not muted and full volume (100).
  /// </summary>
  public bool isMuted()
  {
      if (InstanceItem != null)
      {
          return InstanceItem.getMuted();
      }
      return false;
  }

  public int getVolume()
  {
      if (InstanceItem != null)
      {
          return InstanceItem.getVolume();
      }
      return 100;
  }

  /// <summary>
  /// Toggles the stored mute state. It needs InstanceItem to be set.
  /// </summary>
  public void Mute()
  {
      setMute(!InstanceItem.getMuted());
  }

  public virtual void setMute(bool mute)
  { 
    // While visiting, no command is sent. The audio is only re-synced to the stored state, which
    // undoes any local change.
    if (GameServerState.Instance.isVisiting())
    {
      RefreshMidiState();
      return;
    }
    GameEntityMute mc = GameServerState.Instance.entityMute(InstanceItem, mute);
    Offer o = GameServerState.Instance.findBestOffer(mc, false);
    GameServerState.Instance.applyOffer(mc, o);
    if (GameServerState.Instance.isValidCommand(mc, false))
    {
      GameServerState.Instance.commandExecute(mc);
      RefreshMidiState();
    }
  }

  public virtual void setVolume(int volume)
  { 
    if (GameServerState.Instance.isVisiting())
      return;
    // Preview only: applies the volume to the child MIDI track and keeps it in uiVolume for
    // commitVolume. For example, 75 becomes a track volume of 0.75.
    uiVolume = volume;
    MidiTrackInstance midiInst = gameObject.GetComponentInChildren<MidiTrackInstance>();
    if (midiInst)
    {
      midiInst.IsMuted = InstanceItem.getMuted();
      midiInst.Volume = ((float)volume) / 100.0f;
    }
  }

  public virtual void commitVolume(bool cancel)
  { 
    // Cancelling, or visiting, throws away the previewed volume by re-applying the stored one.
    // Otherwise uiVolume is sent, and the audio is re-synced whether the command is valid or not.
    if (cancel || GameServerState.Instance.isVisiting())
    {
      RefreshMidiState();
      return;
    }
    GameEntityMute mc = GameServerState.Instance.entityVolume(InstanceItem, uiVolume);
    Offer o = GameServerState.Instance.findBestOffer(mc, false);
    GameServerState.Instance.applyOffer(mc, o);
    if (GameServerState.Instance.isValidCommand(mc, false))
    {
      GameServerState.Instance.commandExecute(mc);
    }
    RefreshMidiState();
  }

  public void RefreshMidiState()
  {
    if (InstanceItem == null)
    {
      Debug.LogError("No instance item when refreshing MIDI", gameObject);
      return;
    }

    // Copies the stored mute state and volume (0–100 mapped to 0–1) onto the first
    // MidiTrackInstance in the children, if there is one.
    MidiTrackInstance midiInst = gameObject.GetComponentInChildren<MidiTrackInstance>();
    if (midiInst)
    {
      midiInst.IsMuted = InstanceItem.getMuted();
      midiInst.Volume = ((float)InstanceItem.getVolume()) / 100.0f;
    }
  }
  #endregion

  #region Sell
  /// <summary>
  /// Checks the sell command but does not execute it. The sale happens only in OnSellConfirmation,
  /// after the player confirms the dialog.
  /// </summary>
  public virtual void SellEntity()
  {
    string sellMsg = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_SELL_MSG");
      
    GameEntitySell sellCommand = GameServerState.Instance.sellItem(InstanceItem);
    sellEntityOffer = GameServerState.Instance.findBestOffer(sellCommand, false);
    GameServerState.Instance.applyOffer(sellCommand, sellEntityOffer);
    ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(sellCommand);
    
    if (validationCode == ServerCommand.ValidationCode.VALID)
    {
      IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(sellCommand);
      // Fills the name and price placeholders from the first reward only. With no rewards, the
      // message keeps its placeholders.
      if (rewards != null && rewards.Count > 0)
      {
        System.Text.RegularExpressions.Regex nameRgx = new System.Text.RegularExpressions.Regex("{MONSTER_NAME}");
        sellMsg = nameRgx.Replace(sellMsg, SOLVEDEXLocalization.Instance.getString(staticData.getName()));
        System.Text.RegularExpressions.Regex priceRgx = new System.Text.RegularExpressions.Regex("{SELL_PRICE}");
        sellMsg = priceRgx.Replace(sellMsg, rewards[0].getCount() + " " + SOLVEDEXLocalization.Instance.getString(rewards[0].getStaticData().getName()));
      }
      UIManager.Instance.hud.contextbar_.Hide();
      UIManager.Instance.hud.contextbar_.QueuedContext = null;
      GameObject confirmation = UIManager.Instance.DisplayConfirmation(sellMsg);
      confirmation.GetComponent<ConfirmationScript>().ConfirmationSubmitted += OnSellConfirmation;

      // The reward list is used only to build the message, and it is handed back through
      // ReturnInventoryEntityList before the dialog is answered.
      GameServerState.ReturnInventoryEntityList(rewards, true);
    }
    else if (validationCode == ServerCommand.ValidationCode.LAST_ENTITY_OF_TYPE)
    {
      // Shows an empty notification, then writes the localized, type-specific text into the menu
      // that the notification pushed on top.
      UIManager.Instance.DisplayNotification(string.Empty);
      GameObject topMenu = UIManager.Instance.TopMenu();
      NotificationScript notification = topMenu.GetComponent<NotificationScript>();

      string type = SOLVEDEXLocalization.Instance.getString("ERROR_" + validationCode.ToString());
      System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("{ENTITY_TYPE}");
      type = rgx.Replace(type, SOLVEDEXLocalization.Instance.getString("TYPE_" + staticData.getType().ToString()));
      notification.SetText(type);

      Grid.DeselectEntity();
    }
    else
    {
      UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
      Grid.DeselectEntity();
    }
  }

  private void OnSellConfirmation(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs e)
  {
    // One-shot handler: it unsubscribes before acting, so the dialog cannot trigger a second sale.
    sender.ConfirmationSubmitted -= OnSellConfirmation;
    if (e.confirmed)
    {
      Grid.SellGameEntity(this);
      Monster monster = InstanceItem as Monster;
      // Selling a favourite monster also sends a favourites refresh, which runs only if it
      // validates.
      if (monster != null && monster.getFavorite())
      {
        GameEntityRefreshFavorite cmd = GameServerState.Instance.refreshFavorites(0);
        Offer o = GameServerState.Instance.findBestOffer(cmd, false);
        GameServerState.Instance.applyOffer(cmd, o);
        ServerCommand.ValidationCode hash_code = GameServerState.Instance.commandValidate(cmd);
        if (hash_code == ServerCommand.ValidationCode.VALID)
        {
          GameServerState.Instance.commandExecute(cmd);
        }
      }
    }
    else
    {
      Grid.DeselectEntity();
    }
    // Whether or not the sale went ahead, the context bar that SellEntity hid is restored.
    UIManager.Instance.hud.contextbar_.ShowDefault();
    UIManager.Instance.hud.contextbar_.Show();
  }
  #endregion

  /// <summary>
  /// Hook that Tick calls at most once per tick, when at least POLL_INTERVAL has passed.
  /// </summary>
  protected virtual void Poll()
  {
  }

  /// <summary>
  /// Detaches the HUD overlays but keeps notificationIcon itself. DestroyNotification is the method
  /// that destroys it.
  /// </summary>
  public virtual void CleanUp()
  {
    DestroyProgressBar();
    if (notificationIcon != null)
    {
      UIManager.Instance.hud.DeregisterNotificationIcon(this);
    }
  }

  #region Speed Up

  /// <summary>
  /// Both ad handlers unsubscribe both events and re-enable input, so whichever fires first ends
  /// the wait. The stored command runs only for this entity's placement and only if it still
  /// validates.
  /// </summary>
  private void UnityAdManager_onAdDidDismiss(string placement, string network, string eventName)
  {
    ads.UnityAdManager.onAdDidDismiss -= UnityAdManager_onAdDidDismiss;
    ads.UnityAdManager.onAdDidFailLoad -= UnityAdManager_onAdDidFailLoad;
    GameStateManager.Instance.SetInputEnabled(true);

    if (placement != speedUpAdPlacement || !GameServerState.Instance.isValidCommand(speedUpAdCommand, false))
    {
      return;
    }

    GameServerState.Instance.commandExecute(speedUpAdCommand);

    if (UIManager.Instance.hud.contextbar_.ActiveContext != SelectedContext())
    {
      UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());
    }

    speedUpAdCommand = null;
  }

  private void UnityAdManager_onAdDidFailLoad(string placement, string network, string eventName)
  {
    ads.UnityAdManager.onAdDidDismiss -= UnityAdManager_onAdDidDismiss;
    ads.UnityAdManager.onAdDidFailLoad -= UnityAdManager_onAdDidFailLoad;
    GameStateManager.Instance.SetInputEnabled(true);

    UIManager.Instance.DisplayNotification("NOTIFICATION_SPEEDUP_AD_FAILED");
    speedUpAdCommand = null;
  }

  public virtual void ConfirmSpeedUp()
  {
    // The offer found here is kept in speedUpOffer, and SpeedUpStructure reuses it when the player
    // pays with diamonds.
    GameStructureSpeedup cmd = GameServerState.Instance.structureSpeedup(InstanceItem, 0);
    speedUpOffer = GameServerState.Instance.findBestOffer(cmd, false);
    GameServerState.Instance.applyOffer(cmd, speedUpOffer);
    List<InventoryEntity> costs = GameServerState.Instance.commandCost(cmd);

    string msg = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_SPEED_UP_STRUCTURE"); 

    System.Text.RegularExpressions.Regex timerRgx = new System.Text.RegularExpressions.Regex("{AD_SPEEDUP_TIME}");
    // Fills the ad time placeholder with adCoinTimer divided by 60. The currency placeholders are
    // filled only when the command has a cost, and only from the first cost entry.
    msg = timerRgx.Replace(msg, (GameServerState.Instance.getStaticData().getPlayerStaticState().adCoinTimer / 60).ToString());

    if (costs != null)
    {
      System.Text.RegularExpressions.Regex costRgx = new System.Text.RegularExpressions.Regex("{CURRENCY_AMOUNT}");
      msg = costRgx.Replace(msg, (costs[0].getCount()).ToString());
      System.Text.RegularExpressions.Regex typeRgx = new System.Text.RegularExpressions.Regex("{CURRENCY_TYPE}");
      msg = typeRgx.Replace(msg, SOLVEDEXLocalization.Instance.getString(costs[0].getStaticData().getName()));
    }

    CraftingProgress progress;
    bool inProgress = GameServerState.Instance.craftingProgress(InstanceItem, out progress);
    // The end time is the current crafting start plus the required seconds. The popup receives it
    // with the message and the ad placement.
    ServerTime endTime = progress.currentStart;
    endTime.addSeconds(progress.currentRequired);

    GameObject confirmation = UIManager.Instance.PushMenu("menu_popup_speedup", UIManager.Instance.frontPopupRoot);
    SpeedupConfirmationScript speedupConfirmation = confirmation.GetComponent<SpeedupConfirmationScript>();
    speedupConfirmation.Init(InstanceItem, msg, endTime, speedUpAdPlacement);
    speedupConfirmation.SpeedupConfirmationSubmitted += OnSpeedUpConfirmation;

    AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
  }
  
  protected void OnSpeedUpConfirmation(object sender, SpeedupConfirmationScript.SpeedupConfirmationEventArgs args)
  {
    if (args.confirmed)
    {
      if (args.speedupOption == SpeedupConfirmationScript.SpeedupOption.DIAMONDS)
      {
        SpeedUpStructure();
      }
      else if (args.speedupOption == SpeedupConfirmationScript.SpeedupOption.VIDEO)
      {
        // Input stays disabled until one of the two ad handlers runs. The command to execute comes
        // from the popup's event arguments.
        GameStateManager.Instance.SetInputEnabled(false);

        ads.UnityAdManager.onAdDidDismiss += UnityAdManager_onAdDidDismiss;
        ads.UnityAdManager.onAdDidFailLoad += UnityAdManager_onAdDidFailLoad;

        speedUpAdCommand = args.command as GameStructureSpeedupAd;
        ads.UnityAdManager.ShowPlacement(speedUpAdPlacement, string.Empty, false, true);

        if (UIManager.Instance.hud.contextbar_.ActiveContext != SelectedContext())
        {
          UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());
        }
      }

      // The handler detaches only on a confirmed choice, so after a cancel it stays subscribed to
      // that popup.
      if (sender is SpeedupConfirmationScript)
      {
        (sender as SpeedupConfirmationScript).SpeedupConfirmationSubmitted -= OnSpeedUpConfirmation;
      }
    }
  }

  protected virtual void SpeedUpStructure()
  {
    GameStructureSpeedup cmd =  GameServerState.Instance.structureSpeedup(InstanceItem, 0);
    // Prefers the offer stored by ConfirmSpeedUp so the price matches the one shown. Otherwise it
    // finds a new offer.
    if (speedUpOffer != null) 
    {
      GameServerState.Instance.applyOffer(cmd, speedUpOffer);
    }
    else
    {
      Debug.Log("Error: No stored offer found.  Finding new offer.");
      Offer o = GameServerState.Instance.findBestOffer(cmd, false);
      GameServerState.Instance.applyOffer(cmd, o);
    }

    ServerCommand.ValidationCode hash_code = GameServerState.Instance.commandValidate(cmd);
    if (hash_code == ServerCommand.ValidationCode.VALID)
    {    
      List<InventoryEntity> costs = GameServerState.Instance.commandCost(cmd);
      GameServerState.Instance.commandExecute(cmd);
      if (UIManager.Instance.hud.contextbar_.ActiveContext != SelectedContext())
      {
        UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());
      }
      // Updates the HUD diamond count from the player inventory after the speed-up is paid.
      UIManager.Instance.hud.gameObject.GetComponent<HUDScript>().SetDiamonds(GameServerState.Instance.getPlayerInventory().count(GameServerStateBase.DiamondsID()));
    }
    else
    {
      if (hash_code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
      {
        // Insufficient currency opens the buy-currency flow for this command. Any other failure
        // shows a plain error, and both play the error sound.
        UIManager.Instance.DisplayBuyCurrency("ERROR_" + hash_code.ToString(), cmd);
      }
      else
      {
        UIManager.Instance.DisplayNotification("ERROR_" + hash_code.ToString());
      }
      AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
    }
  }
  #endregion

  /// <summary>
  /// Handles the grid's placement result. The volume is committed on confirm and reverted on
  /// cancel.
  /// </summary>
  protected virtual void Grid_ObjectPlacementSubmission(Grid.ObjectPlacementArgs args)
  {
    commitVolume(!args.Confirmed);
    if (args.Confirmed)
    {
      GameCraftQueueCollect cmd = GameServerState.Instance.craftQueueCollect(InstanceItem);
      // A stored collect offer is used once and cleared. Without one, a new offer is found.
      if (craftQueueCollectOffer != null)
      {
        GameServerState.Instance.applyOffer(cmd, craftQueueCollectOffer);
        craftQueueCollectOffer = null;
      }
      else
      {
        Offer o = GameServerState.Instance.findBestOffer(cmd, false);
        GameServerState.Instance.applyOffer(cmd, o);
      }

      if (GameServerState.Instance.isValidCommand(cmd, true))
      {
        IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(cmd);
        GameServerState.Instance.commandExecute(cmd);

        // A placement is bought only when collecting from the craft queue yielded rewards. The buy
        // targets the chosen chunk, tile and flip on the current island.
        if (rewards.Count > 0)
        {
          GameEntityBuy buy = GameServerState.Instance.entityBuy_v2(args.EntityStatic.getDatabaseID(),
            GameStateManager.Instance.GetCurrentIsland().getDatabaseID(),
            args.Chunk.chunkId, args.GridX, args.GridY, args.Flipped);

          Offer o = GameServerState.Instance.findBestOffer(buy, false);
          GameServerState.Instance.applyOffer(buy, o);
          if (GameServerState.Instance.isValidCommand(buy, true))
          {
            // The world entity returned by the buy becomes the instance of the entity being moved.
            // Only then is the placement finalized and the handler detached.
            WorldEntity we = GameServerState.Instance.specialExecute_v2(buy);
            if (we != null)
            {
              Grid.MovingEntity.GetComponent<UIGameEntity>().InstanceItem = we;
              Grid.PlaceGameEntity();
              Grid.ObjectPlacementSubmission -= Grid_ObjectPlacementSubmission;
            }
            GameEntityRefreshFavorite cmdf = GameServerState.Instance.refreshFavorites(0);
            Offer of = GameServerState.Instance.findBestOffer(cmdf, false);
            GameServerState.Instance.applyOffer(cmdf, of);
            ServerCommand.ValidationCode hash_code = GameServerState.Instance.commandValidate(cmdf);
            if (hash_code == ServerCommand.ValidationCode.VALID)
            {
              GameServerState.Instance.commandExecute(cmdf);
            }
          }
        }

        // The collect rewards go back through ReturnInventoryEntityList after any buy has run.
        GameServerState.ReturnInventoryEntityList(rewards, true);
      }
    }
    else
    {
      // Cancel drops the pending placement and detaches this handler.
      Grid.CancelPlaceGameEntity();
      Grid.ObjectPlacementSubmission -= Grid_ObjectPlacementSubmission;
    }
  }

  public void Tint(Color color)
  {
    if (GetAnimRenderer() != null)
    {
      GetAnimRenderer().TintColor = color;
    }
  }

  /// <summary>
  /// Ends the move, then keeps or reverts the previewed volume depending on cancelled.
  /// </summary>
  public virtual void OnEntityPlaced(bool cancelled)
  {
    StopMoving();
    commitVolume(cancelled);
  }

  public virtual void OnEntityLifted()
  {
    StartMoving();
    // Starts local flipping from the instance's stored orientation, so FlipLocally toggles from
    // what is on screen.
    localFlip = InstanceItem.getFlip();
  }

  public void FlipLocally()
  {
    // Changes only the local flip. Listeners are told before the renderer is updated.
    localFlip = !localFlip;
    if (onEntityFlipped != null)
    {
      onEntityFlipped(this);
    }
    UpdateAnimFlip();
  }

  /// <summary>
  /// One-shot: Select subscribes this handler, and it removes itself on the first context
  /// initialization.
  /// </summary>
  public virtual void OnContextInit()
  {
    UIManager.Instance.hud.contextbar_.ContextInitialized -= OnContextInit;
  }

  public virtual void RequestNewOrder()
  {
  }

  protected virtual void UpdateActiveContext()
  {
    // When this entity is the one being moved, the moving context is shown. Without a moving
    // context the placement is cancelled instead.
    if (Grid != null && Grid.MovingEntity && Grid.MovingEntity.GetComponent<UIGameEntity>() == this)
    {
      if (movingContext != null)
      {
        if (UIManager.Instance.hud.contextbar_.ActiveContext != movingContext)
        {
          UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, movingContext);
        }
      }
      else
      {
        Grid.CancelPlaceObject();
      }
    }
    else if (CanShowSelectedContext())
    {
      UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());
    }
  }

  protected virtual bool CanShowSelectedContext()
  {
    // All four must hold: this is the grid's selected entity, its context is not already active,
    // it has an open menu, and that menu has no context of its own.
    return Grid.SelectedEntity == this && 
        UIManager.Instance.hud.contextbar_.ActiveContext != SelectedContext() && 
        Grid.SelectedEntity.ActiveMenu != null && 
        Grid.SelectedEntity.ActiveMenu.GetComponent<MenuScript>().context == null;
  }

  public virtual AnimData2D GetDefaultAnim()
  {
    return null;
  }

  public virtual void OnReplacedWithPlaceholder(UIPlaceholder activePlaceholder)
  {
    this.activePlaceholder = activePlaceholder;
  }

  /// <summary>
  /// The notification icon is recreated once the placeholder that replaced this entity is gone.
  /// </summary>
  public virtual void OnPlaceholderDestroyed()
  {
    activePlaceholder = null;
    CreateNotificationObject();
  }
  #region private
  private UnlockLevelTooltip unlockTooltip;

  public virtual void DisplayUnlockTooltip(Transform root)
  {
    // Created lazily, only once, under the given root. Later calls leave it unchanged.
    if (unlockTooltip == null)
    {
      unlockTooltip = Instantiate(UIManager.Instance.hud.unlockLevelTooltipPrefab).GetComponent<UnlockLevelTooltip>();
      unlockTooltip.transform.parent = root;
      unlockTooltip.transform.localPosition = Vector3.zero;
      unlockTooltip.transform.localRotation = Quaternion.identity;
      unlockTooltip.Init(this);
    }
  }

  protected virtual ObjectProgressBar CreateProgressBar(Vector2 offset)
  {
    // The HUD keeps one progress bar per entity, so an existing one is returned. Otherwise a new
    // one is created, initialized at the offset and registered.
    ObjectProgressBar returnObj = UIManager.Instance.hud.GetProgressBar(this);
    if (returnObj != null)
    {
      return returnObj;
    }

    returnObj = Instantiate(UIManager.Instance.hud.progressBarPrefab_).GetComponent<ObjectProgressBar>();
    
    returnObj.Init(this, offset, ProgressBarRoot());
    UIManager.Instance.hud.RegisterProgressBar(this, returnObj);

    return returnObj;
  }

  protected void DestroyProgressBar()
  {
    if (progressBar != null)
    {
      if (UIManager.Instance != null)
      {
        UIManager.Instance.hud.DeregisterProgressBar(this);
      }
      Destroy(progressBar.gameObject);
    }
  }

  /// <summary>
  /// Root handed to new progress bars. It is null unless a subclass overrides it.
  /// </summary>
  protected virtual Transform ProgressBarRoot()
  {
    return null;
  }

  protected void UIGameEntity_OnAnimationsLoaded(UIGameEntity entity)
  {
    // One-shot: unsubscribes and then creates the notification icon once the animations have
    // loaded.
    OnAnimationsLoaded -= UIGameEntity_OnAnimationsLoaded;
    CreateNotificationObject();
  }

  public bool CanHandlePress()
  {
    return true;
  }

  #endregion
  public virtual void AndroidBackPressed()
  {
    // Back while moving cancels the placement and reselects this entity. Back while selected
    // deselects it.
    if (Moving)
    {
      Grid.CancelPlaceObject();
      Grid.AttemptSelectEntity(this, false);
    }
    else if (Grid.SelectedEntity != null && Grid.SelectedEntity == this)
    {
      Grid.DeselectEntity();
    }
  }
}
