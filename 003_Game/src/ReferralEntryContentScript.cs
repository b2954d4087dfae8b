using UnityEngine;

/// <summary>
/// Passes the raw input text to listeners when submitted.
/// </summary>
public class ReferralEntryContentScript : MonoBehaviour
{
	public delegate void OnCodeSubmittedDelegate(string code);

	public UIInput input;
	public UIButton submitButton;

	public event OnCodeSubmittedDelegate OnCodeSubmitted;
	
	/// <summary>
	/// Submitting is possible only while the input holds a code of a valid length.
	/// </summary>
	public void UpdateReferralValidity()
	{
		submitButton.isEnabled = IsReferralValid();
	}

	private bool IsReferralValid()
	{
		return Game.Shared.Command.ServerRedemptionCode.codeValidity(input.value);
	}

	public void SubmitReferral()
	{
		if (OnCodeSubmitted != null) {
			OnCodeSubmitted(input.value);
		}
	}
}
