/*
 * Shows the time left until a set server time, updating every frame, and hides itself once that
 * time is no longer valid.
 */
using UnityEngine;
using UnityCommon.Util;
using Game;
using Game.Shared;

public class OfferExpiryTimer : MonoBehaviour
{
	public UILabel timerLabel;
	private ServerTime expiresAt;

	public void SetExpiryTime(ServerTime expiresAt)
	{
		this.expiresAt = expiresAt;
	}

	void Update()
	{
		if (expiresAt.isValid())
		{
			timerLabel.text = Utils.FormatTimeHours(GameServerState.Instance.getTime().elapsedSeconds(expiresAt));
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
