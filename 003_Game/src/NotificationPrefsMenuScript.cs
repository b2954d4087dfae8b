/*
 * Builds one toggle per notification preference key, each set from the player's stored value for
 * that key, and disables the HUD context bar until Pop. A touch passing through the camera
 * scroller closes the menu.
 */
using UnityEngine;
using UnityCommon;
using Options;
using Game;

public class NotificationPrefsMenuScript : MenuScript
{
	public GameObject notificationPrefTogglePrefab;
	public UIGrid grid;

	public override void Init()
	{
		base.Init();
		UIManager.Instance.hud.contextbar_.Disable();
		// Clears toggles from an earlier Init; the loop ends because NGUITools.Destroy detaches
		// the child at once, so childCount drops.
		while (grid.transform.childCount > 0)
			NGUITools.Destroy (grid.transform.GetChild (0).gameObject);

		string[] keys = PlayerOptions.NotificationPreferences.GetKeys ();
		foreach (var key in keys)
		{
			GameObject prefToggle = NGUITools.AddChild(grid.gameObject, notificationPrefTogglePrefab);
			prefToggle.GetComponent<NotificationPrefToggle> ().Init (key, GameServerState.Instance.getPlayerOptions().GetNotificationPreferences ().GetPref (key));
		}
		grid.Reposition ();
	}

	public override void Pop()
	{
		base.Pop();
		UIManager.Instance.hud.contextbar_.Enable();
	}

	protected override void cameraScroller_TouchPassed()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);
	}
}
