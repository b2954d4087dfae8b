/*
 * Event data carrying existing accounts as one unparsed JSON string.
 */
using UnityEngine;


public class AuthExistingAccountsEventArgs : System.EventArgs
{
	public AuthExistingAccountsEventArgs() : base()
	{
	}

	public string accountsJson {get;set;}
}
