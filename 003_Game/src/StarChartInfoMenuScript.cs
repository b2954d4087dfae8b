/*
 * Info menu that only runs the base setup and scales itself to the screen.
 */
using UnityEngine;
using Game;

public class StarChartInfoMenuScript : MenuScript
{
	public override void Init()
	{
		base.Init();
		
		ScaleToScreen();
	}
}
