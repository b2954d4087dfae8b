/*
 * Event data with a token, game user ID and whether to update that ID.
 */
using UnityEngine;

public class AuthTokenEventArgs : System.EventArgs {
	public AuthTokenEventArgs() : base()
	{
	}
	
	public string token { get; set; }
	public string userGameId { get; set; }
	public bool updateUserGameId { get; set; }
}
