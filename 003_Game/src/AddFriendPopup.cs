/*
 * Shows the player's own friend code and sends a typed friend code to the game server state.
 * SubmitFriendCode builds an add-friend command and applies the best offer to it. Only if the
 * command then validates does it show the spinner, disable the button and subscribe to friendAdded
 * before executing. The handler unsubscribes, then either restores the controls and shows an error
 * or closes the menu. While the spinner is visible, drags and clicks on the popup are ignored;
 * otherwise they close it unless the touch keyboard is showing.
 */
using UnityEngine;
using System.Text.RegularExpressions;

using Game;
using Game.Shared;

public class AddFriendPopup : MenuScript 
{
	public UIInput friendCodeInput;
	public UIButton addButton;
	public UILabel myFriendCodeLabel;
	public GameObject loadingSpinner;

	public override void Init() 
	{
		base.Init();

		string myFriendCode = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MY_FRIEND_CODE");
		myFriendCode = System.Text.RegularExpressions.Regex.Replace(myFriendCode, "{FRIEND_CODE}", Game.GameServerState.Instance.getActivePlayer().getFriendCode());
		myFriendCodeLabel.text = myFriendCode;
	}

	public override void Pop()
	{
		base.Pop();
		TransitionComplete();
	}
	
	public void SubmitFriendCode()
	{
		// The typed code is upper-cased before the command is built.
		Game.Shared.Command.GameAddFriend addFriendCommand =Game.GameServerState.Instance.addFriend(friendCodeInput.label.text.ToUpper());
	
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(addFriendCommand, false);
		Game.GameServerState.Instance.applyOffer(addFriendCommand,offer);

		if (Game.GameServerState.Instance.isValidCommand(addFriendCommand, true)) 
		{
			loadingSpinner.SetActive(true);
			addButton.isEnabled = false;

			// The handler is attached before the command runs so it is already in place when the
			// result is raised.
			Game.GameServerState.Instance.friendAdded += GameServerState_friendAdded;		

			Game.GameServerState.Instance.commandExecute(addFriendCommand);		
		}	
		
	}

	public void GameServerState_friendAdded(System.Object sender, Game.GameServerState.FriendAddedEventArgs e) 
	{
	
		// Detaching first means each submission handles exactly one result, and a retry after
		// failure attaches again.
		Game.GameServerState.Instance.friendAdded -= GameServerState_friendAdded;

		if (!e.success)
		{
			loadingSpinner.SetActive(false);
			addButton.isEnabled = true;

			UIManager.Instance.DisplayNotification("ERROR_INVALID_FRIEND_CODE");
			return;
		}

		UIManager.Instance.PopMenu();
	}
	
	void OnDrag(Vector2 delta)
	{
		if(loadingSpinner.activeSelf)
			return;
		if(!TouchScreenKeyboard.visible)
			UIManager.Instance.PopSpecificMenu(this.gameObject);
	}

	void OnClick()
	{
		if(loadingSpinner.activeSelf)
			return;
		if(!TouchScreenKeyboard.visible)
			UIManager.Instance.PopSpecificMenu(this.gameObject);
	}

}
