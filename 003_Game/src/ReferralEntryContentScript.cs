using UnityEngine;

/// <summary>
/// Passes the raw input text to listeners when submitted.
/// </summary>
public class ReferralEntryContentScript : MonoBehaviour
{
	public delegate void OnCodeSubmittedDelegate(string code);

	public UIInput input;

	public event OnCodeSubmittedDelegate OnCodeSubmitted;
	
	public void UpdateReferralValidity()
	{
	}

	private bool IsReferralValid()
	{
		return true;
	}

	public void SubmitReferral()
	{
		if (OnCodeSubmitted != null) {
			OnCodeSubmitted(input.value);
		}
	}
}
