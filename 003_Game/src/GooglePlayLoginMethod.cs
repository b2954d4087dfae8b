/// <summary>
/// Login method backed by GPManager and reported as type "gp". It reports a response and
/// credentials as always present and never waiting, so request and clear do nothing. Each account
/// call reads the identifier and token from GPManager when called and clears nothing afterwards, so
/// calls can repeat without a new request.
/// </summary>
public class GooglePlayLoginMethod : LoginMethod
{
	#region implemented abstract members of LoginMethod
	
	public override bool isEnabled()
	{
		return GPManager.GooglePlayEnabled();
	}
	
	public override bool isVerified()
	{
		return GPManager.isAuthenticated();
	}
	
	public override bool hasRecievedAuthResponse()
	{
		return true; // GP never asynchronously gets the userdata like gamecenter
	}
	
	public override bool hasAuthCredentials()
	{
		return true; // GP never asynchronously gets an underlying ticket
	}
	
	public override bool isWaitingForAuthCredentials()
	{
		return false;
	}
	
	public override void requestAuthCredentials()
	{
		// noop here, same as above
	}
	
	public override void clearAuthCredentials()
	{
		// noop here, same as above
	}
	
	public override string playerId()
	{
		return GPManager.playerIdentifier();
	}
	
	public override string type()
	{
		return "gp";
	}
	
	/// <summary>
	/// Nothing here stores the identifier or token; both come from GPManager at the moment of the
	/// call.
	/// </summary>
	public override void createAuthAccount(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.createNewGooglePlayAccount(GPManager.playerIdentifier(), GPManager.getAuthToken());
	}
	
	public override void getExistingAuthAccounts(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.getExistingAccountsWithGooglePlay(GPManager.playerIdentifier(), GPManager.getAuthToken());
	}
	
	public override void addLoginToAccount(SOLVEDEXAuth solvedexAuth, string accountUsername, string accountPwd, string accountType)
	{
		solvedexAuth.addGooglePlayLoginToAccount(accountUsername, accountPwd, accountType, GPManager.playerIdentifier(), GPManager.getAuthToken());
	}
	
	public override void getToken(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.getTokenWithGooglePlay(GPManager.playerIdentifier(), GPManager.getAuthToken());
	}
	
	#endregion
}
