using UnityEngine;

public class ConnectionIssueMenuScript : NotificationScript {
	/// <summary>
	/// The third manual retry that fails triggers a restart rather than another prompt.
	/// </summary>
	private const int RETRIES_BEFORE_RESTART = 3; //Number of reconnection attempts before the app is restarted.

	//Number of connection retries to wait for before prompting the user again.
	private const int RETRY_INCREMENTS_BEFORE_REPROMPT = 2;
	
	[Header("Menu Components")]
	public UIButton retryButton;
	public UIWidget retryConnectionWidget;

	private int reconnectionAttemptCount;
	/// <summary>
	/// The retry counter is recorded at each manual attempt, so progress is measured from that
	/// moment.
	/// </summary>
	private int retriesOnReattempt; //How many retries have already been used on connection when the current reconnection attempt began

	public override void Init()
	{
		base.Init();
		WaitForInput();
		UIManager.Instance.hud.contextbar_.Hide();
	}

	/// <summary>
	/// Unpauses the backend so destroying the menu never leaves it paused.
	/// </summary>
	void OnDestroy()
	{
		Game.GameServerState.Instance.backendPaused = false;
	}

	private void WaitForInput() {		
		retryButton.enabled = true;
		notificationText_.gameObject.SetActive(true);
		retryConnectionWidget.gameObject.SetActive(false);
		// The backend is paused while it waits for the player to press retry.
		Game.GameServerState.Instance.backendPaused = true;
	}

	public override void Pop(){
		Game.GameServerState.Instance.backendPaused = false;
		Game.GameServerState.Instance.ConnectionStatus.ConnectionStatusChanged -= ConnectionStatus_ConnectionStatusUpdated;
		base.Pop();
		UIManager.Instance.hud.contextbar_.Show();
	}

	public void RetryConnection() {
		retryButton.enabled = false;
		notificationText_.gameObject.SetActive(false);
		retryConnectionWidget.gameObject.SetActive(true);
		Game.GameServerState.Instance.backendPaused = false;
		reconnectionAttemptCount++;
		Game.ConnectionStatus cs = Game.GameServerState.Instance.ConnectionStatus;
		retriesOnReattempt = cs.retryCount;
		cs.ConnectionStatusChanged += ConnectionStatus_ConnectionStatusUpdated;
	}

	private void ConnectionStatus_ConnectionStatusUpdated() {
		Game.ConnectionStatus cs = Game.GameServerState.Instance.ConnectionStatus;
		//Once the server has attempted two entire retry sets, then it is time to offer the user an opportunity to try again.	
		if (cs.retryCount >= retriesOnReattempt + RETRY_INCREMENTS_BEFORE_REPROMPT) {
			if (reconnectionAttemptCount >= RETRIES_BEFORE_RESTART) {
				// Prefers the scene's interpreter for restarting and falls back to reloading the
				// main game scene when there is none.
				ConnectionStatusInterpreter csi = FindObjectOfType<ConnectionStatusInterpreter>();

				if (csi != null) {
					csi.ForceRestart();
				}
				else {
					ResetHelper.Reset("Empty", "MainGame", () => { 
						Game.GameServerState.resetComplete();
					});
				}
			}
			else {
				WaitForInput();
			}
			
			// The listener is removed after each finished attempt; RetryConnection adds it again.
			cs.ConnectionStatusChanged -= ConnectionStatus_ConnectionStatusUpdated;
		}
	}

	public override void AndroidBackPressed()
	{	// Cannot back out of this message until connection goes through
	}
}
