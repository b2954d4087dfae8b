using System.Collections.Generic;
using Game;
using Game.Shared.Command;
using UnityEngine;

/// <summary>
/// Holds the reward and loading widgets of the referral validation screen.
/// </summary>
public class ReferralValidationContentScript : MonoBehaviour
{
	public GameObject rewardEntryPrefab;

	public UIPanel rewardPanel;

	public GameObject loadingSpinner;

	private string code;

	/// <summary>
	/// Asks the server what the code gives, at once; the spinner runs until its answer
	/// (ResponseRedemptionCodeCheck) arrives.
	/// </summary>
	public void ValidateCode(string code)
	{
		this.code = code;
		ServerRedemptionCodeCheck command = GameServerState.Instance.checkRedemptionCode(code);
		GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
		if (!GameServerState.Instance.isValidCommand(command)) {
			ValidationComplete(null);
			return;
		}
		loadingSpinner.SetActive(true);
		GameServerState.Instance.CodeEntryResponseReceived += ValidationComplete;
		GameServerState.Instance.commandExecute(command);
		GameServerState.Instance.internalForceCommandsNow();
	}

	/// <summary>
	/// A code that gives nothing is refused and the menu closes; otherwise its rewards are listed
	/// and the code is redeemed.
	/// </summary>
	private void ValidationComplete(List<InventoryEntity> rewards)
	{
		GameServerState.Instance.CodeEntryResponseReceived -= ValidationComplete;
		loadingSpinner.SetActive(false);
		if (rewards == null || rewards.Count == 0) {
			UIManager.Instance.PopMenu();
			UIManager.Instance.DisplayNotification("ERROR_" + ServerCommand.ValidationCode.UNKNOWN_FAILURE);
			return;
		}
		foreach (InventoryEntity reward in rewards) {
			GameObject entry = NGUITools.AddChild(rewardPanel.gameObject, rewardEntryPrefab);
			entry.GetComponentInChildren<UI2DSprite>().load(reward.getStaticData().IconRef);
			entry.GetComponentInChildren<UILabel>().text = "+" + reward.getCount().ToString("N0");
		}
		ServerRedemptionCode redeem = GameServerState.Instance.submitRedemptionCode(code);
		GameServerState.Instance.applyOffer(redeem, GameServerState.Instance.findBestOffer(redeem, false));
		if (GameServerState.Instance.isValidCommand(redeem)) {
			GameServerState.Instance.commandExecute(redeem);
		}
	}
}
