/*
 * Drives a connection indicator from the ConnectionStatusRelay's status-change event. Each real
 * change swaps the wifi backing sprite to the good, warning or error color and animates the
 * indicator in or out through Animator triggers. An ERROR status pushes a connection-issues popup,
 * tracked in activePopup, and a return to GOOD pops it again. ForceRestart replaces that popup
 * with a notification whose dismissal resets the game through ResetHelper. Separately, the widget
 * re-anchors whenever the HUD widget changes, subscribing in Start and unsubscribing in OnDestroy.
 */
using UnityEngine;
using Game.Shared;
using Sirenix.OdinInspector;
using Game;

public class ConnectionStatusInterpreter : MonoBehaviour
{
    [Header("Menu Components")]
    public UI2DSprite wifiBacking;
    public UIWidget wifiWidget;

    [Header("Bar Colors")]
    public AlphaSprite idleGoodColor;
    public AlphaSprite activeGoodColor;
    public AlphaSprite warningColor;
    public AlphaSprite errorColor;

    [Header("Thresholds")]
    public int warningTimeToWait;
    public int disconnectedToToWait;

    private ConnectionStatusRelay connectionStatusRelay;
    private GameObject activePopup;
    private Animator animator;

    private ServerTime lastLoginTime = ServerTime.InvalidTime();

    void Awake() 
    {
        animator = GetComponent<Animator>();
    }

	// Use this for initialization
	void Start ()
    {
        // If no relay exists in the scene, nothing subscribes and the indicator never changes from
        // its initial state.
        connectionStatusRelay = FindObjectOfType<ConnectionStatusRelay>();
        if (connectionStatusRelay != null)
        {
            connectionStatusRelay.ConnectionStatusChanged += UpdateConnectionStatus;
        }

        UIManager.Instance.hud.GetComponent<UIWidget>().onChange += hud_onChange;
    }

    void OnDestroy()
    {
        // Either object may already be gone during teardown, so both are checked before
        // unsubscribing.
        if (UIManager.Instance != null && UIManager.Instance.hud != null)
        {
            UIManager.Instance.hud.GetComponent<UIWidget>().onChange -= hud_onChange;
        }
    }

    void hud_onChange()
    {
        // Re-anchors this widget whenever the HUD widget reports a change, so the indicator keeps
        // its place relative to the HUD.
        GetComponent<UIWidget>().ResetAndUpdateAnchors();
    }

    /// <summary>
    /// Only updates the indicator if the status changed
    /// </summary>
    void UpdateConnectionStatus(ConnectionStatusRelay.Status oldStatus, ConnectionStatusRelay.Status newStatus)
    {
        if (oldStatus != newStatus)
        {
            bool spawnPopup = false;
            // GOOD plays the exit animation with the Success flag set and dismisses any open
            // connection-issues popup.
            if (newStatus == ConnectionStatusRelay.Status.GOOD)
            {
                wifiBacking.sprite2D = idleGoodColor;
                SetVisible(false, true);

                if (activePopup != null)
                {
                    UIManager.Instance.PopSpecificMenu(activePopup);
                }
            }
            else if (newStatus == ConnectionStatusRelay.Status.WARNING)
            {
                wifiBacking.sprite2D = warningColor;
                SetVisible(true);
            }
            else if (newStatus == ConnectionStatusRelay.Status.ERROR)
            {
                wifiBacking.sprite2D = errorColor;
                SetVisible(true);
                spawnPopup = true;
            }

            // A popup is pushed only while none is tracked, so repeated ERROR changes do not stack
            // popups.
            if(spawnPopup && activePopup == null)
            {
                activePopup = UIManager.Instance.PushMenu("menu_popup_connection_issues", UIManager.Instance.frontPopupRoot);
                activePopup.GetComponent<ConnectionIssueMenuScript>().Init();
            }
        }
    }

    void resetNotification_NotificationDismissed(NotificationScript sender)
    {
        // Runs when the restart notification is dismissed; GameServerState.resetComplete is called
        // from the reset's completion callback.
        ResetHelper.Reset("Empty", "MainGame", () =>
        { 
            GameServerState.resetComplete();
        });
    }

    [ShowInInspector]
    public void ForceRestart()
    {
        if (activePopup != null)
        {
            UIManager.Instance.PopSpecificMenu(activePopup.gameObject);
        }
        // The restart notification becomes the new activePopup, and its dismissal event is wired
        // to start the reset.
        activePopup = UIManager.Instance.DisplayNotification("LABEL_CONNECTION_ERROR_RESTART_SCENE");
        NotificationScript script = activePopup.GetComponent<NotificationScript>();
        script.NotificationDismissed += new NotificationScript.NotificationDismissedDelegate(resetNotification_NotificationDismissed);

    }

    public void ShowStatusInfo()
    {
        Debug.Log("Show Status Info...");
    }

    void AnimateIn()
    {
        if(animator == null)
        {
            return;
        }

        // Animator triggers stay set until consumed, so the opposite trigger is cleared first to
        // keep a pending exit from firing after a quick reversal.
        animator.ResetTrigger("Exiting");
        animator.SetTrigger("Entering");
    }

    void AnimateOut(bool success = false)
    {
        if(animator == null)
        {
            return;
        }

        animator.ResetTrigger("Entering");
        animator.SetTrigger("Exiting");
        // The Success flag lets the animator controller choose a different exit for a recovered
        // connection than for a plain hide.
        animator.SetBool("Success", success);
    }

    void SetVisible(bool visible, bool success = false)
    {
        if(visible)
        {
            AnimateIn();
        }
        else
        {
            AnimateOut(success);
        }
    }
}
