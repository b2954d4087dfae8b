/*
 * Opens the tutorial's popup window on init, then finishes the step once the popup's tween reports
 * it has closed.
 */
using Debug = UnityEngine.Debug;


public class TutorialFavoriteMonster : TutorialBase
{      

    #region Instance Initialization Methods
    public override void Init()
    {
        base.Init();
        menu.OpenPopupWindow();
    }
    #endregion
    /// <summary>
    /// Either appear or disappear.
    /// </summary>
    /// <param name="popupOpen">If set to <c>true</c>on.</param>
    protected override void menu_PopupTweenComplete(bool popupOpen)
    {      
        base.menu_PopupTweenComplete(popupOpen);
        // Only the closing tween advances the tutorial; the opening tween, which also arrives
        // here, is ignored after the base handling.
        if (popupOpen == !true )
        {
            CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
        }      
    }
}
