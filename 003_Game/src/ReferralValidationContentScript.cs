using UnityEngine;

/// <summary>
/// Holds the reward and loading widgets of the referral validation screen.
/// </summary>
public class ReferralValidationContentScript : MonoBehaviour
{
	public GameObject rewardEntryPrefab;

	public UIPanel rewardPanel;

	public GameObject loadingSpinner;

	public void ValidateCode(string code)
	{
	}

	private void ValidationComplete()
	{
	}
}
