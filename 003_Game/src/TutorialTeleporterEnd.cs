/*
 * Finishes the teleporter tutorial by opening a banner. When the banner closes, it re-enables
 * leaving the teleporter menu, turns camera scrolling back on, deselects the teleporter entity and
 * advances the step.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TutorialTeleporterEnd : TutorialBase
{
	private UIGameEntity teleporter;
	
	public override void Init()
	{
		base.Init();

		menu.OpenBannerWindow();
		List<WorldEntity> worldEntity = FindWorldEntity(data.TutorialEntityStatic[0]);
		teleporter = null;
		if (worldEntity.Count > 0)
		{
			teleporter = islandGrid.IslandEntityMap[worldEntity[0].getInstanceId()];
		}
	}
	
	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		base.menu_BannerTweenComplete(bannerOpen);
		if (!bannerOpen)
		{
			// The teleporter is looked up again into a local variable that shadows the field set
			// in Init.
			List<WorldEntity> worldEntity = FindWorldEntity(data.TutorialEntityStatic[0]);
			UIGameEntity teleporter = null;
			if (worldEntity.Count > 0)
			{
				teleporter = islandGrid.IslandEntityMap[worldEntity[0].getInstanceId()];
			}

			EnableMenuExit(UIManager.Instance.TopMenu().GetComponent<TeleporterMenuScript>(), teleporter, true);
			Camera.main.GetComponent<CameraScroller>().enabled = true;
			teleporter.Deselect();
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}

	protected override void menu_BannerTextComplete()
	{
		base.menu_BannerTextComplete();
		menu.EnableBannerNextButton(true);
	}
}
