/*
 * Keeps the mailbox building's animation and notification icon in line with the player's mail, and
 * opens the mailbox menu. Start subscribes to the server's mailbox-update event and CleanUp
 * unsubscribes. Each frame, Update picks the active or idle animation from uncollected or new
 * mail, except while visiting another player. Only one menu is tracked at a time: it is stored
 * when opened and cleared again by its pop event.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using Game;

public class UIMailbox : UIStructure {

    [ShowInInspector]
    public GameObject mailboxNotificationIconPrefab;

    private MailboxNotificationIcon mailboxNotification;
    private MailboxMenuScript menuScript;
    // do not leave on
    private bool enableNotificationFlag;

    protected override void DisplayMenu () {
        DisplayMenu( null );
    }

    /// <summary>
    /// A null deepLinkedMail, as passed by the parameterless overload, means no specific mail is
    /// requested.
    /// </summary>
    public void DisplayMenu ( string deepLinkedMail ) {
        GameObject menu = UIManager.Instance.PushMenu("menu_mailbox");
        menuScript = menu.GetComponent<MailboxMenuScript>();
        menuScript.target = this;
        menuScript.Init();
        // The menu reference is cleared again by menuWasPopped through this subscription.
        menuScript.PopEvent += menuWasPopped;

        menu.GetComponent<MailboxMenuScript>().deepLinkedMail = deepLinkedMail;
    }

    protected override void Start () {
        base.Start();
        GameServerState.Instance.mailboxUIUpdated += GameServerState_MailUpdated;
    }

    public override GameObject CreateNotificationObject () {
        GameObject obj = (GameObject)GameObject.Instantiate( mailboxNotificationIconPrefab );
        // The mailbox icon component is kept so Update can switch it on and off.
        mailboxNotification = obj.GetComponent<MailboxNotificationIcon>();
        NotificationIcon notification = obj.GetComponent<NotificationIcon>();
        notification.Init(this);
        ReparentNotifiation( obj );
        RegisterNotification(notification);
        return obj;
    }

    public override void Select () {
        // While a mailbox menu is open, selecting again does nothing.
        if( menuScript == null ) {
            base.Select();
        }
    }

    void Update () {
        if( enableNotificationFlag && AnimationsLoaded ) {
            enableNotificationFlag = false;
        }

        if( !GameServerState.Instance.isVisiting() ) {
            if( GameServerState.Instance.getUIPlayer().mailbox.hasUncollectedMail() ||
                GameServerState.Instance.getUIPlayer().mailbox.getNewMailCount() > 0 ) {

                // The animation variant depends on the building's level.
                SetAnimation( activeAnim.GetAnimation( InstanceItem.getLevel() ), null );
                if( mailboxNotification != null ) {
                    mailboxNotification.set( true );
                }
            }
            else {
                SetAnimation( idleAnim.GetAnimation( InstanceItem.getLevel() ), null );
                if( mailboxNotification != null ) {
                    mailboxNotification.set( false );
                }
            }
        }
    }

    public override void CleanUp () {
        base.CleanUp();
        GameServerState.Instance.mailboxUIUpdated -= GameServerState_MailUpdated;
    }

    private void menuWasPopped () {
        // The handler unsubscribes before dropping the reference, so the closed menu holds no link
        // back to this building.
        menuScript.PopEvent -= menuWasPopped;
        menuScript = null;
        enableNotificationFlag = false;
    }

    private void GameServerState_MailUpdated (object sender, EventArgs args ) {            
        if( menuScript == null ) {
            enableNotificationFlag = true;
            // Animations may not be ready yet, so each reference is checked before switching.
            if( activeAnim != null && InstanceItem != null ) {
                SetAnimation( activeAnim.GetAnimation( InstanceItem.getLevel() ), null );
            }
        }
    }

}
