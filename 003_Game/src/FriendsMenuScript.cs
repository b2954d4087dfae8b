/*
 * Runs the friends menu. Init creates a friends list and a detail widget under their animation
 * roots and subscribes to their events, so Init must run before any other method here. List
 * selection events switch the context bar. The public actions (favourite, visit, remove) work on
 * the list's selected entry and do nothing when no entry is selected. Each server action follows
 * the same steps: build a command through GameServerState, apply the best offer, validate it, and
 * execute it only if it passes.
 */
using System;
using System.Collections;
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;

public class FriendsMenuScript : MenuScript
{
    public GameObject friendsListPrefab;
    public GameObject friendDetailPrefab;
    public GameObject listAnimationRoot;
    public GameObject detailAnimationRoot;
    public ContextStatic defaultFriendContext;
    public ContextStatic selectedFriendContext;

    private FriendsList friendsList;
    private FriendDetailWidget friendDetailWidget;

    private Friend userFriend;

    public override void Init()
    {
        base.Init();
        ScaleToScreen();

        friendsList = NGUITools.AddChild(listAnimationRoot, friendsListPrefab).GetComponent<FriendsList>();
        friendsList.Init();
        friendsList.FriendEntrySelected += FriendsList_FriendSelected;
        friendsList.AllEntriesDeselected += FriendsList_AllEntriesDeselected;
        friendsList.CloseButtonPressed += FriendsList_CloseButtonPressed;

        // The detail widget starts hidden, and DisplayMyProfile shows it.
        friendDetailWidget = NGUITools.AddChild(detailAnimationRoot, friendDetailPrefab).GetComponent<FriendDetailWidget>();
        friendDetailWidget.RemoveFriendEvent += FriendDetailWidget_RemoveFriend;
        friendDetailWidget.ToggleFavouriteEvent += FriendDetailWidget_ToggleFavourite;
        friendDetailWidget.PictureSelectedEvent += FriendDetailWidget_PictureSelectedEvent;
        friendDetailWidget.Hide();
    }

    private void FriendDetailWidget_PictureSelectedEvent()
    {
        // The portrait picker opens only while this menu is on top, so repeated taps while another
        // menu covers this one do nothing.
        if (UIManager.Instance.TopMenu() == gameObject)
        {
            var menu = UIManager.Instance.PushMenu("menu_portrait_select");
            var menuScript = menu.GetComponent<PortraitSelectMenu>();
            menuScript.PortraitChanged += menuScript_PortraitChanged;

            // userFriend is rebuilt from current player data before it is handed to the picker.
            userFriend = CreateUserFriend();
            menuScript.Init(userFriend);
        }
    }

    void menuScript_PortraitChanged(PortraitSelectMenu.PortraiChangedArgs args)
    {
        // The image is read back from server state rather than from the event arguments.
        friendDetailWidget.playerImage.SetImage(GameServerState.Instance.getDisplayImage());
    }

    protected override void cameraScroller_TouchPassed()
    {
        UIManager.Instance.PopSpecificMenu(gameObject);
    }

    public override void Pop()
    {
        base.Pop();

        // need to be back at normal context
        UIManager.Instance.hud.contextbar_.ShowDefault();
        TransitionComplete();
    }

    public void DisplayMyProfile()
    {
        userFriend = CreateUserFriend();
        friendDetailWidget.Show();
        friendDetailWidget.DisplayFriend(userFriend);
    }

    public void ShowAddFriend()
    {
        if (friendDetailWidget.IsVisible())
        {
            friendDetailWidget.Hide();
        }

        // The detail widget is hidden before the add-friend popup is pushed onto the front popup
        // root.
        GameObject popup = UIManager.Instance.PushMenu("menu_popup_addfriend", UIManager.Instance.frontPopupRoot);
        AddFriendPopup popupScript = popup.GetComponent<AddFriendPopup>();
        popupScript.Init();
    }

    /// <summary>
    /// Wraps the player's own data in a Hashtable, converts it to a JsonObject, and builds a Friend
    /// from it, so the player's profile can go through the same display code as real friends. Level
    /// is stored as a string, gamecenter_id is a fixed placeholder string, and is_favorite is
    /// false.
    /// </summary>
    Friend CreateUserFriend()
    {
        var friend_data = new Hashtable{
            { "user", GameServerState.Instance.getPlayerUserID() },
            { "friend_code", GameServerState.Instance.getPlayerFriendCode() },
            { "facebook_id", SOLVEDEXFacebook.uid() },
            { "gamecenter_id", "gc_empty" },
            { "display_name", GameServerState.Instance.getDisplayName() },
            { "display_message", GameServerState.Instance.getDisplayMessage() },
            { "display_image", GameServerState.Instance.getDisplayImage() },
            { "level", GameServerState.Instance.getPlayerLevel().ToString() },
            { "is_favorite", false }
        };

        var edoFriendData = new JsonObject(friend_data);

        Friend edoFriend = new Friend(edoFriendData);
        return edoFriend;
    }

    private void FriendsList_FriendSelected(FriendEntry.FriendEntrySelectedArgs args)
    {
        UIManager.Instance.hud.contextbar_.QueueContext(gameObject, null, selectedFriendContext);
    }

    private void FriendsList_AllEntriesDeselected()
    {
        // The default context is queued only if it is not already active, so repeated deselect
        // events do not queue it again.
        if (UIManager.Instance.hud.contextbar_.ActiveContext != defaultFriendContext)
        {
            UIManager.Instance.hud.contextbar_.QueueContext(gameObject, null, defaultFriendContext);
        }
    }

    private void FriendsList_CloseButtonPressed()
    {
        // Pops whatever menu is on top, unlike the touch path, which pops this object
        // specifically.
        UIManager.Instance.PopMenu();
    }

    private void FriendDetailWidget_ToggleFavourite(FriendDetailWidget.ToggleFavouriteArgs args)
    {
        friendsList.SetFavourite(args.Friend, args.Favourite);
    }

    private void FriendDetailWidget_RemoveFriend(FriendDetailWidget.RemoveFriendArgs args)
    {
        friendsList.RemoveFriend(args.Friend);
    }

    public void ShowSyncFBFriends()
    {
        // The sync runs with SyncFBFriendsDone as its callback. In the meantime the list is
        // dismissed and the loading spinner is shown.
        SOLVEDEXFacebook.syncFriends(true, SyncFBFriendsDone);

        friendsList.Dismiss();
        friendsList.loadingSpinner.SetActive(true);
    }

    public void SyncFBFriendsDone()
    {
        // Sends the synced Facebook friend IDs as one add-friends command, which is executed only
        // when validation returns VALID.
        var command = GameServerState.Instance.addFacebookFriends(SOLVEDEXFacebook.getFriendIDs());
        var offer = GameServerState.Instance.findBestOffer(command);
        GameServerState.Instance.applyOffer(command, offer);

        ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(command);

        if (code == ServerCommand.ValidationCode.VALID)
        {
            GameServerState.Instance.commandExecute(command);
        }
    }

    public void ToggleFavourite()
    {
        if (friendsList.SelectedEntry != null)
        {
            friendsList.SetFavourite(
                friendsList.SelectedEntry.FriendData,
                !friendsList.SelectedEntry.Favourite);
        }
    }

    public void VisitIsland()
    {
        if (friendsList.SelectedEntry != null)
        {
            //validate that the other player isn't banned
            if (friendsList.SelectedEntry.FriendData.getIsBanned())
            {
                UIManager.Instance.DisplayNotification("VISIT_BANNED_USER").GetComponent<NotificationScript>();
                return;
            }

            // The visit command carries the friend's user ID and the database ID of the core
            // island.
            var command = GameServerState.Instance.visitFriend(
                friendsList.SelectedEntry.FriendData.getUserId(),
                GameServerState.coreIsland().getDatabaseID());

            var offer = GameServerState.Instance.findBestOffer(command);
            GameServerState.Instance.applyOffer(command, offer);
            if (GameServerState.Instance.isValidCommand(command, true))
            {
                // Camera settings are saved before the visit executes. Then every menu is popped,
                // the loading menu is pushed with the friend's data, and the context bar is
                // disabled.
                CameraScroller.SaveCameraSettings();
                GameServerState.Instance.commandExecute(command);
                UIManager.Instance.PopAll();

                GameObject instance = UIManager.Instance.PushMenu("menu_loading_island");

                LoadingIslandMenu script = instance.GetComponent<LoadingIslandMenu>();
                script.Init(friendsList.SelectedEntry.FriendData);

                UIManager.Instance.hud.contextbar_.Disable();
            }
        }
    }

    public void RemoveFriend()
    {
        if (friendsList.SelectedEntry != null)
        {
            friendsList.RemoveFriend(friendsList.SelectedEntry.FriendData);
            // Clears the selection after removal.
            friendsList.DeselectAll();
        }
    }

    /// <summary>
    /// Returns null when no entry is selected.
    /// </summary>
    public Friend SelectedFriend()
    {
        Friend result = null;
        if (friendsList.SelectedEntry != null)
        {
            result = friendsList.SelectedEntry.FriendData;
        }
        return result;
    }
}
