/*
 * Abstract base for a step of the sell flow. Subclasses are initialised with the managing
 * SellItemProcessManager, return their collected values as a string-keyed dictionary, and call
 * UpdatedContinueStatus to tell listeners whether the flow may proceed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SellItemStep : MonoBehaviour 
{
	public class ContinueStatusArgs : EventArgs
	{
		public bool canContinue {get; set; }
	}

	public delegate void ContinueStatusUpdateDelegate ( ContinueStatusArgs args );
	public event ContinueStatusUpdateDelegate ContinueStatusUpdated;

	public void UpdatedContinueStatus ( bool canContinue )
	{
		// With no subscribers, no args object is created and nothing is raised.
		if ( ContinueStatusUpdated != null )
		{
			var args = new ContinueStatusArgs();
			args.canContinue = canContinue;
			ContinueStatusUpdated( args );
		}

	}

	public abstract void Init ( SellItemProcessManager manager );

	public abstract Dictionary< string, object > GatherInfo();
	

}
