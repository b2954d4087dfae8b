/// <summary>
/// Login method backed by LWAManager and reported to the server as type "amazon". Status and
/// request calls forward directly to LWAManager. Each call that hands the user id and auth token to
/// SOLVEDEXAuth clears the token right after, so a new requestAuthCredentials is needed before the
/// next such call.
/// </summary>
public class AmazonLoginMethod : LoginMethod
{
	#region implemented abstract members of LoginMethod
	
	public override bool isEnabled()
	{
		return LWAManager.isAmazonEnabled();
	}
	
	public override bool isVerified()
	{
		return LWAManager.isAuthenticated();
	}
	
	public override bool hasRecievedAuthResponse()
	{
		return LWAManager.hasAuthResponse();
	}
	
	public override bool hasAuthCredentials()
	{
		return LWAManager.hasAuthToken();
	}
	
	public override bool isWaitingForAuthCredentials()
	{
		return LWAManager.isWaitingForAuthToken();
	}
	
	public override void requestAuthCredentials()
	{
		LWAManager.requestAuthToken();
	}
	
	public override void clearAuthCredentials()
	{
		LWAManager.clearAuthToken();
	}
	
	public override string playerId()
	{
		return LWAManager.getUserId();
	}
	
	public override string type()
	{
		return "amazon";
	}
	
	/// <summary>
	/// Both arguments are read before clearAuthToken runs, so the current token is the one sent.
	/// </summary>
	public override void createAuthAccount(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.createNewAmazonAccount(LWAManager.getUserId(), LWAManager.getAuthToken());
		LWAManager.clearAuthToken();
	}
	
	public override void getExistingAuthAccounts(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.getExistingAccountsWithAmazon(LWAManager.getUserId(), LWAManager.getAuthToken());
		LWAManager.clearAuthToken();
	}
	
	/// <summary>
	/// Links this login to the account given by username, password and type, sending the user id
	/// and token along.
	/// </summary>
	public override void addLoginToAccount(SOLVEDEXAuth solvedexAuth, string accountUsername, string accountPwd, string accountType)
	{
		solvedexAuth.addAmazonLoginToAccount(accountUsername, accountPwd, accountType, LWAManager.getUserId(), LWAManager.getAuthToken());
		LWAManager.clearAuthToken();
	}
	
	public override void getToken(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.getTokenWithAmazon(LWAManager.getUserId(), LWAManager.getAuthToken());
		LWAManager.clearAuthToken();
	}
	#endregion
}
