/*
 * Event data with no fields, signalling an account deletion by its type alone.
 */
using UnityEngine;

public class AuthDeleteEventArgs : System.EventArgs {
	public AuthDeleteEventArgs() : base() {}

}
