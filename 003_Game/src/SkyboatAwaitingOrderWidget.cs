/*
 * Shows a countdown for an airship's pending crafting job once DisplayForAirship has stored the
 * airship and shown the content. Each frame, Update works out the seconds left and either writes
 * them to the timer or raises OnSkyboatArrived.
 */
using UnityEngine;

public class SkyboatAwaitingOrderWidget : MonoBehaviour
{
	public UnityEngine.GameObject content;
	public UILabel timer;

	private UIAirship airship;

	public delegate void OnSkyboatArrivedDelegate();
	public event OnSkyboatArrivedDelegate OnSkyboatArrived;
	
	public void DisplayForAirship(UIAirship airship)
	{
		this.airship = airship;
		content.gameObject.SetActive(true);
	}
	
	public void Hide() { content.SetActive(false); }

	void Update()
	{
		if (this.airship != null && content.activeSelf)
		{
			Game.CraftingProgress craftingProgress;
			bool found = Game.GameServerState.Instance.craftingProgress(airship.InstanceItem, out craftingProgress);

			// The end time is currentStart plus currentRequired scaled by 1000, and the elapsed
			// seconds from now to that end give the time left; a positive result means time
			// remains.
			long totalSeconds = Game.GameServerState.Instance.getTime().elapsedSeconds( new Game.Shared.ServerTime(craftingProgress.currentStart.getLong() + craftingProgress.currentRequired * 1000) );

			// Once time runs out, the event fires on every frame while the content stays visible.
			// With no subscriber, the timer keeps showing the non-positive value.
			if ( totalSeconds <= 0 && OnSkyboatArrived != null )
			{
				OnSkyboatArrived();
			}
			else
			{
				this.timer.text = UnityCommon.Util.Utils.FormatTimeHours(totalSeconds);
			}
		}
	}
}
