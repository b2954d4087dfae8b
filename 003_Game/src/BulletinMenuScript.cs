/*
 * Shows the news bulletin list and hides the HUD context bar while it is open. On close it tries
 * to run free quest event 37 with the best offer found for it, then brings the bar back.
 */
using UnityEngine;

using Game;
using Game.Shared.Command;

public class BulletinMenuScript : MenuScript{
	public BulletinListScript entryList;

	public override void Init()
	{
		ScaleToScreen();

		UIManager.Instance.hud.contextbar_.Hide();

		populateList();

		// Turns the spinner on after populateList, which itself turns the spinner off before
		// starting the list coroutine.
		entryList.loadingSpinner.SetActive(true);
	}

	public override void Pop(){
		base.Pop();

		GameFreeQuestEvent cmd = GameServerState.Instance.freeQuestEvent(37);
		Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(cmd, false);
		GameServerState.Instance.applyOffer(cmd, offer);
			
		// The quest event only runs if validation returns VALID. Otherwise the event is dropped
		// without any message.
		if (GameServerState.Instance.commandValidate(cmd) == ServerCommand.ValidationCode.VALID) {
			GameServerState.Instance.commandExecute(cmd);
		}

		UIManager.Instance.hud.contextbar_.Show();
		TransitionComplete();
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public override void Show()
	{
		gameObject.SetActive(true);
	}

	public void populateList(){
		entryList.loadingSpinner.SetActive(false);
		StartCoroutine (entryList.DisplayNewsList());
	}

	public override void CloseMenu()
	{
		// If the target is still selected, closing deselects it instead of popping this menu
		// directly.
		if (target != null && target.Grid.SelectedEntity == target)
		{
			target.Grid.DeselectEntity();
		}
		else
		{
			UIManager.Instance.PopSpecificMenu(gameObject);
		}
	}
}
