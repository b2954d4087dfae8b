/*
 * Popup that offers diamonds or a video for a speedup. Each choice passes that option and the
 * command from Init to the stored callback, then closes the menu, so Init must run before any
 * choice.
 */
using System;
using Game.Shared.Command;
using UnityEngine;

public class SpeedupOptionsPopup : MenuScript
{
	public enum SpeedupOption
	{
		DIAMONDS,
		WATCH_VIDEO
	}

	private Action<SpeedupOption, ServerCommand> callback;
	private ServerCommand command;

	public void Init(Action<SpeedupOption, ServerCommand> callback, ServerCommand command)
	{
		this.callback = callback;
		this.command = command;
	}
	
	public void DiamondOptionSelected()
	{
		callback(SpeedupOption.DIAMONDS, command);
		CloseMenu();
	}
	
	public void VideoOptionSelected()
	{
		callback(SpeedupOption.WATCH_VIDEO, command);
		CloseMenu();
	}

	public override void CloseMenu()
	{
		UIManager.Instance.PopSpecificMenu(gameObject);
	}
	
	public override void Pop()
	{
		TransitionComplete();
	}
}
