/// <summary>
/// Common contract for login methods: status checks, credential request and clearing, the player id
/// and type string, and four account calls that send the credential to a SOLVEDEXAuth object.
/// AmazonLoginMethod and GameCenterLoginMethod clear the credential after each account call.
/// </summary>
public abstract class LoginMethod
{
	abstract public bool isEnabled();
	
	abstract public bool isVerified();
	
	abstract public bool hasRecievedAuthResponse();
	
	abstract public bool hasAuthCredentials();
	
	abstract public bool isWaitingForAuthCredentials();
	
	abstract public void requestAuthCredentials();
	
	abstract public void clearAuthCredentials();
	
	abstract public string playerId();
	
	abstract public string type();
	
	abstract public void createAuthAccount(SOLVEDEXAuth solvedexAuth);
	
	abstract public void getExistingAuthAccounts(SOLVEDEXAuth solvedexAuth);
	
	abstract public void addLoginToAccount(SOLVEDEXAuth solvedexAuth, string accountUsername, string accountPwd, string accountType);
	
	abstract public void getToken(SOLVEDEXAuth solvedexAuth);
}
