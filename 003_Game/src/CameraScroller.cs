/*
 * Moves the main camera by tracking a point on the ground plus a zoom level, and each frame turns
 * the pair into a camera position set back along the view axis. Ground points come from raycasts
 * against the "Camera Mesh" layer, or else from a plane through BoundingCube, and are clamped
 * inside that cube's x/z extent. Update runs one of two modes: a smooth glide toward a target set
 * by FocusOn, or interactive handling of drags, fling inertia, edge panning while an entity is
 * dragged, pinch zoom and scroll-wheel zoom. Nothing happens until the grid property is assigned,
 * because its setter finds BoundingCube and restores the saved view for the island. The same pass
 * also places the audio listener and scales MIDI volume by zoom.
 */
using DG.Tweening;
using System;
using UnityEngine;

/**
 * Pans the camera around the scene
 */
public class CameraScroller : MonoBehaviour
{
    public delegate void EntityTouchedDelegate();

    public delegate void CameraDraggedDelegate();

    public delegate void CameraTappedDelegate();

    public delegate void CameraZoomedDelegate();

    public delegate void CameraMovementEndedDelegate();

    private const float INTERACTIVE_BUILDING_ZOOM = 2.25f;
    private const float ZOOM_TWEEN_TIME = 0.5f;
    private const float SCROLL_MAX_SPEED = 4096f;
    private const float SCROLL_GRAVITY = 9f;
    private const float SCROLL_FRICTION_COEFFICIENT = 0.09375f; //0.75/8
    private const int TOUCH_BUFFER_POINTS = 5;
    private const int TOUCH_THRESHOLD = 20;
    private const bool ADJUST_ZOOM_BASED_ON_GROUND = true;

    /// <summary>
    /// Backing field for grid. Assign through the property so that the camera setup runs.
    /// </summary>
    Grid grid_;

    public CameraFocalPoint focalPoint;

    /// <summary>
    /// setZoom and pinch zoom clamp targetZoom into [minZoom, maxZoom]. currentZoom only reaches a
    /// clamped value by smoothing toward it.
    /// </summary>
    public float minZoom;
    public float maxZoom;
    public float ZoomSpeed = 2.0f;

    public GameObject terrainRoot;

    /// <summary>
    /// Set in Start to PI/30 radians, which is 6 degrees. It is used only to derive the listener
    /// distance in Update.
    /// </summary>
    private float baseCameraFov;

    /// <summary>
    /// Bounds used by FOVTo. SetFOV does not clamp.
    /// </summary>
    public float minFov;
    public float maxFov;

    public event EntityTouchedDelegate EntityTouched;
    public event CameraDraggedDelegate CameraDragged;
    public event CameraTappedDelegate CameraTapped;
    public event CameraZoomedDelegate CameraZoomed;
    public event CameraMovementEndedDelegate CameraMovementEnded;

    private Vector2 cameraVelocity;

    /// <summary>
    /// Captured once in Start from the main camera and normalized. A later camera rotation is not
    /// reflected here.
    /// </summary>
    private Vector3 up;
    private Vector3 right;
    private Vector3 forward;

    /// <summary>
    /// Plane through the world origin whose normal is the view direction. Only CameraDistance uses
    /// it. RayToGroundPt builds its own local plane.
    /// </summary>
    private Plane hPlane;

    /// <summary>
    /// Reports only the FocusOn-driven glide. Drags and fling inertia do not count as moving.
    /// </summary>
    public bool IsMoving
    {
        get
        {
            return SmoothMovingMode;
        }
    }

    //The grid reference for the Grid with which to interact
    public Grid grid
    {
        get
        {
            return grid_;
        }
        set
        {
            grid_ = value;
            // Assigning null stores it and stops here. Update then does nothing until a grid
            // arrives.
            if (grid == null) return;
            //Find the bounding cube for the terrain
            if (BoundingCube == null)
            {
                // Looked up by name only once. RayToGroundPt reads its transform whenever a ray
                // misses the Camera Mesh layer.
                BoundingCube = GameObject.Find("BoundingCube");
            }
            // Starts the current point 1000 units back along the view axis from the default point.
            // The FocusOn calls below then glide it to the target.
            currentGroundPt = (ComputeDefaultGroundPt() + (Camera.main.transform.forward * -1000));
            targetGroundPt = currentGroundPt;

            if (GameStateManager.Instance.GetCurrentIsland() != null)
            {
                // Saved settings are keyed by the island's database ID.
                Options.PlayerOptions.CameraSettings cameraSettings = Game.GameServerState.Instance.getPlayerOptions().getIslandCameraSettings(GameStateManager.Instance.GetCurrentIsland().getDatabaseID());

                // A saved zoom of 0 means nothing was saved. While visiting, the default view is
                // always used, which matches saveCameraSettings skipping both cases.
                if (!Game.GameServerState.Instance.isVisiting() && cameraSettings.zoom != 0)
                {
                    FocusOn(cameraSettings.position, cameraSettings.zoom);
                }
                else
                {
                    // 0.85 is the default zoom, and it is applied to both current and target so
                    // that there is no zoom animation.
                    currentZoom = 0.85f;
                    targetZoom = 0.85f;
                    FocusOn(ComputeDefaultGroundPt(), targetZoom);
                }
            }
            else
            {
                currentZoom = 0.85f;
                targetZoom = 0.85f;
                FocusOn(ComputeDefaultGroundPt(), 0.85f);
            }
            if (Game.GameServerState.Instance.getPlayerOptions() != null)
            {
                // Applied directly, with no tween and no clamp to minFov/maxFov.
                SetFOV(Game.GameServerState.Instance.getPlayerOptions().FieldOfView);
            }

            // Places the camera at once so that it has a valid position before the next Update.
            transform.position = ComputeCameraPtFromGroundPt(currentGroundPt, currentZoom);
        }
    }

    public UnityEngine.AudioListener listener;

    /// <summary>
    /// The smoothed zoom actually shown, not the target.
    /// </summary>
    public float CurrentZoom
    {
        get
        {
            return currentZoom;
        }
    }

    public Vector3 Forward
    {
        get
        {
            return forward;
        }
    }

    //Convert Unity camera cordinates to our Isometric coordinate for movement

    void Start()
    {
        up = Camera.main.transform.up.normalized;
        right = Camera.main.transform.right.normalized;
        forward = Camera.main.transform.forward.normalized;
        zoomTweenStartTime = -1f;
        zoomTweenStartValue = zoomTweenEndValue = 0;

        // The listener copies the camera axes so that audio orientation matches the view.
        listener.transform.up = up;
        listener.transform.right = right;
        listener.transform.forward = forward;

        hPlane = new Plane(forward, Vector3.zero);

        // Replaces the 800 default with the distance along the screen-centre ray to hPlane.
        baseCameraDistance = CameraDistance();
        baseCameraFov = Mathf.PI / 30;
        // Created only here, which is why Update checks it for null.
        fovTweenProperties = new FOVTweenProperties();
    }

    void Awake()
    {
        // Orthographic sorting orders transparent objects along the view direction, not by
        // distance from the camera position.
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;

        // Mask holding only the "Camera Mesh" layer. RayToGroundPt raycasts against nothing else.
        CameraMeshLayerMask = 1 << LayerMask.NameToLayer("Camera Mesh");
    }

    private Material lineMaterial;

    private FOVTweenProperties fovTweenProperties;
    private float zoomTweenStartTime;
    private float zoomTweenStartValue;
    private float zoomTweenEndValue;

    /// <summary>
    /// currentGroundPt is what the camera shows this frame and targetGroundPt is where it is
    /// heading. While dragging, the two are set equal every frame.
    /// </summary>
    private Vector3 currentGroundPt;
    private Vector3 targetGroundPt;
    /// <summary>
    /// Ground point under the finger when the press began. Each drag frame measures its
    /// displacement from this fixed point.
    /// </summary>
    private Vector3 firstDownGroundPt;

    /// <summary>
    /// SmoothDamp velocity state. FocusOn zeroes it so that each glide starts from rest.
    /// </summary>
    private Vector3 camPosSmoothVel;
    private float camZoomSmoothVel;

    private Vector2 lastTouchPt;
    private Vector2 mouseStartDrag;
    /// <summary>
    /// avgPosDif is a running average of per-frame drag displacement, and it seeds the fling on
    /// release. camPosVel is the fling velocity in world units per second, decayed each frame.
    /// </summary>
    private Vector3 avgPosDif;
    private Vector3 camPosVel;

    /// <summary>
    /// True during a FocusOn glide. Touch input is not processed while it is set.
    /// </summary>
    bool SmoothMovingMode = false;
    /// <summary>
    /// Screen-pixel path length of the current drag. A release counts as a tap only if this is at
    /// most TOUCH_THRESHOLD (20).
    /// </summary>
    float DistanceDragged;
    private float targetZoom;
    private float currentZoom;
    /// <summary>
    /// Clamps and stores only the target zoom and returns how much it changed. For example, with
    /// target 1, newzoom 5 and maxZoom 3, the target becomes 3 and the method returns 2. It also
    /// cancels entity following.
    /// </summary>
    float setZoom(float newzoom)
    {
        entityToFollow = null;

        float prevTZoom = targetZoom;
        targetZoom = newzoom;
        if (targetZoom > maxZoom)
        {
            targetZoom = maxZoom;
        }
        else if (targetZoom < minZoom)
        {
            targetZoom = minZoom;
        }
        float tZoomDif = targetZoom - prevTZoom;
        return tZoomDif;
    }

    Vector3 ComputeCameraPtFromGroundPt(Vector3 groundPt, float zoomLevel)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }
        // tan(15°)/tan(fov/2) is 1 at a 30° field of view, so zoom 0.85 puts the camera 40*0.85 =
        // 34 units back. A 20° field of view gives about 1.52, pushing the camera farther back so
        // that the ground area in view stays comparable.
        float proportion15deg = Mathf.Tan(15 * Mathf.Deg2Rad) / Mathf.Tan(Camera.main.fieldOfView * Mathf.Deg2Rad / 2);
        Vector3 camPt = ComputeGroundPtFromWorldPt(groundPt) - Camera.main.transform.forward * (float)zoomDistanceScale * zoomLevel * proportion15deg;
        return camPt;
    }

    Vector3 ComputeGroundPtFromWorldPt(Vector3 worldPt, bool usebounds = true)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }
        // The ray starts 1000 units behind worldPt along the view axis, so a point lying below the
        // surface still projects onto it. Moving worldPt along the view axis does not change the
        // result.
        Ray ray = new Ray(worldPt - Camera.main.transform.forward * 1000, Camera.main.transform.forward);
        return RayToGroundPt(ray, usebounds);
    }

    Vector3 ComputeScreenToGroundPt(Vector3 screenPt, bool usebounds = true)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }
        Ray ray = Camera.main.ScreenPointToRay(screenPt);
        return RayToGroundPt(ray, usebounds);
    }

    Vector3 RayToGroundPt(Ray ray, bool usebounds = true)
    {
        RaycastHit hit;
        hit = new RaycastHit();
        Vector3 raypoint;
        // Resolution order: first a hit on a Camera Mesh collider, then the plane through
        // BoundingCube's centre with its up normal, and finally the ray origin when that plane is
        // parallel or behind.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, CameraMeshLayerMask))
        {
            raypoint = hit.point;
        }
        else
        {
            Plane hPlane = new Plane(BoundingCube.transform.up, BoundingCube.transform.position);
            float distance;
            if (hPlane.Raycast(ray, out distance))
            {
                raypoint = ray.GetPoint(distance);
            }
            else
            {
                raypoint = ray.origin;
            }
        }
        // Unity's implicit bool also treats a destroyed cube as absent. In the cube's local space
        // its faces sit at ±0.5, so clamping x and z keeps the point within the cube's footprint
        // while leaving y unchanged.
        if (BoundingCube && usebounds)
        {
            Transform bounds = BoundingCube.transform;
            Vector3 bpoint = bounds.InverseTransformPoint(raypoint);
            bpoint.x = Mathf.Clamp(bpoint.x, -0.5f, 0.5f);
            bpoint.z = Mathf.Clamp(bpoint.z, -0.5f, 0.5f);
            raypoint = bounds.TransformPoint(bpoint);
            // Re-projects the clamped point onto the surface without bounds, so there is no second
            // recursion.
            raypoint = ComputeGroundPtFromWorldPt(raypoint, false);//false because we just did the checking here
        }
        return raypoint;
    }

    Vector3 ComputeDefaultGroundPt()
    {
        Vector3 defaultPt = Vector3.zero;
        // Without a grid default marker, the world origin is projected instead.
        if (grid.defaultGroundPt != null)
        {
            defaultPt = grid.defaultGroundPt.transform.position;
        }
        return ComputeGroundPtFromWorldPt(defaultPt);
    }

    Vector2 ZoomScreenPt;
    /// <summary>
    /// ZoomStart records whether the current pinch has a baseline. startZoom and the two start
    /// points are that baseline.
    /// </summary>
    bool ZoomStart = false;
    float startZoom;
    Vector2 ZoomStartPt0;
    Vector2 ZoomStartPt1;
    /// <summary>
    /// While set, the target ground point is recomputed every frame from this entity. setZoom,
    /// PanCamera, point FocusOn, new touches and an empty grid selection all clear it.
    /// </summary>
    UIGameEntity entityToFollow;

    private Vector2 lastFocusEntityOffset;

    private GameObject BoundingCube;

    private int CameraMeshLayerMask;

    /// <summary>
    /// Camera distance in world units per unit of zoom at a 30° field of view.
    /// </summary>
    const float zoomDistanceScale = 40;

    //Called from every frame
    void Update()
    {
        if (Camera.main == null)
        {
            return;
        }
        if (grid == null)
        {
            return;
        }

        // The FOV tween advances in both modes.
        if (fovTweenProperties != null && !fovTweenProperties.Complete())
        {
            Camera.main.fieldOfView = fovTweenProperties.GetCurrentValue();
        }

        if (SmoothMovingMode)
        {
            // Dropping touch bookkeeping means a press made during a glide is never treated as a
            // drag or tap afterwards.
            gotTouchDown = false;
            hudTouched = false;
            if (entityToFollow != null)
            {
                targetGroundPt = ComputeGroundPtFromWorldPt(GetEntityWorldPoint(entityToFollow, lastFocusEntityOffset));
            }
            // The base smooth time is 0.2 s, scaled by the multiplier, so 2.0 gives 0.4 s.
            currentGroundPt = Vector3.SmoothDamp(currentGroundPt, targetGroundPt, ref camPosSmoothVel, 0.2f * focusSpeedMultiplier);
            currentZoom = Mathf.SmoothDamp(currentZoom, targetZoom, ref camZoomSmoothVel, 0.2f * focusSpeedMultiplier);

            // The glide ends when zoom is within 0.01 and position within 0.01 of the target.
            if (Mathf.Abs(currentZoom - targetZoom) <= 0.01f)
            {
                if ((currentGroundPt - targetGroundPt).magnitude < 0.01f)
                {
                    SmoothMovingMode = false;
                    targetZoom = currentZoom;
                    if (CameraMovementEnded != null)
                        CameraMovementEnded();
                }
            }
            // When following an entity, the position tolerance widens to 0.4. entityToFollow stays
            // set afterwards, so the interactive branch keeps tracking it while it is selected.
            if (SmoothMovingMode && entityToFollow != null)
            {
                if ((currentGroundPt - targetGroundPt).magnitude < 0.4f && Mathf.Abs(currentZoom - targetZoom) <= 0.01f)
                {
                    SmoothMovingMode = false;
                    targetZoom = currentZoom;
                    if (CameraMovementEnded != null)
                        CameraMovementEnded();
                }
            }
        }
        else
        {
            if (grid.SelectedEntity == null)
            {
                entityToFollow = null;
            }

            if (entityToFollow != null)
            {
                targetGroundPt = ComputeGroundPtFromWorldPt(GetEntityWorldPoint(entityToFollow, lastFocusEntityOffset));
                currentGroundPt = Vector3.SmoothDamp(currentGroundPt, targetGroundPt, ref camPosSmoothVel, 0.2f * focusSpeedMultiplier);
            }

            bool isZooming = (Input.touchCount == 2);

            // A new press, or lifting one finger out of a pinch, resets the drag baseline so that
            // the remaining finger does not cause a jump. A press on the HUD only sets hudTouched,
            // which blocks both dragging and tapping.
            if (InputManager.IsNewTouchDown(0) || (wasZooming && !isZooming))
            {
                gotTouchDown = true;
                SmoothMovingMode = false;
                targetGroundPt = currentGroundPt;
                Vector2 newTouchDown = InputManager.GetTouchDown(0);
                if (!UIManager.Instance.HUDElementTouched(newTouchDown))
                {
                    entityToFollow = null;
                    // Unclamped, to match the unclamped displacement measured at each drag frame.
                    firstDownGroundPt = ComputeScreenToGroundPt(newTouchDown, false);
                    lastTouchPt = newTouchDown;
                    mouseStartDrag = newTouchDown;
                    DistanceDragged = 0;
                }
                else
                {
                    hudTouched = true;
                }
            }
            wasZooming = isZooming;

            //Move the camera if the entity touches the edge of the screen
            if (!isZooming && grid.MovingEntity != null && grid.SelectedEntity.Dragging)
            {
                if (InputManager.IsTouchDown(0))
                {
                    // Edge zones are the outer quarter of the width and 40% of the height.
                    // Strength ramps from 0 at the inner edge to ±1 at the screen edge. For
                    // example, with width 1000 and touch x 50, MoveVec.x = -(1-0.2) = -0.8, giving
                    // -8 units per second.
                    float PanEdgeWidth = Screen.width * 0.25f;
                    float PanEdgeHeight = Screen.height * 0.4f;

                    Vector2 MoveVec = new Vector2(0f, 0f);
                    Vector3 TouchDown = InputManager.GetTouchDown(0);

                    //Left Edge
                    if (TouchDown.x < PanEdgeWidth)
                    {
                        MoveVec.x = -(1 - (TouchDown.x / PanEdgeWidth));
                    }
                    //Right
                    else if (TouchDown.x > Screen.width - PanEdgeWidth)
                    {
                        MoveVec.x = (TouchDown.x - (Screen.width - PanEdgeWidth)) / PanEdgeWidth;
                    }
                    //Bottom
                    if (TouchDown.y < PanEdgeHeight)
                    {
                        MoveVec.y = -(1 - (TouchDown.y / PanEdgeHeight));
                    }
                    //Top
                    else if (TouchDown.y > Screen.height - PanEdgeHeight)
                    {
                        MoveVec.y = (TouchDown.y - (Screen.height - PanEdgeHeight)) / PanEdgeHeight;
                    }

                    if (MoveVec.x != 0 || MoveVec.y != 0)
                    {
                        const float PanSpeed = 10.0f;
                        float XMove = PanSpeed * MoveVec.x;
                        float YMove = PanSpeed * MoveVec.y;
                        // This only sets the target. Because the drag-move path is skipped while
                        // an entity is dragged, the inertia step below copies the target to the
                        // current point in the same frame.
                        PanCamera(Time.deltaTime * XMove, Time.deltaTime * YMove);
                    }
                }
            }

            if (InputManager.IsNewTouchUp(0))
            {
                if (gotTouchDown && !isZooming && !hudTouched)
                {
                    Vector2 newTouchUp = InputManager.GetTouchUp(0);
                    if (!UIManager.Instance.HUDElementTouched(newTouchUp))
                    {
                        // Fling velocity is the averaged displacement times 30, reversed because
                        // the camera moves opposite to the finger, and capped at 20. An average of
                        // 1 unit gives 30, which is cut to 20.
                        camPosVel = -avgPosDif * 30;
                        if (camPosVel.magnitude > 20f)
                        {
                            camPosVel.Normalize();
                            camPosVel *= 20f;
                        }

                        // EntityTouched fires on every non-HUD release, including after a drag.
                        // CameraTapped fires only with no selection and at most 20 px dragged.
                        if (EntityTouched != null)
                        {
                            EntityTouched();
                        }

                        if (grid.SelectedEntity == null && CameraTapped != null && DistanceDragged <= TOUCH_THRESHOLD)
                        {
                            CameraTapped();
                        }
                    }
                    DistanceDragged = 0;
                }
                hudTouched = false;
                gotTouchDown = false;
            }
            else if (!SmoothMovingMode)
            {
                bool touchedAndMoved = false;
                if (gotTouchDown && !isZooming && !hudTouched && InputManager.IsTouchDown(0))
                {
                    if ((grid.MovingEntity == null) || ((!grid.SelectedEntity.Dragging)))
                    {
                        Vector2 touchDown = InputManager.GetTouchDown(0);

                        // Once the drag exceeds 10 px, it continues even over HUD elements.
                        if (!UIManager.Instance.HUDElementTouched(touchDown) || (Mathf.Abs(DistanceDragged) > 10))
                        {
                            entityToFollow = null;
                            Vector2 prevTouchPt = lastTouchPt;
                            lastTouchPt = touchDown;
                            // The camera shifts by the opposite of how far the ground under the
                            // finger moved, which pins the originally touched ground point under
                            // the finger. The result is then re-clamped to bounds.
                            Vector3 displacement = ComputeScreenToGroundPt(touchDown, false) - firstDownGroundPt;
                            targetGroundPt = targetGroundPt - displacement;
                            targetGroundPt = ComputeGroundPtFromWorldPt(targetGroundPt);

                            // Half-weight running average. For example, a previous value of 0.4
                            // and a new 0.2 give 0.3.
                            avgPosDif = avgPosDif * .5f + displacement * .5f;
                            DistanceDragged += (prevTouchPt - lastTouchPt).magnitude;

                            touchedAndMoved = true;

                            if ((prevTouchPt - lastTouchPt).magnitude > 0.001f && CameraDragged != null)
                                CameraDragged();
                        }
                    }
                    else
                    {
                        // Zeroed so that a release without a camera drag does not fling.
                        avgPosDif = Vector3.zero;
                    }
                }
                else
                {
                    avgPosDif = Vector3.zero;
                }

                if ((UIManager.Instance.TopMenu() == null) || ((UIManager.Instance.TopMenu() != null) && (UIManager.Instance.TopMenu().GetComponent<MenuScript>().zoomBehaviour != MenuScript.ZoomBehaviour.RESET))) //only if our menu doesn't reset zoom do we allow a user to control zoom
                {
                    float UseZoom = 0;
                    if (Input.touchCount == 2)
                    {
                        if (!UIManager.Instance.HUDElementTouched(InputManager.GetTouchDown(0)))
                        {
                            if (!UIManager.Instance.HUDElementTouched(InputManager.GetTouchDown(1)))
                            {
                                // The baseline is captured once per pinch from the touch start
                                // positions.
                                if (!ZoomStart)
                                {
                                    startZoom = currentZoom;
                                    ZoomStart = true;
                                    ZoomStartPt0 = InputManager.GetTouchDownStart(0);
                                    ZoomStartPt1 = InputManager.GetTouchDownStart(1);
                                    ZoomScreenPt = (ZoomStartPt0 + ZoomStartPt1) * 0.5f;
                                }
                                if (!InputManager.IsNewTouchUp(0) && !InputManager.IsNewTouchUp(1))
                                {
                                    float zoomDif0 = (ZoomStartPt0 - ZoomStartPt1).magnitude;
                                    float zoomDifCurrent = (InputManager.GetTouchDown(0) - InputManager.GetTouchDown(1)).magnitude;
                                    float zoomDistAlteredByPinchRate = 3.0f;
                                    float DPI = Screen.dpi;
                                    if (DPI < 1)
                                        DPI = 160;

                                    // Spreading the fingers lowers the zoom value, which brings
                                    // the camera closer. At 160 DPI, spreading by 480 px lowers
                                    // zoom by 1. A DPI below 1 means the screen reported none, so
                                    // 160 is assumed.
                                    targetZoom = Mathf.Clamp(startZoom + (((zoomDif0 - zoomDifCurrent) / (zoomDistAlteredByPinchRate * DPI))), minZoom, maxZoom);
                                    // At a limit, the baseline is reset so that reversing the
                                    // pinch responds at once instead of first working through the
                                    // overshoot.
                                    if (targetZoom == minZoom || targetZoom == maxZoom)
                                    {
                                        startZoom = targetZoom;
                                        ZoomStartPt0 = InputManager.GetTouchDown(0);
                                        ZoomStartPt1 = InputManager.GetTouchDown(1);
                                    }
                                    if (startZoom != targetZoom)
                                        if (CameraZoomed != null)
                                            CameraZoomed();
                                }
                            }
                        }
                    }
                    else
                    {
                        ZoomStart = false;
                        if (!Input.GetMouseButton(0)) //work around for unity bug where scroll wheel is tied to button 0
                        {
                            float DPI = Screen.dpi;
                            if (DPI < 1)
                                DPI = 160;

                            // The raw scroll axis is negated and added with no DPI scaling, so
                            // scrolling up lowers zoom.
                            UseZoom += -(Input.GetAxis("Mouse ScrollWheel"));
                            ZoomScreenPt = Input.mousePosition;
                        }
                    }
                    if (UseZoom != 0)
                    {
                        float tZoomDif = setZoom(targetZoom + UseZoom);
                        if (CameraZoomed != null)
                            CameraZoomed();
                    }
                    // Smooths with a fixed 0.2 s, ignoring focusSpeedMultiplier. This is skipped
                    // entirely while the top menu resets zoom.
                    currentZoom = Mathf.SmoothDamp(currentZoom, targetZoom, ref camZoomSmoothVel, 0.2f);
                }

                if (entityToFollow == null)
                {
                    if (touchedAndMoved)
                    {
                        currentGroundPt = targetGroundPt;
                    }
                    else
                    {
                        // Decelerates at 20 units per second squared, capped at the current speed
                        // so that velocity stops at zero instead of reversing. A fling at the cap
                        // of 20 stops in about one second.
                        Vector3 dampingVec = camPosVel;
                        dampingVec.Normalize();

                        float decelConstant = 20f;
                        float dampingMag = decelConstant * Time.deltaTime;

                        if (dampingMag > camPosVel.magnitude)
                        {
                            dampingMag = camPosVel.magnitude;
                        }
                        dampingVec *= dampingMag;
                        //subtract dampingvec from closer to zero by dampingVec
                        camPosVel -= dampingVec;

                        // At rest, camPosVel is zero, so this just re-projects and re-clamps the
                        // target.
                        targetGroundPt = ComputeGroundPtFromWorldPt(targetGroundPt + camPosVel * Time.deltaTime);
                        currentGroundPt = targetGroundPt;
                    }
                }
            }
        }

        // The shake offset affects only the camera transform, never the ground point.
        transform.position = ComputeCameraPtFromGroundPt(currentGroundPt, currentZoom) + shakeVector;

        //distance between the camera and the ground at the center of the screen
        float cameraDist = baseCameraDistance * Mathf.Tan(baseCameraFov / 2);

        float zoomMod = currentZoom / 0.5f; //origin zoom (1.0) occurs at 0.5 zoom.. so 0.5 zoom gets volume by 100%, while we want it to be 50%, and a zoom of 2 would get us to 200% gain when we want it 70%

        if (listener != null)
        {
            // The listener sits behind the current ground point along the view axis, at cameraDist
            // scaled by zoomMod, so it follows zoom.
            listener.transform.position = currentGroundPt - Camera.main.transform.forward * cameraDist * zoomMod;
        }

        if (UnityCommon.Singleton.SingletonBehaviour<UnityCommon.Midi.MidiManager>.Instance)
        {
            // Volume scale is cameraDist * zoomMod^0.7 * 0.35^0.3. The last factor is about 0.73,
            // and zoomMod 2 contributes about 1.62.
            UnityCommon.Singleton.SingletonBehaviour<UnityCommon.Midi.MidiManager>.Instance.SetVolumeScale(cameraDist * Mathf.Pow(zoomMod, 0.7f) * Mathf.Pow(0.35f, 0.3f));
        }
    }

    public static void SaveCameraSettings()
    {
        // Uses the first CameraScroller found in the scene, if any.
        if (FindObjectOfType<CameraScroller>() != null)
            FindObjectOfType<CameraScroller>().saveCameraSettings();
    }

    private void saveCameraSettings()
    {
        // Skips the same cases the grid setter ignores when restoring: no island, zoom 0, or
        // visiting.
        if (GameStateManager.Instance.GetCurrentIsland() != null && currentZoom != 0 && !Game.GameServerState.Instance.isVisiting())
        {
            Game.GameServerState.Instance.getPlayerOptions().setIslandCameraSettings(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), currentGroundPt, currentZoom);
            Game.GameServerState.Instance.savePlayerOptions();
        }
    }

    void OnApplicationQuit()
    {
        this.saveCameraSettings();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Runs on both focus gain and focus loss. The flag is ignored.
        this.saveCameraSettings();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Runs on both pause and resume.
        this.saveCameraSettings();
    }

    #region Tied to the Island's Rotation
    Vector3 IslandUp
    {
        get
        {
            // In Unity's left-handed cross product, right × world up points along the camera's
            // forward flattened onto the horizontal plane.
            return Vector3.Cross(Camera.main.transform.right, Vector3.up);
        }
    }

    Vector3 IslandRight
    {
        get
        {
            return Camera.main.transform.right;
        }
    }
    #endregion

    public void PanCamera(float x, float y)
    {
        // Pans relative to the current point, not the target. Only the target is set, so smoothing
        // or the inertia step moves the camera there.
        targetGroundPt = ComputeGroundPtFromWorldPt(currentGroundPt + IslandRight * x + IslandUp * y);
        entityToFollow = null;
    }

    /// <summary>
    /// Default until Start replaces it with CameraDistance().
    /// </summary>
    float baseCameraDistance = 800;
    // Get distance from camera to center point (distance of camera to plane of island presumably)
    float CameraDistance()
    {
        // Get center of screen for ray
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f,
                                                               Mathf.Infinity));
        // Determine distance to hplane in 3D
        float t = 0;
        hPlane.Raycast(ray, out t);
        return t;

    }

    public void FocusOnDefault(float finalzoom, float speedMultiplier = 1.0f)
    {
        FocusOn(ComputeDefaultGroundPt(), finalzoom, speedMultiplier);
    }

    /// <summary>
    /// Starts a glide and zeroes all velocities, including the fling, so that no inertia continues
    /// after arrival. setZoom also clears entity following.
    /// </summary>
    public void FocusOn(Vector3 worldpoint, float finalzoom, float speedMultiplier = 1.0f)
    {
        entityToFollow = null;
        SmoothMovingMode = true;
        setZoom(finalzoom);
        targetGroundPt = ComputeGroundPtFromWorldPt(worldpoint);
        camPosSmoothVel = Vector3.zero;
        camZoomSmoothVel = 0f;
        camPosVel = Vector3.zero;
        focusSpeedMultiplier = speedMultiplier;
    }

    Vector3 GetEntityWorldPoint(UIGameEntity entity, Vector2 offset)
    {
        Vector3 zoompoint = entity.transform.position + entity.CameraCenterOffset;
        // The offset is measured along focalPoint's right and forward axes. An offset of (2,0)
        // shifts the point 2 units along focalPoint's right.
        zoompoint += focalPoint.transform.right * offset.x;
        zoompoint += focalPoint.transform.forward * offset.y;
        return zoompoint;
    }

    private float focusSpeedMultiplier = 1f;
    public void FocusOn(UIGameEntity entity, Vector2 offset, float zoomLevel = 0, float speedMultiplier = 1.0f)
    {
        Vector3 zoompoint = GetEntityWorldPoint(entity, offset);
        // A zoomLevel of 0 or less keeps the current zoom.
        float tZoom = (zoomLevel > 0) ? zoomLevel : currentZoom;
        FocusOn(zoompoint, tZoom, speedMultiplier);
        // Must come after the point FocusOn call, which clears entityToFollow.
        entityToFollow = entity;
        lastFocusEntityOffset = offset;
    }

    public void ZoomTo(float targetZoom)
    {
        // Sets only the target and raises no event. In interactive mode, currentZoom then smooths
        // toward it.
        setZoom(targetZoom);
    }

    public void FOVTo(float target)
    {
        target = Mathf.Clamp(target, minFov, maxFov);
        // A target equal to the current field of view starts no tween.
        if (target == Camera.main.fieldOfView)
        {
            return;
        }
        fovTweenProperties.BeginTween(Camera.main.fieldOfView, target);
    }

    public void SetFOV(float fov)
    {
        // Immediate and unclamped. A running tween will overwrite it on the next Update.
        Camera.main.fieldOfView = fov;
    }

    private void StopResidualCameraMovement()
    {
        cameraVelocity = Vector2.zero;
    }

    /// <summary>
    /// Linear FOV interpolation over 0.5 s of Time.time. complete only flips when GetCurrentValue
    /// is called at or after the end, which then returns exactly `to`. At 0.25 s the value is
    /// halfway.
    /// </summary>
    private class FOVTweenProperties
    {
        public const float TWEEN_TIME = 0.5f;

        private float from;
        private float to;
        private float startTime;
        private bool complete = true;

        public void BeginTween(float from, float to)
        {
            this.from = from;
            this.to = to;
            this.startTime = Time.time;
            complete = false;
        }

        public float GetCurrentValue()
        {
            float percentComplete = (Time.time - startTime) / TWEEN_TIME;
            if (percentComplete >= 1)
            {
                complete = true;
                return to;
            }
            return Mathf.Lerp(from, to, percentComplete);
        }

        public bool Complete()
        {
            return complete;
        }
    }

    /// <summary>
    /// wasZooming is whether two touches were down last frame. hudTouched means the current press
    /// began on the HUD. gotTouchDown means a press began outside a glide.
    /// </summary>
    bool wasZooming = false;
    bool hudTouched = false;
    bool gotTouchDown = false;

    public void Shake(float duration, Vector3 strength, int vibrato = 10, Ease ease = Ease.Unset)
    {
        // DOTween drives shakeVector through this getter and setter, fading it out. Update adds it
        // to the camera position.
        DG.Tweening.DOTween.Shake(() => 
        {
            return shakeVector;
        },
        x =>
        {
            shakeVector = x;
        },
        duration, strength, vibrato, randomness:45f, fadeOut:true).SetEase(ease);
    }

    Vector3 shakeVector = Vector3.zero;
}
