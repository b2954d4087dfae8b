/*
 * Relays skyboat arrival and departure as C# events; each method raises its event only when a
 * handler is subscribed.
 */
using UnityEngine;

/// <summary>
/// Skyboat event triggers.
/// </summary>
public class SkyboatEventTriggers : MonoBehaviour {

	public delegate void SkyboatArrivedDelegate();
	public delegate void SkyboatDepartedDelegate();
	public event SkyboatArrivedDelegate OnSkyboatArrived;
	public event SkyboatDepartedDelegate OnSkyboatDeparted;

	public void SkyboatArrived()
	{
		if(OnSkyboatArrived != null)
		{
			OnSkyboatArrived();
		}
	}

	public void SkyboatDeparted()
	{
		if(OnSkyboatDeparted != null)
		{
			OnSkyboatDeparted();
		}
	}
}
