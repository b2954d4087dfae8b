/*
 * Points the player at one island in the teleporter menu. Init reads the island list from the top
 * menu and opens a banner. When the banner finishes opening, the list is scanned for the entry
 * matching partyIsland, every other entry's button is disabled, and a notification points at the
 * match. Selecting that entry removes the notification and advances the tutorial.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TutorialTeleportMonsterIntro : TutorialBase
{
	private TeleportIslandList islandList;
	/// <summary>
	/// Matched against each entry's IslandStatic by database ID.
	/// </summary>
	public IslandStatic partyIsland;

	public override void Init()
	{
		base.Init();
		
		notifications = new List<GameObject>();
		
		if (UIManager.Instance.TopMenu() != null && UIManager.Instance.TopMenu().GetComponent<TeleporterMenuScript>() != null)
		{
			islandList = UIManager.Instance.TopMenu().GetComponent<TeleporterMenuScript>().islandList;
		}
						
		menu.OpenBannerWindow();
	}
	
	protected override void menu_BannerTweenComplete(bool bannerOpen)
	{
		base.menu_BannerTweenComplete(bannerOpen);
		// Runs on the opening tween, so the notification appears while the banner is still shown.
		if (bannerOpen)
		{
			TeleportIslandEntry partyIslandEntry = FindPartyIsland();
			if (partyIslandEntry != null)
			{
				CreateDemo(partyIslandEntry);
			}
		}
	}

	private TeleportIslandEntry FindPartyIsland()
	{
		TeleportIslandEntry entry = null;
		// The scan does not stop at a match, so every non-matching entry gets disabled; if several
		// entries match, the last one is returned.
		for (int i = 0; i < islandList.grid.GetChildList().Count; i++)
		{
			TeleportIslandEntry islandEntry = islandList.grid.GetChild(i).GetComponent<TeleportIslandEntry>();
			if (islandEntry == null)
			{
				continue;
			}
			
			IslandStatic islandStatic = islandEntry.IslandStatic;
			if (islandStatic.getDatabaseID() == partyIsland.getDatabaseID())
			{
				entry = islandEntry;
			}
			else
			{
				islandEntry.GetComponent<UIButton>().isEnabled = false;
			}
		}
		return entry;
	}

	private void CreateDemo(TeleportIslandEntry island)
	{
		UIWidget widget = island.gameObject.GetComponent<UIWidget>();

		ActivateHUDNotification(menu.hudNotificationRoot, island.gameObject, 
			new Vector4(-widget.height * 2.25f, -widget.height * 2.25f, 0, 0), true, 
			NotificationDirection.DIRECTION_RIGHT);
		island.EntrySelected += island_EntrySelected;
	}

	private void island_EntrySelected(TeleportIslandEntry.EntrySelectedArgs args)
	{
		// The selected entry is the one CreateDemo subscribed to, so this removes that handler.
		args.selectedEntry.EntrySelected -= island_EntrySelected;
		DestroyNotification();
		CompleteTutorial(TutorialBase.TutorialCompleteAction.STEP_FORWARD);
	}
}
