using UnityEngine;
using Game;
using UnityCommon.Util;
using Game.Shared.Command;

/// <summary>
/// Mail icon; visibility is decided through the mailbox refresh command rather than set directly
/// here.
/// </summary>
public class MailboxNotificationIcon : NotificationIcon 
{
	public override void Init (UIGameEntity entity)
	{
		base.Init(entity);
		
		GameServerState.Instance.mailboxUIUpdated += GameServerState_MailUpdated;
		GameServerState.Instance.mailboxUpdated += onMailboxUpdated;

		spriteRenderer.enabled = false;
		SetSprite(alphaSprite);
		
		UpdateStatus();
	}
	
	public override void OnDestroy ()
	{
		base.OnDestroy ();
		
		GameServerState.Instance.mailboxUIUpdated -= GameServerState_MailUpdated;
		GameServerState.Instance.mailboxUpdated -= onMailboxUpdated;
	}
	
	private void GameServerState_MailUpdated (object sender, System.EventArgs args)
	{
		UpdateStatus ();
	}

    protected override void UpdateStatus()
    {
		// Do not display mail icon while visitng. This is a server security issue.
		if(GameServerState.disableServer)
		{
			return;
		}
		if(GameServerState.Instance.isVisiting())
		{
			spriteRenderer.enabled = false;
			return;
		}
        
        //refresh the server's copy to make sure we are up to date, and validate it
        //but don't execute it because showing/hiding the Alpha will have no effect on game state
        Game.Shared.Command.GameMailRefresh command = GameServerState.Instance.refreshMailbox();
        GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command, false));
        ServerCommand.ValidationCode validateStatus = GameServerState.Instance.commandValidate(command);
        if(validateStatus == ServerCommand.ValidationCode.SUCCESS)
        {
            //execute the call so the server updates our state, which will tell us if we have stuff to collect in our mail box, regardless if its new or not.
            GameServerState.Instance.commandExecute(command);
        }
        else
        {
            // we're only ok if there is no new mail
            spriteRenderer.enabled = false;
        }
    }

	/// <summary>
	/// Visibility entry point once mailbox state is known.
	/// </summary>
	public void set(bool value)
	{
		spriteRenderer.enabled = ToggleEnabled() && value;
	}

	void onMailboxUpdated (object sender, GameServerState.MailboxEventArgs args)
	{
	}
}
