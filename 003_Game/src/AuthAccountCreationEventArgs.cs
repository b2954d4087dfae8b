/**
Server got Account info correct from app side from user side
 */


using UnityEngine;

/// <summary>
/// Account data sent back after an account is created, including its login token.
/// </summary>
public class AuthAccountCreationEventArgs : System.EventArgs
{
	public AuthAccountCreationEventArgs() : base()
	{
	}
	

	public string password { get; set; }
	public string username { get; set; }
	public string accountId { get; set; }
	public string userGameId { get; set; }
	public string loginType { get; set; }
	public string token { get; set; }
	public long timeCreated { get; set; }
}
