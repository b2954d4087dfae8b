/*
 * Event data for an auth failure: request type, numeric id and message.
 */
using UnityEngine;


public class AuthErrorArgs : System.EventArgs {
	public AuthErrorArgs() : base()
	{
	}
	
	public int requestType { get; set; }
	public int id { get; set; }
	public string message { get; set; }
	
}
