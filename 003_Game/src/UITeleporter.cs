/*
 * Grid structure whose crafting queue drives a teleport. While nothing is queued, selecting it
 * opens the teleporter menu. While something is queued, it instead shows a monster preview widget
 * under the HUD's world-element root, built from the pending teleport result. Tick hides that
 * preview once the queue completes. Deselect hides it, and CollectRewards destroys it. Collecting
 * also clears the player's crystals and fetches the teleport result. It then loads the transition
 * prefab, and the transition sends the resulting monster to the result's island. Player input
 * stays disabled from the start of that load until its callback runs.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Game;
public class UITeleporter : UIStructure
{
	[ShowInInspector]
	public GameObject teleportMonsterDisplayPrefab;

	[ShowInInspector]
	public GameObject craftingCompleteNotificationPrefab;

	[ShowInInspector]
	public PrefabRef teleportTransitionPrefabRef;

	private MonsterDisplayWidget teleporterMonsterDisplay;

	// map request to prefab for loading/transition
	private DLC.GlobalLookupManager.ObjLoadRequestManager<GameObject> requestManager = new DLC.GlobalLookupManager.ObjLoadRequestManager<GameObject>();

	#region Menu section

    protected override void CollectRewards()
    {
			// Make sure the hud monster display is destroyed
			if (teleporterMonsterDisplay != null)
			{
				NGUITools.Destroy(teleporterMonsterDisplay.gameObject);
			}

            // Remove all the crystals
            GameServerState.Instance.getPlayerHiddenObjectState().RemoveAllCrystals();

            // Get the results of the teleport 
            Game.Shared.TeleportResults results = GameServerState.Instance.resultsTeleportCollect((Game.Structure)InstanceItem);

            // Grab the teleport animation
			GameStateManager.Instance.SetInputEnabled(false);
			// Any earlier pending transition load is cancelled before the new one starts.
			requestManager.cancelRequest ();
			requestManager.startRequest(this, teleportTransitionPrefabRef, delegate(DLC.ObjectRef<GameObject> objRef, GameObject result) {
				// Input is re-enabled before the destroyed check, so it comes back even if this
				// structure was destroyed while loading.
				GameStateManager.Instance.SetInputEnabled(true);
				// Unity's overloaded equality reports a destroyed component as null.
				if(this == null){
					return;
				}
				GameObject teleportTransition = GameObject.Instantiate(result);
				// The transition is parented under the UI manager, with its local position set to
				// z 1 and its scale and rotation reset.
				teleportTransition.transform.parent = UIManager.Instance.transform;
				teleportTransition.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);
				teleportTransition.transform.localScale = Vector3.one;
				teleportTransition.transform.localRotation = Quaternion.identity;
				teleportTransition.GetComponent<TeleporterTransition>().TransitionToIsland((Game.Structure)InstanceItem, (Game.Monster)results.monster, results.islandId);
			});
    }

	public override GameObject CreateNotificationObject()
	{
		NotificationIcon foundIcon = UIManager.Instance.hud.GetNotificationIconForEntity(this);

		if (foundIcon != null)
		{
			return foundIcon.gameObject;
		}

		GameObject notificationObject = Instantiate(craftingCompleteNotificationPrefab);

		foundIcon = notificationObject.GetComponent<NotificationIcon>();
		foundIcon.Init(this);
		ReparentNotifiation(notificationObject);
		
		RegisterNotification(foundIcon);

		return notificationObject;
	}
	
	protected override void DisplayMenu()
	{
		Game.CraftingProgress progress = new Game.CraftingProgress();
		bool queued = GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);
		
		if (progress.queued == 0) {
			// A new menu is pushed only when the active one is missing or is not a teleporter
			// menu, so repeated selection does not stack menus.
			if (activeMenu == null || activeMenu.GetComponent<TeleporterMenuScript>() == null)
			{
				activeMenu = UIManager.Instance.PushMenu("menu_teleporter", null);
				MenuScript menuScript = activeMenu.GetComponent<MenuScript>();
				menuScript.target = this;
				menuScript.Init();
			}
		}
		else
		{
			if (teleporterMonsterDisplay == null) {
				// The preview is created once and reused until CollectRewards destroys it.
				// Deselect only hides it.
				teleporterMonsterDisplay = NGUITools.AddChild(UIManager.Instance.hud.UIWorldElementRoot, teleportMonsterDisplayPrefab).GetComponent<MonsterDisplayWidget>();
				Game.Shared.TeleportResults results = Game.GameServerState.Instance.resultsTeleportCollect(InstanceItem as Game.Structure);
				teleporterMonsterDisplay.Init (this, results.monster.getStaticData ());
			}
		}
	}
	
	public override void Deselect()
	{
		base.Deselect();
		if (this.teleporterMonsterDisplay != null) {
			this.teleporterMonsterDisplay.Hide();
		}
	}
	
	#endregion
	
	protected override Game.ContextStatic SelectedContext ()
	{
		Game.CraftingProgress progress = new Game.CraftingProgress();
		bool queued = GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);
		// Selected context while the queue is empty, otherwise active context.
		return progress.queued == 0 ? selectedContext : activeContext;
	}

	#region monobehaviour

	public override void Tick()
	{
		base.Tick ();

		if (teleporterMonsterDisplay != null) {
			Game.CraftingProgress progress = new Game.CraftingProgress();
            bool queued = Game.GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);
			// Hides the preview once craftingProgress reports a queue and every queued item is
			// complete.
			if (queued && progress.queued == progress.complete) 
  			{
				teleporterMonsterDisplay.Hide();
			}
  		}
	}

	#endregion
}
