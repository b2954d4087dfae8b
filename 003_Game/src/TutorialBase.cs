using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One step of a tutorial set. TutorialLauncherScript makes the step from its scripted prefab, hands
/// it the shared TutorialMenu, the step data and the pointer prefabs, and calls Init. The step
/// drives the menu's banner and popup, points at HUD or island objects, and ends itself with
/// CompleteTutorial, which tells the launcher to go one step forward or back.
/// </summary>
public class TutorialBase : MonoBehaviour
{
    public delegate void TutorialCompleteHandler();

    public event TutorialCompleteHandler AdvanceTutorial;
    public event TutorialCompleteHandler ReverseTutorial;

    public enum TutorialCompleteAction
    {
        STEP_FORWARD,
        STEP_BACK
    }

    /// <summary>
    /// The way a pointer points; the pointer prefabs point down when not turned.
    /// </summary>
    public enum NotificationDirection
    {
        DIRECTION_UP,
        DIRECTION_DOWN,
        DIRECTION_LEFT,
        DIRECTION_RIGHT
    }

    protected TutorialMenu menu;
    protected Game.TutorialStatic data;
    protected List<GameObject> notifications = new List<GameObject>();

    // The drag demonstration shown, if any.
    protected GameObject action;

    private GameObject actionPrefab;
    private GameObject notificationPrefab;
    private GameObject hudNotificationPrefab;
    private Grid grid;

    // Pointers at island objects, kept over their object as the camera moves.
    private Dictionary<GameObject, UIGameEntity> entityNotifications = new Dictionary<GameObject, UIGameEntity>();
    private Dictionary<GameObject, Vector2> entityNotificationOffsets = new Dictionary<GameObject, Vector2>();

    // Pointers at HUD objects that follow their object.
    private Dictionary<GameObject, GameObject> hudNotificationTargets = new Dictionary<GameObject, GameObject>();
    private Dictionary<GameObject, Vector4> hudNotificationOffsets = new Dictionary<GameObject, Vector4>();

    public TutorialMenu Menu
    {
        get { return menu; }
        set { menu = value; }
    }

    public Game.TutorialStatic Data
    {
        get { return data; }
        set { data = value; }
    }

    public GameObject ActionPrefab
    {
        get { return actionPrefab; }
        set { actionPrefab = value; }
    }

    public GameObject NotificationPrefab
    {
        get { return notificationPrefab; }
        set { notificationPrefab = value; }
    }

    public GameObject HudNotificationPrefab
    {
        get { return hudNotificationPrefab; }
        set { hudNotificationPrefab = value; }
    }

    /// <summary>
    /// The grid of the island shown.
    /// </summary>
    protected Grid islandGrid
    {
        get
        {
            if (grid == null)
            {
                grid = Object.FindObjectOfType<Grid>();
            }
            return grid;
        }
    }

    /// <summary>
    /// Hands the step data to the menu and listens to it. Steps that do their own setup repeat these
    /// lines instead of calling this.
    /// </summary>
    public virtual void Init()
    {
        menu.Init(data);
        notifications = new List<GameObject>();
        menu.PopupTweenComplete += menu_PopupTweenComplete;
        menu.BannerTweenComplete += menu_BannerTweenComplete;
        menu.BannerTextComplete += menu_BannerTextComplete;
    }

    protected virtual void menu_BannerTweenComplete(bool bannerOpen)
    {
    }

    protected virtual void menu_PopupTweenComplete(bool popupOpen)
    {
    }

    protected virtual void menu_BannerTextComplete()
    {
    }

    /// <summary>
    /// Ends the step: its pointers and demonstration go, it stops listening to the menu, and the
    /// launcher moves on.
    /// </summary>
    protected void CompleteTutorial(TutorialCompleteAction completeAction)
    {
        DestroyNotification();
        DestroyDemonstration();

        if (menu != null)
        {
            menu.PopupTweenComplete -= menu_PopupTweenComplete;
            menu.BannerTweenComplete -= menu_BannerTweenComplete;
            menu.BannerTextComplete -= menu_BannerTextComplete;
        }

        if (completeAction == TutorialCompleteAction.STEP_FORWARD)
        {
            if (AdvanceTutorial != null)
            {
                AdvanceTutorial();
            }
        }
        else if (ReverseTutorial != null)
        {
            ReverseTutorial();
        }
    }

    private void LateUpdate()
    {
        foreach (KeyValuePair<GameObject, UIGameEntity> pair in entityNotifications)
        {
            if (pair.Key != null && pair.Value != null)
            {
                PlaceOverEntity(pair.Key, pair.Value, entityNotificationOffsets[pair.Key]);
            }
        }

        foreach (KeyValuePair<GameObject, GameObject> pair in hudNotificationTargets)
        {
            if (pair.Key != null && pair.Value != null)
            {
                PlaceAtHUDObject(pair.Key, pair.Value, hudNotificationOffsets[pair.Key]);
            }
        }
    }

    #region Notifications

    /// <summary>
    /// Puts a pointer under root at a HUD object. The offset's x and z move it right and up from the
    /// object; followTarget keeps it there while the object moves.
    /// </summary>
    protected GameObject ActivateHUDNotification(GameObject root, GameObject target, Vector4 offset, bool followTarget, NotificationDirection direction)
    {
        GameObject notification = NGUITools.AddChild(root, hudNotificationPrefab);
        Turn(notification, direction);
        PlaceAtHUDObject(notification, target, offset);

        if (followTarget)
        {
            hudNotificationTargets[notification] = target;
            hudNotificationOffsets[notification] = offset;
        }

        notifications.Add(notification);
        return notification;
    }

    /// <summary>
    /// Puts a pointer under root over an island object; the offset is in world units from the
    /// object. followTarget keeps it over the object as the camera moves.
    /// </summary>
    protected GameObject ActivateNotification(GameObject root, UIGameEntity target, Vector2 offset, bool followTarget, NotificationDirection direction)
    {
        GameObject notification = NGUITools.AddChild(root, notificationPrefab);
        Turn(notification, direction);
        PlaceOverEntity(notification, target, offset);

        if (followTarget)
        {
            entityNotifications[notification] = target;
            entityNotificationOffsets[notification] = offset;
        }

        notifications.Add(notification);
        return notification;
    }

    protected void RotateNotification(GameObject notification, float angle)
    {
        if (notification == null)
        {
            return;
        }

        Vector3 euler = notification.transform.localEulerAngles;
        notification.transform.localEulerAngles = new Vector3(euler.x, euler.y, euler.z + angle);
    }

    protected void DestroyNotification()
    {
        if (notifications != null)
        {
            for (int i = 0; i < notifications.Count; i++)
            {
                if (notifications[i] != null)
                {
                    Destroy(notifications[i]);
                }
            }
            notifications.Clear();
        }

        entityNotifications.Clear();
        entityNotificationOffsets.Clear();
        hudNotificationTargets.Clear();
        hudNotificationOffsets.Clear();
    }

    private void Turn(GameObject notification, NotificationDirection direction)
    {
        float angle = 0f;
        switch (direction)
        {
            case NotificationDirection.DIRECTION_UP:
                angle = 180f;
                break;
            case NotificationDirection.DIRECTION_LEFT:
                angle = -90f;
                break;
            case NotificationDirection.DIRECTION_RIGHT:
                angle = 90f;
                break;
        }
        notification.transform.localEulerAngles = new Vector3(0f, 0f, angle);
    }

    private void PlaceAtHUDObject(GameObject notification, GameObject target, Vector4 offset)
    {
        notification.transform.position = target.transform.position;
        Vector3 local = notification.transform.localPosition;
        notification.transform.localPosition = new Vector3(local.x + offset.x, local.y + offset.z, local.z);
    }

    private void PlaceOverEntity(GameObject notification, UIGameEntity target, Vector2 offset)
    {
        if (Camera.main == null || UICamera.mainCamera == null)
        {
            return;
        }

        Vector3 world = target.transform.position + new Vector3(offset.x, offset.y, 0f);
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        screen.z = 0f;
        notification.transform.position = UICamera.mainCamera.ScreenToWorldPoint(screen);
    }

    #endregion

    #region Demonstration

    /// <summary>
    /// Shows the drag hint under root, starting at source (a world position). A shown hint is
    /// replaced only when replace is set.
    /// </summary>
    protected void ActivateDemonstration(GameObject root, Vector3 source, Vector3 destination, bool replace)
    {
        if (action != null)
        {
            if (!replace)
            {
                return;
            }
            DestroyDemonstration();
        }

        action = NGUITools.AddChild(root, actionPrefab);
        action.transform.position = source;
    }

    protected void UpdateDemonstrationSource(Vector3 source)
    {
        if (action != null)
        {
            action.transform.position = source;
        }
    }

    protected void DestroyDemonstration()
    {
        if (action != null)
        {
            Destroy(action);
        }
        action = null;
    }

    #endregion

    #region Island and menus

    /// <summary>
    /// Nothing on the island can be touched until UnlockGrid; single objects can be let through
    /// with their AllowTouch.
    /// </summary>
    protected void LockGrid()
    {
        Grid g = islandGrid;
        if (g == null)
        {
            return;
        }

        g.GridTouchable = false;
        foreach (UIGameEntity entity in g.IslandEntityMap.Values)
        {
            entity.AllowTouch = false;
        }
    }

    /// <summary>
    /// Lets the grid take touches again; objects locked by LockGrid stay locked.
    /// </summary>
    protected void UnlockGrid()
    {
        Grid g = islandGrid;
        if (g != null)
        {
            g.GridTouchable = true;
        }
    }

    /// <summary>
    /// Lets the player leave the menu, and touch the object it belongs to, or not.
    /// </summary>
    protected void EnableMenuExit(MenuScript menuScript, UIGameEntity target, bool enable)
    {
        if (menuScript != null)
        {
            menuScript.AllowPop(enable);
        }

        if (target != null)
        {
            target.AllowTouch = enable;
        }
    }

    protected UIGameEntity FindUIGameEntity(Game.EntityStatic entityStatic)
    {
        return FindUIGameEntity(islandGrid, entityStatic);
    }

    /// <summary>
    /// The first object of that kind on the grid; with no grid given, on the grid of the island
    /// shown.
    /// </summary>
    public static UIGameEntity FindUIGameEntity(Grid grid, Game.EntityStatic entityStatic)
    {
        if (grid == null)
        {
            grid = Object.FindObjectOfType<Grid>();
        }
        if (grid == null || entityStatic == null)
        {
            return null;
        }

        foreach (UIGameEntity entity in grid.IslandEntityMap.Values)
        {
            if (entity != null && entity.EntityStatic != null && entity.EntityStatic.getDatabaseID() == entityStatic.getDatabaseID())
            {
                return entity;
            }
        }
        return null;
    }

    /// <summary>
    /// The player's objects of that kind on the island shown.
    /// </summary>
    protected List<Game.WorldEntity> FindWorldEntity(Game.EntityStatic entityStatic)
    {
        return Game.GameServerState.Instance.findEntities(entityStatic, GameStateManager.Instance.GetCurrentIslandId());
    }

    #endregion
}
