/*
 * Event data carrying credentials, game user ID and login type for an account bind.
 */
using UnityEngine;

public class AuthBindEventArgs  : System.EventArgs {
	public AuthBindEventArgs() : base()
	{
	}

	public string password { get; set; }
	public string username { get; set; }
	public string userGameId {get;set;}
	public string loginType { get; set; }
}
