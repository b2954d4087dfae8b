using UnityEngine;
using System.Collections;
using Game;
using Game.Shared.Command;
using System.Collections.Generic;

/// <summary>
/// Shows when a crafting structure has output that can be collected.
/// </summary>
public class CraftingNotificationIcon : NotificationIcon
{
	//since we only want to enable the notificaiton icon when we have something to collect, not just be "finished"
    //we need to put in extra logic to turn it off when our inventory space is full
    public bool hideOnInventoryFull;
    private UIStructure structure;

	public override void Init (UIGameEntity entity)
    {
        base.Init (entity);
		
        if(entity is UIStructure)
        {
            structure = entity as UIStructure;
            // Completion and collection both change whether the collect command validates.
            structure.OnCraftingComplete += structure_OnCraftingComplete;
            structure.OnCraftCollect += structure_OnCraftingCollect;

            //we need to watch the hud for inventory space stuff
            if(hideOnInventoryFull)
            {
                // Only needed when full inventory hides the icon, since then space changes alter
                // visibility.
                UIManager.Instance.hud.ItemQuantityModified += hud_ItemQuantityModified;
            }
			
			UpdateStatus();
			SetSprite(alphaSprite);
        }
    }
	
	public override void OnDestroy ()
	{
		base.OnDestroy();

        if(structure != null)
        {
            structure.OnCraftingComplete -= structure_OnCraftingComplete;
            structure.OnCraftCollect -= structure_OnCraftingCollect;
            // UIManager can already be gone on teardown, so it is checked before unsubscribing.
            if (hideOnInventoryFull && UIManager.Instance != null)
            { 
                UIManager.Instance.hud.ItemQuantityModified -= hud_ItemQuantityModified;
            }
        }
	}
	
	private void structure_OnCraftingComplete (UIStructure structure, EntityStatic entity)
    {
		UpdateStatus();
    }
    private void structure_OnCraftingCollect(UIStructure structure, IList<InventoryEntity> entities)
    {
		UpdateStatus();
    }
	
	protected override void UpdateStatus()
	{
        // The collect command is only built and validated, never executed, so checking changes no
        // game state.
        GameCraftQueueCollect command = GameServerState.Instance.craftQueueCollect(structure.InstanceItem);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode validateStatus = GameServerState.Instance.commandValidate(command);

        //we should only be showing this icon if there is something to collect and our inventory space is not full.
        //since GameServerState has no notion of inventory space, we will do some checks against the quantities 
        //and show the icon if we have something to collect but at we dont have inventory space for it.

        //don't show if not enabled by toggling
        //don't show during normal collect error
        //but always show for egg tween
        spriteRenderer.enabled = ToggleEnabled() &&
            (validateStatus == ServerCommand.ValidationCode.SUCCESS ||
                (structure is UIHatchery && validateStatus == ServerCommand.ValidationCode.INSUFFICIENT_BEDS) ||
                    (!hideOnInventoryFull && 
                    validateStatus ==
                    Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE));
    }

    private void hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
    {
        UpdateStatus();
    }
}
