using UnityEngine;
using Game;
using Game.Shared.Command;

/// <summary>
/// Order ready notification icon.
/// Shows a hand icon when the player is able to complete an order, regardless if the monster
/// is ready to accept the even.
/// To get the actual state of when the player can feed the monster, use the Monster's 
/// MonsterOrderUpdated delegate.
/// This is helpful for sending the player to specific isladns to recieve rewards.
/// </summary>
public class OrderReadyNotificationIcon : NotificationIcon 
{

    /// <summary>
    /// Set only when the entity is a UIMonster; UpdateStatus assumes it is set.
    /// </summary>
    private UIMonster monster;


	public override void Init (UIGameEntity entity)
    {
        base.Init(entity);

        if(entity is UIMonster)
        {

            monster = entity as UIMonster;


            UIManager.Instance.hud.ItemQuantityModified += hud_ItemQuantityModified;
            monster.MonsterOrderUpdated += UpdateStatus;
            UpdateStatus();
            SetSprite(alphaSprite);
        }
    }
	
	public override void OnDestroy ()
	{
		base.OnDestroy ();
		if(UIManager.Instance != null && UIManager.Instance.hud != null)
		{
            UIManager.Instance.hud.ItemQuantityModified -= hud_ItemQuantityModified;
		}
		if(monster != null)
		{
			monster.MonsterOrderUpdated -= UpdateStatus;
		}
	}

    private void hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
    {
        // Each wanted item re-validates; several matches validate several times with the same
        // result.
        for (int index = 0; index < args.inventoryEntities.Length; index++)
        {
            if (monster.DoesMonsterWant(args.inventoryEntities[index].getStaticData()))
            {
                UpdateStatus();
            }
        }
    }
	
	protected override void UpdateStatus ()
	{
        GameOrderComplete command = GameServerState.Instance.orderComplete(monster.InstanceItem);
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode validateStatus = GameServerState.Instance.commandValidate(command);
        // Visible only when the order would validate now and the icon toggle allows it.
        spriteRenderer.enabled = ToggleEnabled() && validateStatus == ServerCommand.ValidationCode.SUCCESS;
	}
}
