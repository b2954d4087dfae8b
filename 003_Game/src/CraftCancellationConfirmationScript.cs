/*
 * Craft-cancel confirmation that shows the item's sprite and closes itself once its queue slot's
 * Completion rises above zero.
 */
using UnityEngine;

public class CraftCancellationConfirmationScript : ConfirmationScript
{
	public UI2DSprite itemSprite;

	public QueueSlotScript QueueSlot { get; set; }

	public override void Init()
	{
		base.Init();
	}

	public void SetItemSprite(AlphaSpriteRef sprite)
	{
		itemSprite.load(sprite);
	}

	private void Update()
	{
		if (QueueSlot != null && QueueSlot.Completion > 0)
		{
			UIManager.Instance.PopSpecificMenu(gameObject);
		}
	}
}
