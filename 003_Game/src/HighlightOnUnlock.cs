using UnityEngine;

/// <summary>
/// When placed on a UIGameEntity, will focus the camera on the item when the player
/// has unlocked the item via leveling up.
/// </summary>
public class HighlightOnUnlock : MonoBehaviour
{
	UIGameEntity target;
	public GameObject particleEffect;
	public AudioClip sfx;

	void Start () {
		target = GetComponent<UIGameEntity>();
		// Items the player's level already unlocks need no highlight, so the component removes
		// itself.
		if(Game.GameServerState.Instance.getActivePlayer().getLevel() >= target.InstanceItem.getStaticData().getLevel())
		{
			Destroy(this);
		}
		// This line runs even after Destroy(this), because Destroy takes effect later; OnDestroy
		// then unsubscribes.
		UIManager.Instance.hud.PlayerLevelUp += PlayerLeveledUp;
	}

	void OnDestroy()
	{
		if(UIManager.Instance != null && UIManager.Instance.hud != null)
		{
			UIManager.Instance.hud.PlayerLevelUp -= PlayerLeveledUp;
		}
	}

	void PlayerLeveledUp (int level)
	{
		// Reacts only to the exact level that unlocks this item.
		if(level != target.InstanceItem.getStaticData().getLevel())
		{
			// we only care when the player has leveled up so this specific item is unlocked
			return;
		}

		UIManager.Instance.hud.PlayerLevelUp -= PlayerLeveledUp;

		CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
		cameraScroller.CameraMovementEnded += CameraScroller_CameraMovementEnded;
		// Aims at half the item's static height above its base.
		cameraScroller.FocusOn(target, new Vector2(0, target.InstanceItem.getStaticHeight() / 2f), 0.4f, 1.75f);
	}

	void CameraScroller_CameraMovementEnded ()
	{
		CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
		cameraScroller.CameraMovementEnded -= CameraScroller_CameraMovementEnded;

		// restore idle state which stages in disabled food items after focus camera
		if(target is UIStructure)
		{
			UIStructure s = target as UIStructure;
			s.UpdateActiveAnimation();
		}
		// show effect - unity built in particle system
		if(particleEffect != null)
		{
			GameObject effect = GameObject.Instantiate(particleEffect) as GameObject;
			effect.transform.parent = target.transform;
			// The effect spawns at the entity's notification offset, in the entity's local space.
			effect.transform.localPosition = new Vector3(target.NotificationOffset.x, target.NotificationOffset.y, 0);
		}
		// play unlock sfx
		if(sfx != null)
		{
			AudioManager.PlaySound(sfx);
		}
	}
}
