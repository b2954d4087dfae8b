/*
 * Attachment for the context bar's favorite button. It swaps the button's label and icon between
 * favorite and unfavorite based on the monster selected in the Grid, and grays the button out
 * while that monster's favorite lockout is active. It refreshes once in Init and again whenever
 * the bar reports a click on toggleFavouriteButton; the handler is subscribed in Init and removed
 * in OnDestroy.
 */
using UnityEngine;
using Game;

public class ToggleFavoriteMonsterAttachment : ContextButtonAttachment
{
    public ContextButtonStatic toggleFavouriteButton;
    [Sirenix.OdinInspector.ShowInInspector]
    [Localization.QUANEROKey(typeof(string))]
    public string unfavouriteLabel;
    public AlphaSprite unfavouriteIcon;

    private ContextBarButtonScript button;
    private ContextBarScript contextBar;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button)
    {
        base.Init(contextBar, button);

        this.button = button;
        this.contextBar = contextBar;

        // Without the matching removal in OnDestroy, the bar would keep calling into a destroyed
        // attachment.
        contextBar.ContextButtonClicked += this.contextBar_ContextButtonClicked;

        UpdateState();
    }

    void UpdateState()
    {
        GameObject menu = UIManager.Instance.TopMenu();
        if(menu != null)
        {
            Grid grid = UnityEngine.Object.FindObjectOfType<Grid>();
            // A selection that is not a Monster falls through to the default favorite label and
            // icon.
            if (grid != null && grid.SelectedEntity.InstanceItem is Game.Monster && ((Game.Monster)grid.SelectedEntity.InstanceItem).getFavorite() )
            { 
                button.label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(unfavouriteLabel);
                button.topSprite_.sprite2D = unfavouriteIcon;
            }
            else
            {
                button.label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(toggleFavouriteButton.Label);
                button.topSprite_.sprite2D = toggleFavouriteButton.Icon;
            }

            if(grid != null)
            {
                Game.Monster m = grid.SelectedEntity.InstanceItem as Game.Monster;
                if(m != null && m.getFavoriteLockout() != null)
                {
                    // This method only disables the button; it never calls SetEnabled(true).
                    if (m.getFavoriteLockout().startTime().isValid() && m.getFavoriteLockout().isActiveAt(GameServerState.Instance.getTime()))
                    {
                        button.SetEnabled(false);
                    }
                }
            }
        }
    }


    private void contextBar_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        // Compares by reference against the assigned static asset, so only clicks on that exact
        // button trigger a refresh.
        if(args.button == toggleFavouriteButton)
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
