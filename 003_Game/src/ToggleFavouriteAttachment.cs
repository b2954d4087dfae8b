/*
 * Attachment for a friend favorite button. It reads the selected friend from the top menu's
 * FriendsMenuScript: with no friend selected it disables the button, a favorite friend gets the
 * unfavourite label and icon, and any other friend gets the button's default label and icon. It
 * refreshes once in Init and on every bar click whose static data is toggleFavouriteButton, and it
 * unsubscribes in OnDestroy.
 */
using UnityEngine;
using Game;

public class ToggleFavouriteAttachment : ContextButtonAttachment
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

        contextBar.ContextButtonClicked += this.contextBar_ContextButtonClicked;

        UpdateState();
    }

    void UpdateState()
    {
        GameObject menu = UIManager.Instance.TopMenu();
        if (menu != null)
        {
            FriendsMenuScript friends = menu.GetComponent<FriendsMenuScript>();
            // Nothing changes unless the top menu carries a FriendsMenuScript.
            if(friends != null)
            {
                Friend f = friends.SelectedFriend();
                if (f == null)
                {
                    // The other branches never re-enable the button, so once disabled it stays
                    // gray through later refreshes.
                    button.SetEnabled(false);
                }
                else if (f.getIsFavorite())
                {
                    button.label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(unfavouriteLabel);
                    button.topSprite_.sprite2D = unfavouriteIcon;

                }
                else
                {
                    button.label.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(toggleFavouriteButton.Label);
                    button.topSprite_.sprite2D = toggleFavouriteButton.Icon;
                }
            }
        }
    }


    private void contextBar_ContextButtonClicked(ContextBarScript.ContextButtonClickedArgs args)
    {
        // Reference comparison with the assigned static button data.
        if (args.button == toggleFavouriteButton)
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
