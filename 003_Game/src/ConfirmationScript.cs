/*
 * Base yes/no dialog. Confirm or Cancel records the answer and closes the dialog. Pop then sends
 * that answer to the event subscribers and the callback.
 */
using UnityEngine;

using Game;
using System;

public class ConfirmationScript : MenuScript {

	public class ConfirmationEventArgs : EventArgs
	{
		public bool confirmed;
	}

	public delegate void ConfirmationSubmittedDelegate(ConfirmationScript sender, ConfirmationEventArgs args);
	
	public UILabel confirmationText_;

	protected ConfirmationEventArgs args;
	public event ConfirmationSubmittedDelegate ConfirmationSubmitted;
	protected Action<bool> callback;

	public override void Init()
	{ 
		ScaleToScreen();
		base.Init();
		
		// A new args object sets confirmed back to false, so closing without Confirm counts as a
		// refusal.
		args = new ConfirmationEventArgs();
	}
	
	public void Init(string confirmationText) {
		Init();
		confirmationText_.text = confirmationText;
	}
	
	public override void Pop(){
		base.Pop();

		if (ConfirmationSubmitted != null)
		{
			ConfirmationSubmitted(this, args);
		}
		// Clearing the event after raising it means each subscriber is notified at most once per
		// dialog.
		ConfirmationSubmitted = null;

		if (callback != null)
		{
			callback(args.confirmed);
		}

		TransitionComplete();
	}

	public void SetText(string text)
	{
		confirmationText_.text = text;
	}

	public void SetCallback(Action<bool> callback)
	{
		this.callback = callback;
	}
	
	public void Confirm(){
		args.confirmed = true;
		GameServerState.SendMetricEvent("buy_missing_dismiss", "result", "1");
		UIManager.Instance.PopSpecificMenu(gameObject);
	}
	public void Cancel(){
		args.confirmed = false;
		GameServerState.SendMetricEvent("buy_missing_dismiss", "result", "0");
		UIManager.Instance.PopSpecificMenu(gameObject);
	}

	public override void AndroidBackPressed()
	{
		// The Android back button is handled as Cancel, so the metric records a 0 and the callback
		// receives false.
		Cancel();
	}
	
}
