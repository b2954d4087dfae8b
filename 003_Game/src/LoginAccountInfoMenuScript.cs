/*
 * Shows the last known account's support code, display name and level, taken from the
 * ReliableLoginInfo singleton. Start subscribes to its loginUpdate event and then renders the
 * current values at once, so the labels are right before any update fires. OnDestroy removes that
 * subscription. The button callbacks open support, or open a web view of the localized support URL
 * with the user and device details added as query parameters.
 */
using UnityEngine;
using System;
using UnityCommon.Singleton;

public class LoginAccountInfoMenuScript : MenuScript
{
	#region Menu Components

	[Header("Menu Components")]
	public UILabel subTitle;
	public UILabel displayName;
	public UILabel level;
	public UILabel supportCode;
	public UILabel lastLogin;

	#endregion

	protected override void Start ()
	{
		SingletonBehaviour<ReliableLoginInfo>.Instance.loginUpdate += Instance_loginUpdate;

		subTitle.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ACCOUNT_INFO_NO_ACCOUNT");
		displayName.gameObject.SetActive(false);
		level.gameObject.SetActive(false);
		supportCode.gameObject.SetActive(false);

		// Sends the current login values through the same handler that updates use, so both paths
		// render the labels the same way.
		Instance_loginUpdate(SingletonBehaviour<ReliableLoginInfo>.Instance.UserGameId, SingletonBehaviour<ReliableLoginInfo>.Instance.DisplayName, SingletonBehaviour<ReliableLoginInfo>.Instance.Level);
	}

	public void OnDestroy()
	{
		SingletonBehaviour<ReliableLoginInfo>.Instance.loginUpdate -= Instance_loginUpdate;
	}

	/// <summary>
	/// A null userGameId means there is no account, so every detail label is hidden. Otherwise the
	/// support code is shown in upper case. The display name is shown only when it is not null, and
	/// the level only when it is above zero, so a level of 0 hides that label.
	/// </summary>
	private void Instance_loginUpdate(string userGameId, string displayName, int level)
	{
		if (userGameId == null)
		{
			subTitle.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ACCOUNT_INFO_NO_ACCOUNT");
			this.displayName.gameObject.SetActive(false);
			this.level.gameObject.SetActive(false);
			supportCode.gameObject.SetActive(false);
		}
		else
		{
			subTitle.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ACCOUNT_INFO_LAST_ACCOUNT");
			supportCode.gameObject.SetActive(true);
			supportCode.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ACCOUNT_INFO_SUPPORT_ID") + " " + userGameId.ToUpper();

			if (displayName != null)
			{
				this.displayName.gameObject.SetActive(true);
				this.displayName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ACCOUNT_INFO_DISPLAY_NAME") + " " + displayName;
			}
			else
			{
				this.displayName.gameObject.SetActive(false);
				this.displayName.text = string.Empty;
			}

			if (level > 0)
			{
				this.level.gameObject.SetActive(true);
				this.level.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_ACCOUNT_INFO_LEVEL") + " " + level;
			}
			else
			{
				this.level.gameObject.SetActive(false);
				this.level.text = string.Empty;
			}
		}
	}

	public override void CloseMenu()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);
	}


	public override void Pop()
	{
		base.Pop();
		TransitionComplete();
	}

	#region UI Button Callbacks

	public void ContactSupport()
	{
		SingletonBehaviour<SOLVEDEXAuth>.Instance.getSupport();
	}

	public void ViewFAQ()
	{
		string supportURL = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("SUPPORT_URL");
		// Each value is URL-escaped before it is appended, so spaces or ampersands in a device
		// model or OS string do not break the query string.
		supportURL += "?supportId=" + WWW.EscapeURL(Game.GameServerState.Instance.userGameID);

		supportURL += "&version=" + WWW.EscapeURL(ClientVersion.GetClientBuild());
		supportURL += "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceModel);
		supportURL += "&os=" + WWW.EscapeURL(SystemInfo.operatingSystem);

		Debug.Log("PLACEHOLDER: Contact Support.");
		SOLVEDEXNotifications.showWebview(supportURL);
	}

	#endregion
}
