/*
 * Options menu. On Start it scales to the screen, hides the HUD context bar and fills the ambience
 * mute and push notification widgets from the player's saved options; Pop shows the bar again.
 * Each navigation button queues a named menu and then pops this one. Logout asks for confirmation
 * and, once confirmed, builds, offers, validates and executes a logout command. Account binding
 * and the auth screen are handed to the auth singleton.
 */
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon;
using UnityCommon.Singleton;

public class OptionsMenuScript : MenuScript
{
    public OptionsMuteAmbiance muteAmbienceWidget;
    public OptionsPushNotifications pushNotificationsWidget;
    public GameObject contentRoot;
    public GameObject cheatRoot;
    public GameObject logOutButton;

	protected override void Start()
	{
		ScaleToScreen();

        UIManager.Instance.hud.contextbar_.Hide();

		// Widgets are filled from saved options before the content root is activated and before
		// base.Start runs.
		SyncPlayerOptions(GameServerState.Instance.getPlayerOptions());

		logOutButton.SetActive(true);
        contentRoot.SetActive(true);

		base.Start ();
	}

	void SyncPlayerOptions(Options.PlayerOptions playerOptions)
	{
		muteAmbienceWidget.Init (playerOptions.MuteAmbience);
		pushNotificationsWidget.Init (playerOptions.PushNotificationsEnabled);
	}

    /// <summary>
    /// A touch that passes through to the camera closes the menu after the base handling.
    /// </summary>
    protected override void cameraScroller_TouchPassed()
    {
        base.cameraScroller_TouchPassed();

        UIManager.Instance.PopSpecificMenu(this.gameObject);
    }

    public override void Pop()
    {
		base.Pop ();

        UIManager.Instance.hud.contextbar_.Show();

        TransitionComplete();
    }

    public void AdjustFOV()
    {
        // The target menu is queued before this one pops; every Show method here follows the same
        // order.
        UIManager.Instance.QueueMenu("menu_adjust_fov");
        UIManager.Instance.PopMenu();
    }

    public void ShowReferralSubmission()
    {
        UIManager.Instance.QueueMenu("menu_submit_referral");
        UIManager.Instance.PopMenu();
    }

    public void ShowCredits()
    {
        UIManager.Instance.QueueMenu("menu_credits");
        UIManager.Instance.PopMenu();
    }

    public void ShowBindEmail()
    {
        UIManager.Instance.QueueMenu("email_bind");
        UIManager.Instance.PopMenu();
    }

    public void ShowSupport()
    {
        UIManager.Instance.QueueMenu("menu_support");
        UIManager.Instance.PopMenu();
    }

    public void ShowNotificationPrefs()
    {
        UIManager.Instance.QueueMenu("menu_notification_prefs");
        UIManager.Instance.PopMenu();
    }

	public void Logout()
    {
        // The handler is attached to the confirmation created for this request.
        ConfirmationScript script = UIManager.Instance.DisplayConfirmation(SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_LOGOUT")).GetComponent<ConfirmationScript>();
        script.ConfirmationSubmitted += logout_ConfirmationSubmission;
    }

	public void ShowCheats()
	{
		cheatRoot.SetActive (true);
	}

	public void ShowLoadPreset()
	{
		UIManager.Instance.QueueMenu("menu_load_preset");
		UIManager.Instance.PopMenu();
	}

    /// <summary>
    /// Only a confirmed answer sends the logout and then detaches the handler; a declined answer
    /// leaves it attached to that sender.
    /// </summary>
    void logout_ConfirmationSubmission(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (args.confirmed)
        {
            // The command is stamped with the current server time and gets the best offer applied
            // before it is validated and executed.
            var logoutCommand = new ClientGameLogout(GameServerState.Instance.getTime());
            Offer offer = GameServerState.Instance.findBestOffer(logoutCommand, false);
            GameServerState.Instance.applyOffer(logoutCommand, offer);
            GameServerState.Instance.commandValidate(logoutCommand);
            GameServerState.Instance.commandExecute(logoutCommand);

            sender.ConfirmationSubmitted -= logout_ConfirmationSubmission;
        }
    }

    public void bindAccount()
    {
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.bind();
    }

    public void showAuth()
    {
        UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.show();
    }
}
