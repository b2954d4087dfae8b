/*
 * Opens the teleporter tutorial with a popup while the context bar, goals button, sale sticker
 * touch and grid are locked; closing the popup refocuses the camera and advances the step.
 */
using Game;
using UnityEngine;

public class TutorialTeleporterIntro : TutorialBase
{
	public override void Init()
	{
		base.Init();
		
		// disable non-relevant controls
		UIManager.Instance.hud.contextbar_.Disable();
		UIManager.Instance.hud.HideGoalsButton();
		UIManager.Instance.hud.saleSticker.allowTouch = false;
		LockGrid();
		menu.OpenPopupWindow();
	}

	protected override void menu_PopupTweenComplete(bool popupOpen)
	{
		if (!popupOpen)
		{
			Camera.main.GetComponent<CameraScroller>().FocusOnDefault(0.5f, 1.5f);
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}
}
