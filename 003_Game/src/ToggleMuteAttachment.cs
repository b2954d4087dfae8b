/*
 * Attachment for the mute button. It keeps the button's label and icon in step with the mute state
 * of the UIMonster selected in the grid, found through the main camera's CameraScroller. It
 * refreshes once in Init and after each bar click on toggleMuteButton, and it removes its handler
 * in OnDestroy.
 */
using UnityEngine;
using Game;

public class ToggleMuteAttachment : ContextButtonAttachment
{
    public ContextButtonStatic toggleMuteButton;
    [Sirenix.OdinInspector.ShowInInspector]
    [Localization.QUANEROKey(typeof(string))]
    public string unmuteLabel;
    public AlphaSprite unmuteIcon;

    private ContextBarButtonScript button;
    private ContextBarScript contextBar;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        base.Init(contextBar, button);

        this.button = button;
        this.contextBar = contextBar;

        contextBar.ContextButtonClicked += this.contextBar_ContextButtonClicked;

        UpdateState();
    }

    void UpdateState()
    {
        CameraScroller cameraScroller = UnityEngine.Camera.main.GetComponent<CameraScroller>();
        // Without a CameraScroller, or with a selection that is not a UIMonster, the label and
        // icon are left as they were.
        if (cameraScroller != null)
        {
            UIGameEntity uiEntity = cameraScroller.grid.SelectedEntity;
            if (uiEntity != null && uiEntity is UIMonster)
            {
                UIMonster uiMonster = uiEntity as UIMonster;
                // A muted monster is offered the unmute action; otherwise the default mute label
                // and icon are shown.
                if (uiMonster.isMuted())
                {
                    button.label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(unmuteLabel);
                    button.topSprite_.sprite2D = unmuteIcon;
                }
                else
                {
                    button.label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(toggleMuteButton.Label);
                    button.topSprite_.sprite2D = toggleMuteButton.Icon;
                }
            }
        }
    }


    private void contextBar_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        // Only clicks on the assigned toggleMuteButton asset cause a refresh.
        if (args.button == toggleMuteButton)
        {
            UpdateState();
        }
    }

    private void OnDestroy()
    {
        if (contextBar != null)
        {
            contextBar.ContextButtonClicked -= this.contextBar_ContextButtonClicked;
        }
    }
}
