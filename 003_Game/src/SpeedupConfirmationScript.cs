/*
 * Confirmation menu for speeding up an entity, with a diamond button, a video-ad button and a
 * countdown to the completion time. Init creates fresh event args, stores the time and enables the
 * video button only when the ad speedup command is valid, the ad placement exists and the tutorial
 * is complete. UseDiamonds, WatchVideo and Cancel fill in the args and pop the menu. Pop then
 * raises SpeedupConfirmationSubmitted with those args and clears all subscribers.
 */
using UnityEngine;
using UnityCommon;
using UnityCommon.Util;
using Game;
using Game.Shared.Command;
using Game.Shared;

public class SpeedupConfirmationScript : MenuScript
{
	public enum SpeedupOption
	{
		DIAMONDS,
		VIDEO
	}

	public event SpeedupConfirmationSubmittedDelegate SpeedupConfirmationSubmitted;
	public delegate void SpeedupConfirmationSubmittedDelegate(SpeedupConfirmationScript sender, SpeedupConfirmationEventArgs args);
	
	// Event args class
	public class SpeedupConfirmationEventArgs 
	{
		public bool confirmed;
		public SpeedupOption speedupOption;
		/// <summary>
		/// Set only by WatchVideo, so for the other choices it stays null in the args that Init
		/// created.
		/// </summary>
		public ServerCommand command;
	};

	public UILabel timeRemainingLabel;
    public UILabel confirmationText;
	public GameObject watchVideoBtn;
	public GameObject useDiamondsBtn;
	private ServerTime completionTime;
	private GameStructureSpeedupAd adSpeedupCommand;
	private SpeedupConfirmationEventArgs args;

    public void Init(Entity entity, string confirmation, ServerTime completionTime, string adPlacement)
    {
		ScaleToScreen();
        base.Init();
		
		args = new SpeedupConfirmationEventArgs();
		
		SetCompletionTime(completionTime);
        confirmationText.text = confirmation;
		UpdateAdSpeedupButton(entity, adPlacement);
    }

	private void UpdateAdSpeedupButton(Entity entity, string adPlacement)
	{
		adSpeedupCommand = GameServerState.Instance.structureSpeedupAd(entity);
		// The best matching offer is applied to the command before it is checked for the button
		// state.
		GameServerState.Instance.applyOffer((ServerCommand)adSpeedupCommand, GameServerState.Instance.findBestOffer((ServerCommand)adSpeedupCommand));

		SetButtonEnabled(watchVideoBtn, GameServerState.Instance.isValidCommand(adSpeedupCommand) && ads.UnityAdManager.HasPlacement(adPlacement) && GameServerState.Instance.getPlayerTutorialComplete());
	}
	
	private void SetButtonEnabled(GameObject button, bool enabled)
	{
		BoxCollider buttonCollider = button.GetComponent<BoxCollider>();
		// Returning early when the collider already matches keeps the color multiply below from
		// running twice for the same state.
		if (enabled == buttonCollider.enabled)
		{
			return;
		}
			
		buttonCollider.enabled = enabled;
		// Colors are multiplied, not set: disabling halves each child color and enabling doubles
		// it back, so 0.8 becomes 0.4 and then 0.8 again, with alpha unchanged.
		float brightness = (enabled) ? 2.0f : 0.5f;		//if inactive, dim font
		Color brightnessColor = new Color(brightness, brightness, brightness, 1.0f);
		
		// Loop through children (the button's text label and background)
		int numChildren = button.transform.childCount;
		for (int i = 0; i < numChildren; ++i)
		{
			GameObject child = button.transform.GetChild(i).gameObject;
			UI2DSprite buttonBackground = child.GetComponent<UI2DSprite>();
			if (buttonBackground != null)
			{
				buttonBackground.color *= brightnessColor;
			}
			
			UILabel buttonLabel = child.GetComponent<UILabel>();
			if (buttonLabel != null)
			{
				buttonLabel.color *= brightnessColor;
				buttonLabel.effectColor *= brightnessColor; // NGUI doesn't respect color alpha when outline is used
			}
		}
	}

	private void SetCompletionTime(ServerTime completionTime)
	{
        this.completionTime = completionTime;
    }

	private void Update()
	{
		if (completionTime.isValid())
		{
			// Positive values are shown as formatted hours; zero or less closes the menu.
			long remainingTime = GameServerState.Instance.getTime().elapsedSeconds(completionTime);
        
			if(remainingTime > 0)
				timeRemainingLabel.text = Utils.FormatTimeHours(remainingTime);
			else
				UIManager.Instance.PopSpecificMenu(gameObject); // Close this confirmation menu, no need to click OK if you've already completed
		}
	}

    public override void Pop()
    {
        base.Pop();
		
		// Callback before transitioning is complete.
		if (SpeedupConfirmationSubmitted != null)
		{
			SpeedupConfirmationSubmitted(this, args);
		}
		
		// Clearing the event means a later Pop on this instance does not notify the old
		// subscribers again.
		SpeedupConfirmationSubmitted = null;

        TransitionComplete();
    }
	
	public void UseDiamonds()
	{
		args.confirmed = true;
		args.speedupOption = SpeedupOption.DIAMONDS;
		UIManager.Instance.PopSpecificMenu(gameObject);
	}
	
	public void WatchVideo()
	{
		args.confirmed = true;
		args.speedupOption = SpeedupOption.VIDEO;
		args.command = adSpeedupCommand;
		UIManager.Instance.PopSpecificMenu(gameObject);
	}

	public void Cancel()
	{
		// Only confirmed changes here; speedupOption keeps its previous value, DIAMONDS by
		// default.
		args.confirmed = false;
		UIManager.Instance.PopSpecificMenu(gameObject);
	}
}
