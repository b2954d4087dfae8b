/*
 * Switches a monster's icon between requirementsMetIcon and the default alphaSprite, depending on
 * whether the monster's current order would pass validation. UpdateStatus builds an order-complete
 * command, applies the best offer and validates it without executing it. Status is rechecked at
 * Init, on the monster's order-update event, and when a HUD inventory change includes an item the
 * monster wants.
 */
using UnityEngine;
using Game;
using Game.Shared.Command;

public class MonsterBonusIcon : NotificationIcon
{
	public AlphaSprite requirementsMetIcon;
    private UIMonster monster;
    
    public override void Init(UIGameEntity entity)
    {
        base.Init(entity);
		
        if(entity is UIMonster)
        {
            monster = entity as UIMonster;

            UIManager.Instance.hud.ItemQuantityModified += hud_ItemQuantityModified;
            monster.MonsterOrderUpdated += UpdateStatus;
            UpdateStatus();
			
			// Mirrors the sprite to match the way the entity faces.
			spriteRenderer.flipX = entity.Flipped;
        }
    }
	
	public override void OnDestroy ()
	{
		base.OnDestroy ();
		// The UI manager or its HUD may already be gone during teardown, so the unsubscribe is
		// guarded.
		if(UIManager.Instance != null && UIManager.Instance.hud != null)
		{
            UIManager.Instance.hud.ItemQuantityModified -= hud_ItemQuantityModified;
		}
		// monster stays null when Init received an entity that was not a UIMonster.
		if(monster != null)
		{
			monster.MonsterOrderUpdated -= UpdateStatus;
		}
	}

    private void hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
    {
        for(int index = 0; index < args.inventoryEntities.Length; index++)
        {
            if(monster.DoesMonsterWant(args.inventoryEntities[index].getStaticData()))
            {
                UpdateStatus();
                // One recheck covers every changed item, so the loop stops at the first wanted
                // item.
                break;
            }
        }
    }
	
	protected override void UpdateStatus ()
	{
        GameOrderComplete command = GameServerState.Instance.orderComplete(monster.InstanceItem);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode validateStatus = GameServerState.Instance.commandValidate(command);
		
		if(validateStatus == ServerCommand.ValidationCode.SUCCESS)
        {
            SetSprite(requirementsMetIcon);
		}
        else
        {
            SetSprite(alphaSprite);
        }
	}
}
