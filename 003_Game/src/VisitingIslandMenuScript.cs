/*
 * Shows the visited player's name on the visiting-island HUD and falls back to a localized default
 * when the name is null or empty. The menu unregisters from the Android input router in Start and
 * again in OnDestroy, and its Back handler does nothing.
 */
using UnityEngine;
using Game;

public class VisitingIslandMenuScript : MenuScript
{
    #region Editor Variables
    // Hud variables
    public UILabel usernameLabel;

    #endregion

    #region MenuScript Methods

    public override void Init()
    {
        base.Init();

        if (GameServerState.Instance.isVisiting())
        {
            string username = GameServerState.Instance.getDisplayName();

            usernameLabel.text = string.IsNullOrEmpty(username) ? SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_NAME") : username;
        }
    }

    protected override void Start()
    {
        base.Start();

        AndroidInputRouter.Instance.Unregister(this);
    }

    public override void AndroidBackPressed()
    {
        // Prevent Back from closing this menu
    }
    #endregion

    void OnDestroy()
    {
        AndroidInputRouter.Instance.Unregister(this);
    }
}
