/*
 * Guides the player to select the teleporter. It enables input, scrolls the camera to the entity,
 * shows a notification over it and unlocks the grid so the entity can be touched. When the camera
 * stops, the banner opens and a coroutine polls each frame until the teleporter is selected. It
 * then disables leaving the teleporter menu, removes the notification and advances.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TutorialTeleporterSelect : TutorialBase
{
	private UIGameEntity teleporter;

	public override void Init()
	{
		base.Init();

		notifications = new List<GameObject>();
		CameraScroller camera = Camera.main.GetComponent<CameraScroller>();
		teleporter = FindUIGameEntity(data.TutorialEntityStatic[0]);
		// If no matching entity is found, none of this setup runs.
		if (teleporter != null)
		{
			InputManager.Enabled = true;
			camera.CameraMovementEnded += cameraScroller_CameraMovementEnded;
			camera.FocusOn(teleporter.transform.position + teleporter.CameraCenterOffset,
				camera.CurrentZoom, 1.3f);
			ActivateNotification(UIManager.Instance.hud.notificationIconRoot, teleporter, 
				new Vector2(teleporter.NotificationOffset.x, teleporter.NotificationOffset.y), true, 
				NotificationDirection.DIRECTION_DOWN);
			UnlockGrid();
			teleporter.AllowTouch = true;
		}
	}

	private void cameraScroller_CameraMovementEnded()
	{
		// Unsubscribing first keeps later camera moves from reopening the banner or starting a
		// second poll.
		Camera.main.GetComponent<CameraScroller>().CameraMovementEnded -= cameraScroller_CameraMovementEnded;
		menu.OpenBannerWindow();
		StartCoroutine(WaitForTeleportSelect());
	}
	
	private IEnumerator WaitForTeleportSelect()
	{
		while (!teleporter.IsSelected)
		{
			yield return null;
		}

		EnableMenuExit(UIManager.Instance.TopMenu().GetComponent<TeleporterMenuScript>(), teleporter, false);
		DestroyNotification();
		CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
	}
}
