/*
 * Runs a favorite toggle button for the monster selected in the scene's Grid. Init reads the
 * favorite flag from the menu's target, caches the UIButton and the Grid, then sets the icon and
 * label. A click flips the local state, asks the selected UIMonster to SetFavourite, and redraws
 * from the monster's own flag. Each frame, while the selected monster is a favorite, it either
 * writes the remaining lockout time into the top menu's NotificationScript or, once unfavoriting
 * is allowed, hides the mask and enables the button.
 */
using System;
using UnityCommon.Singleton;
using UnityEngine;

public class ToggleFavoriteMonster : MonoBehaviour
{
    private enum State
    {
        STATE_FAVORITE,
        STATE_UNFAVORITE
    }

    [Sirenix.OdinInspector.ShowInInspector]
    [Localization.QUANEROKey(typeof(string))]
    public string favoriteLabel;
    public AlphaSprite favoriteIcon;

    [Sirenix.OdinInspector.ShowInInspector]
    [Localization.QUANEROKey(typeof(string))]
    public string unfavouriteLabel;
    public AlphaSprite unfavouriteIcon;

    public UI2DSprite icon;
    public UI2DSprite mask;
    public UILabel label;

    public UILabel timerLabel;

    private UIButton button;
    private Grid grid;
    /// <summary>
    /// UpdateState does not read this field; the icon and label follow the selected monster's flag.
    /// </summary>
    private State state = State.STATE_FAVORITE;

    public void Init(MonsterOrderMenuScript menu)
    {

        state = (menu.target.InstanceItem as Game.Monster).getFavorite() ? State.STATE_FAVORITE : State.STATE_UNFAVORITE;

        button = GetComponent<UIButton>();
        // Takes the first active Grid in the scene. If there is none, grid stays null, and Update
        // and SetFavorite do nothing.
        grid = UnityEngine.Object.FindObjectOfType<Grid>();

        UpdateState();
    }

    private void UpdateState()
    {
        // The icon and label change only while a top menu exists.
        GameObject menu = UIManager.Instance.TopMenu();
        if (menu != null)
        {
            // A monster that is already a favorite is offered the unfavorite action; anything else
            // is offered favorite.
            if (grid != null && (grid.SelectedEntity.InstanceItem as Game.Monster).getFavorite())
            {
                icon.sprite2D = unfavouriteIcon;
                label.text = SOLVEDEXLocalization.Instance.getString(unfavouriteLabel);
            }
            else
            {
                icon.sprite2D = favoriteIcon;
                label.text = SOLVEDEXLocalization.Instance.getString(favoriteLabel);
            }
        }
    }

    void Update()
    {
        if (grid != null && grid.SelectedEntity != null)
        {
            Game.Monster monster = grid.SelectedEntity.InstanceItem as Game.Monster;
            if (monster != null)
            {
                if (monster.getFavorite())
                {
                    // This is false both when the lockout is missing or invalid and when it is
                    // still running.
                    if (!CanUnfavoriteMonster(monster))
                    {
                        long maxTime = Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getFavoriteMonsterState().lockoutTimer;
                        // -1 marks a monster with no lockout, and no notification text is written
                        // for it.
                        long curTime = monster.getFavoriteLockout() != null ? monster.getFavoriteLockout().secondsRemaining() : -1L;

                        // Update the error string;
                        if (curTime >= 0L)
                        {
                            GameObject menu = UIManager.Instance.TopMenu();
                            NotificationScript notification = menu.GetComponent<NotificationScript>();
                            if (notification != null)
                            {
                                // The localized error is followed by the remaining time from
                                // LockoutToString.
                                notification.SetText(SOLVEDEXLocalization.Instance.getString("ERROR_FAVORITE_INVALID_TIME") + " " + LockoutToString(monster.getFavoriteLockout()));
                            }
                        }
                    }
                    else
                    {
                        // Only reached once the lockout has ended at the current server time.
                        mask.gameObject.SetActive(false);
                        button.isEnabled = true;
                    }
                }
            }
           }
    }

    public void buttonClicked()
    {
        state = state == State.STATE_FAVORITE ? State.STATE_UNFAVORITE : State.STATE_FAVORITE;
        SetFavorite();
        UpdateState();
    }

    private void SetFavorite()
    {
        // Only UIMonster selections can be favorited; any other entity is ignored.
        UIMonster entity = grid != null ? grid.SelectedEntity as UIMonster : null;
        if (grid != null && entity != null)
        {
            entity.SetFavourite();
        }
    }

    private string LockoutToString(Game.Shared.EventTimer timer)
    {
        // totalSCS comes from the server clock and the timer's end time.
        long totalSCS = Game.GameServerState.Instance.getTime().elapsedSeconds(timer.endTime());

        TimeSpan time = TimeSpan.FromSeconds(totalSCS);
        // let's not have a negative time
        if (totalSCS < 0)
        {
            // A negative count deactivates this whole button object and returns an empty string.
            this.gameObject.SetActive(false);
            return string.Empty;
        }

        string str = string.Empty;
        // Each part is zero-padded to two digits, and days are shown only when above zero. For
        // example, 3725 s gives "01:02:05" and 90061 s gives "01:01:01:01". Twelve days print as
        // "12".
        string dayText = time.Days >= 10 ? time.Days.ToString() : "0" + time.Days.ToString();
        string hourText = time.Hours >= 10 ? time.Hours.ToString() : "0" + time.Hours.ToString();
        string minText = time.Minutes >= 10 ? time.Minutes.ToString() : "0" + time.Minutes.ToString();
        string secText = time.Seconds >= 10 ? time.Seconds.ToString() : "0" + time.Seconds.ToString();
        if (time.Days > 0)
            str = dayText + ":";
        str += hourText + ":" + minText + ":" + secText;
        return str;
    }

    private bool CanUnfavoriteMonster(Game.Monster m)
    {
        // Unfavoriting needs a lockout with a valid start time that is not active at the current
        // server time. A monster with no lockout also gets false.
        if (m != null && m.getFavoriteLockout() != null && m.getFavoriteLockout().startTime().isValid())
        {
            return !m.getFavoriteLockout().isActiveAt(Game.GameServerState.Instance.getTime());
        }
        return false;
    }

    private bool CanFavoriteMonster(Game.Monster m)
    {
        // True for a non-null monster that is not yet a favorite.
        return m != null && !m.getFavorite();
    }
}
