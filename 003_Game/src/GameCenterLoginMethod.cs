/// <summary>
/// Login method backed by GCManager and reported as type "gc". Its credential is a signature, and
/// every account call sends the player identifier, bundle id and signature to SOLVEDEXAuth.
/// Clearing sets the stored signature to null, and each account call does this after sending. A new
/// signature must therefore be requested before the next call.
/// </summary>
public class GameCenterLoginMethod : LoginMethod
{
	#region implemented abstract members of LoginMethod
	
	public override bool isEnabled()
	{
		return GCManager.GameCenterEnabled();
	}
	
	public override bool isVerified()
	{
		return GCManager.isAuthenticated();
	}
	
	public override bool hasRecievedAuthResponse()
	{
		return GCManager.hasRecievedGameCenterAuthResponse();
	}
	
	public override bool hasAuthCredentials()
	{
		return GCManager.hasGameCenterSignature();
	}
	
	public override bool isWaitingForAuthCredentials()
	{
		return GCManager.isWaitingForSignature();
	}
	
	public override void requestAuthCredentials()
	{
		GCManager.requestSignature();
	}
	
	public override void clearAuthCredentials()
	{
		GCManager.setGameCenterSignature(null);
	}
	
	public override string playerId()
	{
		return GCManager.playerIdentifier();
	}
	
	public override string type()
	{
		return "gc";
	}
	
	public override void createAuthAccount(SOLVEDEXAuth solvedexAuth)
	{
		// The arguments are read before the signature is nulled, so the current signature is the
		// one sent.
		solvedexAuth.createNewGameCenterAccount(GCManager.playerIdentifier(), GCManager.BundleId(), GCManager.GameCenterSignature());
		GCManager.setGameCenterSignature(null);
	}
	
	public override void getExistingAuthAccounts(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.getExistingAccountsWithGameCenter(GCManager.playerIdentifier(), GCManager.BundleId(), GCManager.GameCenterSignature());
		GCManager.setGameCenterSignature(null);
	}
	
	public override void addLoginToAccount(SOLVEDEXAuth solvedexAuth, string accountUsername, string accountPwd, string accountType)
	{
		solvedexAuth.addGameCenterLoginToAccount(accountUsername, accountPwd, accountType, GCManager.playerIdentifier(), GCManager.BundleId(), GCManager.GameCenterSignature());
		GCManager.setGameCenterSignature(null);
	}
	
	public override void getToken(SOLVEDEXAuth solvedexAuth)
	{
		solvedexAuth.getTokenWithGameCenter(GCManager.playerIdentifier(), GCManager.BundleId(), GCManager.GameCenterSignature());
		GCManager.setGameCenterSignature(null);
	}
	
	#endregion
}
