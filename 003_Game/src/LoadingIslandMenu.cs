/*
 * Shows a friend's name, or a localized default name when it is empty, while an island visit
 * loads, and closes itself on the next visitUpdate event.
 */
using Game;

public class LoadingIslandMenu : MenuScript {
	public LoadingIslandMenu() : base() {
	}
	
	public UILabel friendName;
	
	public void Init(Friend friend) {
		string name = friend.getDisplayName();
		Init(name);
	}
	
	public void Init(string displayName) {
		if (string.IsNullOrEmpty(displayName)) {
			friendName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("DEFAULT_PLAYER_NAME");
		} else {
			friendName.text = displayName;
		}
		
		GameServerState.Instance.visitUpdate += Dismiss;
	}

	private void OnDestroy()
	{
		GameServerState.Instance.visitUpdate -= Dismiss;
	}

	private void Dismiss(bool success)
	{
		// Unsubscribes first so later visit updates do not call Dismiss again, which leaves the
		// second removal in OnDestroy with nothing to remove.
		GameServerState.Instance.visitUpdate -= Dismiss;

		UIManager.Instance.PopSpecificMenu(gameObject);
		UIManager.Instance.hud.contextbar_.Enable();
	}
}
