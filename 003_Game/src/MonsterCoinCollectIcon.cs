/*
 * Shows a coin-collect icon on a monster only when all three hold: the grid picks this entity for
 * coin collection of its static type, the toggle allows it, and the last code from the monster's
 * coin-status event was SUCCESS.
 */
using UnityEngine;
using Game.Shared.Command;

public class MonsterCoinCollectIcon : NotificationIcon 
{
    private ServerCommand.ValidationCode lastCommandValidation;

	public override void Init (UIGameEntity entity)
    {
		// Starting as a failure keeps the icon hidden until a coin-status event reports SUCCESS.
		lastCommandValidation = Game.Shared.Command.ServerCommand.ValidationCode.UNKNOWN_FAILURE;
        base.Init(entity);
		
        if(entity is UIMonster)
        {
            (entity as UIMonster).MonsterCoinStatusUpdated += MonsterCoinCollectIcon_MonsterCoinStatusUpdated;
            SetSprite(alphaSprite);
        }
    }

    private void MonsterCoinCollectIcon_MonsterCoinStatusUpdated(ServerCommand.ValidationCode commandValidation)
    {
        // The code is cached so later status checks can reuse it without a new event.
        lastCommandValidation = commandValidation;
        UpdateStatus();
    }
	
	protected override void UpdateStatus ()
    {
		spriteRenderer.enabled = 
            entity.InstanceItem == entity.Grid.GetEntityForCoinCollection(entity.EntityStatic) &&
            ToggleEnabled() &&
            lastCommandValidation == ServerCommand.ValidationCode.SUCCESS;
	}
	
	public override void OnDestroy ()
	{
		base.OnDestroy ();
        if(entity is UIMonster)
        {
            (entity as UIMonster).MonsterCoinStatusUpdated -= MonsterCoinCollectIcon_MonsterCoinStatusUpdated;
        }
	}
}
