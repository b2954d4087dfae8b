/*
 * Asks whether a collected decoration should be placed or stored, and reports the choice through
 * ConfirmationSubmitted with the Place flag set accordingly.
 */
using UnityEngine;
using System;

using Game;

public class CollectDecorationMenu : MenuScript {
	public event ConfirmationSubmittedDelegate ConfirmationSubmitted;

	public class ConfirmationSubmissionArgs : EventArgs {
		public bool Place;
	}

	private void Submit(ConfirmationSubmissionArgs args) {
		// The menu is popped before subscribers are notified of the choice.
		UIManager.Instance.PopMenu();
		if (ConfirmationSubmitted != null) ConfirmationSubmitted(args);
	}

	public override void Pop()
	{
		base.Pop();
		TransitionComplete();
	}

	public delegate void ConfirmationSubmittedDelegate(ConfirmationSubmissionArgs args);

	public  void Init(EntityStatic entityStatic) {
	}

	public void Place() {
		ConfirmationSubmissionArgs args = new ConfirmationSubmissionArgs();
		args.Place = true;
		Submit(args);
	}

	public void Store() {
		ConfirmationSubmissionArgs args = new ConfirmationSubmissionArgs();
		args.Place = false;
		Submit(args);
	}
}
