/*
 * Introduces teleporting a monster. It finds the teleporter entity on the island grid and the
 * monster list of the teleporter menu. It then picks the first active monster entry, locks its
 * dragging, and puts that monster's name into the banner text. The banner's next button is enabled
 * when its text finishes, and closing the banner advances the tutorial.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using UnityCommon.Singleton;
using UnityEngine;

public class TutorialTeleportMonster : TutorialBase
{
	private TeleportMonsterList monsterList;
	private UIGameEntity teleporter;
	private TeleporterMenuScript teleportMenu;
	private TeleportMonsterEntry enabledMonsterEntry;
	private Coroutine demonstrationCoroutine;
	
	public override void Init()
	{
		base.Init();
		
		// Only the first static entity in the tutorial data is looked up; with no match the
		// teleporter stays null.
		List<WorldEntity> worldEntity = FindWorldEntity(data.TutorialEntityStatic[0]);
		teleporter = null;
		if (worldEntity.Count > 0)
		{
			teleporter = islandGrid.IslandEntityMap[worldEntity[0].getInstanceId()];
		}
		
		if (UIManager.Instance.TopMenu() != null && UIManager.Instance.TopMenu().GetComponent<TeleporterMenuScript>() != null)
		{
			teleportMenu = UIManager.Instance.TopMenu().GetComponent<TeleporterMenuScript>();
			monsterList = teleportMenu.monsterList;
		}

		enabledMonsterEntry = FindMonsterToTeleport();
		enabledMonsterEntry.draggable.Locked = true;
		// The braces do not form a valid quantifier, so .NET matches them literally.
		Regex rgx = new Regex("{MONSTER_NAME}");
		// The banner is localized first and the placeholder replaced afterwards, so data.Banner
		// ends up holding the localized text with the displayed monster name.
		data.Banner = rgx.Replace(SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(data.Banner), enabledMonsterEntry.monsterName.text);
		menu.OpenBannerWindow();
	}
	
	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		base.menu_BannerTweenComplete(bannerOpen);
		if (!bannerOpen)
		{
			CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
		}
	}
	
	protected override void menu_BannerTextComplete()
	{
		base.menu_BannerTextComplete();
		menu.EnableBannerNextButton(true);
	}
	
	private TeleportMonsterEntry FindMonsterToTeleport()
	{
		// Walks the grid children in order, skips any without the entry component, and returns the
		// first entry whose Active is true, or null if none is.
		for (int i = 0; i < monsterList.grid.GetChildList().Count; i++)
		{
			TeleportMonsterEntry monsterEntry = monsterList.grid.GetChild(i).GetComponent<TeleportMonsterEntry>();
			if (monsterEntry == null)
			{
				continue;
			}
			
			if (monsterEntry.Active == true)
			{
				return monsterEntry;
			}
		}
		return null;
	}
}
