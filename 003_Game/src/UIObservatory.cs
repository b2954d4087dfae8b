/*
 * Shows a notification on the observatory when the daily spin is due or spin items remain in the
 * inventory, and picks the active or idle animation by whether that notification exists. Gaze
 * moves the camera to the structure, disables part of the HUD and loads the zodiac charts.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Game;

public class UIObservatory : UIStructure
{
	[ShowInInspector]
	public GameObject notificationPrefab;
	[ShowInInspector]
	public GameObject dailySpinNotificationPrefab;

	public override GameObject CreateNotificationObject()
	{
		NotificationIcon existingIcon = UIManager.Instance.hud.GetNotificationIconForEntity(this);
		if (existingIcon != null)
		{
			return existingIcon.gameObject;
		}

		// The spin is due once the server time passes the player's next daily spin time.
		bool isSpinnerAvailable = GameServerState.Instance.getTime().isAfter(GameServerState.Instance.getActivePlayer().getNextDailySpin());
		EntityStatic spinnerSpin = GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin();
		long spinsAvailable = GameServerState.Instance.getPlayerInventory().count(spinnerSpin.getDatabaseID());
		if (spinsAvailable > 0 || isSpinnerAvailable)
		{
			// When the daily spin is due, its icon wins over the generic one, even if spins are
			// also held.
			GameObject ret = Instantiate(isSpinnerAvailable ? dailySpinNotificationPrefab : notificationPrefab) as GameObject;
			notificationIcon = ret;
			existingIcon = ret.GetComponent<NotificationIcon>();
			existingIcon.Init(this);
			ReparentNotifiation(ret);

			RegisterNotification(existingIcon);

			UpdateActiveAnimation();
			return ret;
		}

		return null;
	}

	public override void UpdateActiveAnimation(System.Action callback = null)
	{
		// Uses the active animation only while a notification icon exists; both animations are
		// chosen by the instance level.
		if (activeAnim != null && notificationIcon != null)
		{
			SetAnimation(activeAnim.GetAnimation(InstanceItem.getLevel()), null);
		}
		else if (idleAnim != null)
		{
			SetAnimation(idleAnim.GetAnimation(InstanceItem.getLevel()), null);
		}
	}

	protected override void UpdateResultSlotContent()
	{
	}

	public void Gaze()
	{
		// Needs a main camera carrying a CameraScroller; it zooms to minZoom while the context bar
		// and zodiac-toggled HUD parts are hidden.
		if (Camera.main != null)
		{
			UIManager.Instance.hud.contextbar_.Hide();
			CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
			cameraScroller.FocusOn(base.transform.position + this.CameraCenterOffset, cameraScroller.minZoom, 3.0f);
			UIManager.Instance.hud.SetHUDComponentsEnabled(false, UIManager.Instance.hud.zodiacHUDTogglable);
			GameStateManager.Instance.LoadZodiacCharts();
		}
	}
}
