/*
 * Tracks client connection timing: the last login, send and response, and how many sends are
 * unanswered. Callers check timeToSend, then call packetSent, which bumps retryCount and notifies
 * listeners; packetReceived resets the count. Each query resets its timestamp to now if the clock
 * reads earlier.
 */
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
	public class ConnectionStatus
	{
		public delegate void ConnectionStatusChangedDelegate();
		public ConnectionStatusChangedDelegate ConnectionStatusChanged;

		public const int RETRIES_BEFORE_PROMPT = 3;
		public const int RETRIES_BEFORE_RESTART = 5;

		public ServerTime lastLogin = new ServerTime();
		public ServerTime lastSend = new ServerTime();
		public ServerTime lastResponse = new ServerTime();

		/// <summary>
		/// -1 means nothing is pending, so the first packetSent brings it to 0.
		/// </summary>
		public int retryCount = -1;
		public int loginAttempts = -1;

		public ConnectionStatus()
		{
		}
		public bool timeToSend(ServerTime now)
		{
			long secondsElapsed = lastSend.elapsedSeconds(now);
			// The negative value is still compared below, so that call returns false.
			if(secondsElapsed < 0) lastSend = now;
			return secondsElapsed >= timeToWait();
		}
		public bool isLoggedIn(ServerTime now)
		{
			long secondsElapsed = lastLogin.elapsedSeconds(now);
			if(secondsElapsed < 0) lastLogin = now;

			return secondsElapsed < GameServerState.Instance.getCurrentDefaultAttributes().maxDelay && isConnected(now);
		}
		public bool isConnected(ServerTime now)
		{
			long secondsElapsed = lastResponse.elapsedSeconds(now);
			if(secondsElapsed < 0) lastResponse = now;

			// No response for 600 seconds or more counts as disconnected.
			return secondsElapsed < 600;
		}
		/// <summary>
		/// Backoff in seconds from retryCount: -1 gives 0, 0 to 2 give 5, 3 to 9 give 15, and 10 or
		/// more give 30.
		/// </summary>
		public int timeToWait()
		{
			if(retryCount < 0) return 0;
			if(retryCount < RETRIES_BEFORE_PROMPT) return 5;
			if(retryCount < 10) return 15;

			return 30;
		}
		public void packetSent()
		{
			retryCount++;
			lastSend = GameServerState.Instance.internalNowCalanderTime(); // so what if it changes in the middle, we just needed an update here anyway just to clear the time out
			statusChanged();
		}
		public void loginRequired()
		{
		}
		public void loginAttempted()
		{
			loginAttempts++;
		}
		public void loginSuccessful()
		{
			loginAttempts = 0;
			lastLogin = GameServerState.Instance.internalNowCalanderTime();
			packetReceived();
		}
		public void packetReceived()
		{
			retryCount = -1;
			lastResponse = GameServerState.Instance.internalNowCalanderTime();
		}
		public void statusChanged()
		{
			if(ConnectionStatusChanged != null) ConnectionStatusChanged();
		}
		public void connectionError()
		{
		}
	}
}
