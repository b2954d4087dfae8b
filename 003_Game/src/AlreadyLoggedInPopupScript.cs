/*
 * Asks the user whether to retry login or kick the other device when the account is already logged
 * in elsewhere. Both buttons raise OptionSubmission, with kickUser true for kick and false for
 * retry, then pop this popup through UIManager. Listeners must subscribe before the user chooses,
 * or the choice is lost.
 */
using UnityEngine;

public class AlreadyLoggedInPopupScript : MenuScript
{
	public delegate void OptionSubmissionDelegate(AlreadyLoggedInPopupScript sender, bool kickUser);
	public event OptionSubmissionDelegate OptionSubmission;

	public UILabel notificationText;
	public UILabel retryLabel;
	public UILabel kickDeviceLabel;

	public override void Init ()
	{
		ScaleToScreen();

		notificationText.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("LABEL_ACCOUNT_ALREADY_LOGGED_IN");
		retryLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("LABEL_RETRY");
		kickDeviceLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("LABEL_KICK_OTHER_DEVICE");

		base.Init ();
	}

	public void KickAccount()
	{
		if (OptionSubmission != null)
			OptionSubmission (this, true);

		UIManager.Instance.PopSpecificMenu (gameObject);
	}

	public void RetryLogin()
	{
		if (OptionSubmission != null)
			OptionSubmission (this, false);

		UIManager.Instance.PopSpecificMenu (gameObject);
	}

	public override void Pop ()
	{
		base.Pop ();
		TransitionComplete ();
	}

	/// <summary>
	/// Returns false on every call.
	/// </summary>
	public override bool CanHandlePress ()
	{
		return false;
	}
}
