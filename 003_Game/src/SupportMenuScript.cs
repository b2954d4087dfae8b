/*
 * Support menu that shows the player's name, id, client version and content version after
 * localized prefixes. It hides the context bar while open and shows it on Pop.
 */
using UnityEngine;
using Game;

public class SupportMenuScript : MenuScript
{
	[Header ("Menu Components")]
	public UILabel displayName;
	public UILabel solvedexId;
	public UILabel clientVersion;
	public UILabel contentVersion;
	
	protected override void Start()
	{
        UIManager.Instance.hud.contextbar_.Hide();

		base.Start();
				
		string disName = GameServerState.Instance.getDisplayName();
		
		if (string.IsNullOrEmpty(disName))
		{
			// A null or empty display name falls back to the localized default player name.
			disName = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("DEFAULT_PLAYER_NAME");
		}

		displayName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("SUPPORT_DISPLAY_NAME") + " " + disName;
		// The id is shown in upper case here, while ViewFAQ sends it unchanged.
		solvedexId.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("SUPPORT_SUPPORT_ID") + " " + GameServerState.Instance.userGameID.ToUpper();
		clientVersion.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("SUPPORT_CLIENT_VERSION") + " " + ClientVersion.GetClientVersionString();
		contentVersion.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("SUPPORT_CONTENT_VERSION") + " " + GameServerState.Instance.getStaticDataVersion().ToString();
	}
	
	protected override void cameraScroller_TouchPassed()
	{
		base.cameraScroller_TouchPassed();
		
		// A touch that passes through the camera scroller closes this menu after the base
		// handling.
		UIManager.Instance.PopSpecificMenu(gameObject);
	}
	
	public override void Pop()
	{
		base.Pop();

		UIManager.Instance.hud.contextbar_.Show();

		TransitionComplete();
	}
	
	public void ContactSupport()
	{
		UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.getSupport();
	}

    public void ViewFAQ()
    {
        string supportURL = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("SUPPORT_URL");
        // Each query value is URL-escaped, so spaces or symbols in the device model or OS string
        // stay inside their parameter.
        supportURL += "?supportId=" + WWW.EscapeURL(GameServerState.Instance.userGameID);
        supportURL += "&version=" + WWW.EscapeURL(ClientVersion.GetClientBuild());
        supportURL += "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceModel);
        supportURL += "&os=" + WWW.EscapeURL(SystemInfo.operatingSystem);

        Debug.Log("PLACEHOLDER: Contact Support.");
        SOLVEDEXNotifications.showWebview(supportURL);
    }
}
