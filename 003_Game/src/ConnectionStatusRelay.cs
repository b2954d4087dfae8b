/*
 * Reduces the server connection state to GOOD, WARNING or ERROR and raises ConnectionStatusChanged
 * only when that level changes. Update subscribes once to the server's notification as soon as
 * GameServerState and its ConnectionStatus exist, and each notification re-evaluates.
 */
using Game;
using Game.Shared;
using UnityEngine;

public class ConnectionStatusRelay : MonoBehaviour
{
	public enum Status
	{
		GOOD,
		WARNING,
		ERROR
	}

	public delegate void ConnectionStatusChangedDelegate(ConnectionStatusRelay.Status oldStatus, ConnectionStatusRelay.Status newStatus);

	private bool isLoggedIn;

	private bool isConnected;

	private ServerTime lastLoginTime = ServerTime.InvalidTime();

	private ConnectionStatusRelay.Status activeStatus;

	private ConnectionStatusRelay.Status lastStatus;

	private bool initialized;

	public event ConnectionStatusRelay.ConnectionStatusChangedDelegate ConnectionStatusChanged;

	private void Update()
	{
		if (!this.initialized && GameServerState.InstanceExists && GameServerState.Instance.ConnectionStatus != null)
		{
			GameServerState.Instance.ConnectionStatus.ConnectionStatusChanged += new ConnectionStatus.ConnectionStatusChangedDelegate(this.GameServerState_ConnectionStatusChanged);
			this.initialized = true;
		}
	}

	private void GameServerState_ConnectionStatusChanged()
	{
		ConnectionStatus connectionStatus = GameServerState.Instance.ConnectionStatus;
		this.UpdateConnectionStatus(connectionStatus);
	}

	private void UpdateConnectionStatus(ConnectionStatus status)
	{
		// Connected means no retry wait remains.
		this.isConnected = (status.timeToWait() <= 0);
		this.isLoggedIn = status.isLoggedIn(GameServerState.Instance.getTime());
		int outstandingCount = GameServerState.Instance.outstandingCommands();
		if (this.isLoggedIn)
		{
			this.lastLoginTime = status.lastLogin;
		}
		if (this.isConnected && this.isLoggedIn)
		{
			this.activeStatus = ConnectionStatusRelay.Status.GOOD;
		}
		else if (((status.lastSend.getLong() <= status.lastResponse.getLong() && status.lastResponse.isValid() && status.lastSend.isValid()) || status.retryCount <= 0 || status.retryCount >= 5))
		{
			if (status.retryCount >= 5)
			{
				this.activeStatus = ConnectionStatusRelay.Status.ERROR;
			}
			else if (status.loginAttempts > 1)
			{
				this.activeStatus = ConnectionStatusRelay.Status.ERROR;
			}
			else
			{
				this.activeStatus = ConnectionStatusRelay.Status.GOOD;
			}
		}
		else
		{
			this.activeStatus = ConnectionStatusRelay.Status.WARNING;
		}
		// lastStatus starts as GOOD, the enum default, so a first evaluation of GOOD raises
		// nothing.
		if (this.activeStatus != this.lastStatus)
		{
			if (this.ConnectionStatusChanged != null)
			{
				this.ConnectionStatusChanged(this.lastStatus, this.activeStatus);
			}
			this.lastStatus = this.activeStatus;
		}
	}
}
