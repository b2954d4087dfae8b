/*
 * Referral code menu that switches from the entry view to a validation view when a code is
 * submitted. Init wires the submit event and the input change check. Submitting hides the entry
 * view, enables the blocker collider, hides the context bar and starts validation. OnDestroy
 * unhooks the submit handler.
 */
using UnityEngine;

public class SubmitReferralMenuScript : MenuScript
{
	public ReferralEntryContentScript referralContent;
	public GameObject validationContent;
	public BoxCollider blocker;

    public override void Init()
    {
        base.Init();

		referralContent.gameObject.SetActive(true);
		validationContent.gameObject.SetActive(false);

		referralContent.OnCodeSubmitted += referralContent_OnCodeSubmitted;
		EventDelegate.Add(referralContent.input.onChange, referralContent.UpdateReferralValidity);
		// Runs the check once so the initial state matches the current input before any change
		// event fires.
		referralContent.UpdateReferralValidity();
    }

    public override void Pop()
    {
        base.Pop();

        TransitionComplete();

        UIManager.Instance.hud.contextbar_.ShowDefault();
    }

	private void referralContent_OnCodeSubmitted(string code)
	{
		referralContent.gameObject.SetActive(false);
		validationContent.gameObject.SetActive(true);

		blocker.enabled = true;

        UIManager.Instance.hud.contextbar_.Hide();

		validationContent.GetComponent<ReferralValidationContentScript>().ValidateCode(code);
    }

    private void OnDestroy()
    {
        if (referralContent != null)
        {
            referralContent.OnCodeSubmitted -= referralContent_OnCodeSubmitted;
        }
    }
}
