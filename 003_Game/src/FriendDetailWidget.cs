/*
 * Detail panel for one friend. DisplayFriend fills level, friend code, name, message and portrait
 * from a Friend and primes the two inputs, using localized defaults when the name or message is
 * empty. The edit methods read those inputs and reject text the word filter flags by restoring the
 * value the server state holds for the local player. Otherwise they build a server command, apply
 * its best offer, validate it, and execute it only on success. Show and Hide toggle the panel and,
 * under the same tutorial condition, register it with the Android back-button router, whose back
 * press hides it.
 */
#region Includes
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon;
using UnityCommon.Singleton;

#endregion

public class FriendDetailWidget : MonoBehaviour, IAndroidBackHandleable
{
    public UI2DSprite notificationSprite;
    public UI2DSprite favouriteSprite;
    public UILabel playerName;
    public UILabel playerLevel;
    public UILabel playerMessage;
    public UILabel playerFriendCode;
    public PlayerPortrait playerImage;
    public UIInput playerMessageInput;
    public UIInput playerNameInput;
    public GameObject playerMessageWaiting;
    public GameObject playerNameWaiting;

    private Friend friend;
    public Friend Friend { get { return friend; } }

    #region Events
    public class RemoveFriendArgs : System.EventArgs
    {
        public Friend Friend;
    }
    public delegate void RemoveFriendDelegate(RemoveFriendArgs args);
    public event RemoveFriendDelegate RemoveFriendEvent;

    public class ToggleFavouriteArgs : System.EventArgs
    {
        public Friend Friend;
        public bool Favourite;
    }
    public delegate void ToggleFavouriteDelegate(ToggleFavouriteArgs args);
    public event ToggleFavouriteDelegate ToggleFavouriteEvent;

    public delegate void OnPictureSelectedDelegate();
    public event OnPictureSelectedDelegate PictureSelectedEvent;
    #endregion
    
    public void DisplayFriend(Friend friend)
    {
        this.friend = friend;

		// At or above the server's max player level, the level shows as the max-level label
		// instead of a number.
		if (friend.getLevel() >= GameServerState.Instance.maxPlayerLevel())
		{
			playerLevel.text = SOLVEDEXLocalization.Instance.getString("LABEL_MAX_LEVEL");
		}
		else
		{
            playerLevel.text = friend.getLevel().ToString();
		}
		playerFriendCode.text = friend.getFriendCode().ToString();

        string friendName = friend.getDisplayName();

        if (string.IsNullOrEmpty(friendName)) {
			playerName.text = SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_NAME");
            // With no name, the label shows the default text while the input stays empty.
            playerNameInput.value = string.Empty;
        } else {
            playerName.text = friendName;
            playerNameInput.value = playerName.text;
        }

        var friendMessage = friend.getDisplayMessage();
        if (string.IsNullOrEmpty(friendMessage)) {
            playerMessage.text = SOLVEDEXLocalization.Instance.getString("DEFAULT_PLAYER_MESSAGE");
            playerMessageInput.value = string.Empty;
        } else {
            playerMessage.text = friendMessage;
            playerMessageInput.value = playerMessage.text;
        }

        // Input limits come from the server state and are reapplied on every display.
        playerNameInput.characterLimit = GameServerState.Instance.maxPlayerNameLength();
        playerMessageInput.characterLimit = GameServerState.Instance.maxPlayerMessageLength();
        playerImage.SetImage(friend.getDisplayImage());

        UpdateFacebookInfo();
    }

    public void Show() {
        // Registered when no player is set yet or when the player has finished the tutorial; Hide
        // tests the same condition before unregistering.
        if (!GameServerState.Instance.playerIsSet || GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete(null)) {
            AndroidInputRouter.Instance.Register(this);
        }
		gameObject.SetActive(true);
	}

	public void Hide() {
        if (!GameServerState.Instance.playerIsSet || GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete(null)) {
            AndroidInputRouter.Instance.Unregister(this);
        }
        gameObject.SetActive(false);
	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public void ShowPictureSelect()
	{
		if (PictureSelectedEvent != null)
		{
			PictureSelectedEvent();
		}
	}

    private void UpdateFacebookInfo()
    {
        if (string.IsNullOrEmpty(friend.getFacebookId()) || !SOLVEDEXFacebook.isLoggedIn()) {
			return;
        }
    }
		
	public void UpdatePlayerMessage()
	{
        playerMessageInput.RemoveFocus();

        string playerMessageText = playerMessageInput.value;

		WordFilter filter = WordFilter.Instance;
		// The filter check is skipped when there is no WordFilter instance or no text.
		if (filter != null && playerMessageText != null)
		{
            // The value restored is the local player's message from the server state, not the
            // displayed friend's.
            string currentMessage = GameServerState.Instance.getDisplayMessage();

			bool isBadString = filter.IsBadString(playerMessageText);
			if (isBadString)
			{
                UIManager.Instance.DisplayNotification("ERROR_BAD_WORD");
                playerMessage.text = currentMessage;
                playerMessageInput.value = currentMessage;
				return;
			}
		}

		// Same pipeline as UpdatePlayerName: build the change, apply the best offer found for it,
		// validate, and execute only on SUCCESS. On failure nothing is executed and no
		// notification is shown.
		ServerPlayerMessage command = GameServerState.Instance.changeMessage (playerMessageText);
		Offer offer = GameServerState.Instance.findBestOffer (command);
		GameServerState.Instance.applyOffer (command, offer);

        if (GameServerState.Instance.commandValidate(command) == ServerCommand.ValidationCode.SUCCESS)
        {
            playerMessageWaiting.SetActive(true);
            
            GameServerState.Instance.commandExecute(command);
            // The accepted text becomes the input's default text.
            playerMessageInput.defaultText = playerMessageText;
        }

        // The waiting indicator ends off whichever branch ran.
        playerMessageWaiting.SetActive(false);
	}

	public void UpdatePlayerName()
	{
		playerNameInput.RemoveFocus();

        string playerNameText = playerNameInput.value;
        string currentPlayerName = GameServerState.Instance.getDisplayName();

        // Without a WordFilter instance, every name passes.
        bool isBad = WordFilter.Instance == null ? false : WordFilter.Instance.IsBadString(playerNameText);
		if (isBad)
		{
			UIManager.Instance.DisplayNotification ("ERROR_BAD_WORD");
            playerName.text = currentPlayerName;
            playerNameInput.value = currentPlayerName;
			return;
		}

		ServerPlayerName command = GameServerState.Instance.changeName (playerNameInput.value);
		Offer offer = GameServerState.Instance.findBestOffer (command);
		GameServerState.Instance.applyOffer (command, offer);		

		if (GameServerState.Instance.commandValidate (command) == ServerCommand.ValidationCode.SUCCESS) {
            playerNameWaiting.SetActive(true);
		
			GameServerState.Instance.commandExecute (command);
            playerNameInput.defaultText = playerNameInput.value;
		}

        playerNameWaiting.SetActive(false);
	}
    #region IAndroidBackHandleable
    public void AndroidBackPressed() {
        Hide();
    }

    /// <summary>
    /// Always accepts the back press while registered.
    /// </summary>
    public bool CanHandlePress() {
        return true;
    }
    #endregion
}
