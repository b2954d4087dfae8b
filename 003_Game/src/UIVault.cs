/*
 * Vault structure. When it is selected, it plays the open animation for its level (but only if no
 * menu is already active), pushes "menu_vault", and plays the idle animation again when that menu
 * pops. Tick collects rewards automatically once a completed recipe includes the structure-upgrade
 * reward. The upgrade text shows the vault limit at the current and next level.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Game;

public class UIVault : UIStructure
{
	[ShowInInspector]
	public LevelAnimation openAnim;

	public override UIStructure.StructureType StructType
	{
		get { return UIStructure.StructureType.Vault; }
	}

	#region Menu section
	protected override void DisplayMenu()
	{
		if (openAnim != null && activeMenu == null)
		{
			// The callback sets CurrentTime to -999999 on the anim renderer.
			SetAnimation(openAnim.GetAnimation(InstanceItem.getLevel()), delegate () {GetAnimRenderer().CurrentTime = -999999;});
		}

		activeMenu = UIManager.Instance.PushMenu("menu_vault", null);
        MenuScript menuScript = activeMenu.GetComponent<MenuScript>();
		menuScript.target = this;
		menuScript.Init();
		// The handler is added to each newly pushed menu script.
		menuScript.PopEvent += menuScript_PopEvent;
		activeMenu = menuScript.gameObject;
	}

	void menuScript_PopEvent()
	{
	    if (idleAnim != null)
	    {
            SetAnimation(idleAnim.GetAnimation(InstanceItem.getLevel()), delegate () { GetAnimRenderer().CurrentTime = -999999; });
	    }
	}
	
	#endregion
	
	protected override Game.ContextStatic SelectedContext ()
	{
		Game.CraftingProgress progress = new Game.CraftingProgress();
		bool queued = GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);
		// Selected context while nothing is queued, otherwise active context.
		return progress.queued == 0 ? selectedContext : activeContext;
	}
	
	protected override string GetUpgradeStat()
	{
		Game.Shared.XPTable vaultTable = GameServerState.Instance.getStaticData().getPlayerStaticState().getVaultLimit();
		int currVal = vaultTable.tableInt(InstanceItem.getLevel());
		int nextVal = vaultTable.tableInt(InstanceItem.getLevel() + 1);
		// Example: limits of 50 at level 2 and 75 at level 3 produce "50 -> 75".
		return  currVal + " -> " + nextVal ;
	}
	
	protected override void UpdateCraftingProgress(bool hasQueue, Game.CraftingProgress progress) {
		UpdateResultSlotContent();
	}
	
	#region MonoBehaviour
		
	public override void Tick ()
	{
		base.Tick ();
		Game.CraftingProgress progress = new Game.CraftingProgress();
		bool queued = GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);
		// Only the first queued recipe is checked, and only when at least one item is complete.
		if (progress.complete > 0) {
			Game.RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(progress.queuedItems[0]);
			bool foundUpgradeUnlock = false;
			for (int i = 0; i < recipe.getRewards().Count; i++)
			{
				// One matching reward is enough, so the loop stops at the first match.
				if (recipe.getRewards()[i].getStaticData() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade()) {
					foundUpgradeUnlock = true;
					break;
				}
			}
			if (foundUpgradeUnlock) {
				CollectRewards();
			}
		}
	}

    protected override void CollectRewards()
    {
        base.CollectRewards();
        // After the base collection, the active animation is refreshed to match the new state.
        UpdateActiveAnimation(null);
    }
	
	#endregion
}
