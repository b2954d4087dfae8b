/*
 * Shows a waiting panel for an airship and polls it every frame while visible. It raises
 * OnNewBoatOrderReceived while the airship has an active order, and otherwise raises
 * OnNewBoatDocking while the first queued crafting item is the docking recipe.
 */
using UnityEngine;

public class SkyboatReceivingOrderWidget : MonoBehaviour
{
	public UIWidget content;

	public delegate void OnNewBoatOrderReceivedDelegate();
	public event OnNewBoatOrderReceivedDelegate OnNewBoatOrderReceived;
	public delegate void OnNewBoatDockingDelegate();
	public event OnNewBoatDockingDelegate OnNewBoatDocking;

	private UIAirship airship;

	public void Display(UIAirship airship)
	{
		this.airship = airship;
		content.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.airship = null;
		content.gameObject.SetActive(false);
	}

	void Update()
	{
		if(airship != null && content.gameObject.activeInHierarchy)
		{
			// With an active order but no subscriber, control falls through to the docking check.
			if(airship.HasActiveOrder() && OnNewBoatOrderReceived != null)
			{
				OnNewBoatOrderReceived();
			}
			else
			{
				Game.CraftingProgress progress;
				bool isQueued = Game.GameServerState.Instance.craftingProgress(airship.InstanceItem, out progress);

				if(progress.queued > 0 && Game.GameServerState.Instance.getStaticData().getItemByID(progress.queuedItems[0]) == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking())
				{
					if(OnNewBoatDocking != null)
					{
						OnNewBoatDocking();
					}
				}
			}
		}
	}
}
