/*
 * Mirrors one queue slot: it shows the slot's item icon and localized name, and each frame copies
 * the slot's Completion into the fill sprite.
 */
using UnityEngine;

public class MainQueueTimerScript : MonoBehaviour {

	public UI2DSprite itemSprite;

	public UILabel itemLabel;

	public UI2DSprite fillTexture;

	private QueueSlotScript activeQueueSlot;
	public QueueSlotScript ActiveQueueSlot { get { return activeQueueSlot; } }

	void Update () {
		if (activeQueueSlot != null) {
			fillTexture.fillAmount = activeQueueSlot.Completion;
		}
	}

	/// <summary>
	/// Until this is first called, Update does nothing because activeQueueSlot is null.
	/// </summary>
	public void DisplayQueueSlot (QueueSlotScript queueSlot) {
		activeQueueSlot = queueSlot;
		Game.EntityStatic entityStatic = activeQueueSlot.EntityStatic;
		itemSprite.load(entityStatic.IconRef);
		itemLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(entityStatic.getName());
	}
}
