using UnityEngine;

/// <summary>
/// Level progress bar on the HUD that slides off the screen like the currency bar.
/// </summary>
public class PlayerLevelScript : MonoBehaviour
{
	public enum CurrencyType
	{
		CURRENCY_COINS,
		CURRENCY_DIAMONDS
	};
	
	public enum TransitionState
	{
		STATE_VISIBLE = 0,
		STATE_HIDDEN,
		STATE_SHOWING,
		STATE_HIDING
	};
	
	const float ONSCREEN_OFFSET = -0.085f;
	const float OFFSCREEN_OFFSET = 0.05f;
	const float TRANSITION_TIME = 0.3f;
	const float FILL_TIME = 1.0f;
	
	GameObject hudElement_;

	//this is the thing that controls the actual movement of it off the screen
	TweenPosition positionTween_;
	public UIWidget backing_;
	public UIWidget fill_;
	
	TransitionState state_;

	//this is how much fill is in the bar
	int maxWidth_;
	float percentage_;
	
	
	void Start()
	{
		hudElement_ = this.gameObject;
		state_ = TransitionState.STATE_VISIBLE;
		
		//the max width of the total of the bar
		maxWidth_ =  backing_.GetComponent<UISprite>().width-6;

		//percentage means how much of the bar is filled
		percentage_ = 0f;
		// Fill width is truncated; for example a 200-wide bar at 0.5 gives (int)(194 * 0.5) = 97.
		fill_.width = (int)( maxWidth_ * percentage_ );
		positionTween_.enabled = false;
		
		EventDelegate.Add( positionTween_.onFinished, TransitionComplete );
	}
	
	void Awake()
	{
		positionTween_ = this.GetComponent<TweenPosition>();
	}

	public void SetPercentage ( float newPercent )
	{
		
	}
	
	/// <summary>
	/// Unlike the currency bar, the end points are taken again at each hide, so a bar that moved or
	/// a panel that changed size are accounted for.
	/// </summary>
	public void Hide ()
	{
		if( state_ != TransitionState.STATE_VISIBLE )
			return;

		positionTween_.enabled = true;
		positionTween_.from = this.gameObject.transform.localPosition;

		UIPanel panel = UIManager.Instance.GetComponent<UIPanel>();
		positionTween_.to = new Vector3( this.gameObject.transform.localPosition.x,
			(panel.height / 2.0f) + this.GetComponent<UIWidget>().height ,
			this.gameObject.transform.localPosition.z );
		positionTween_.PlayForward();
		
		state_ = TransitionState.STATE_HIDING;
	}
	
	public void Show ()
	{
		if( state_ != TransitionState.STATE_HIDDEN )
			return;
		
		positionTween_.enabled = true;
		// Reverse play goes back to the position recorded when Hide was last called.
		positionTween_.PlayReverse();
		
		state_ = TransitionState.STATE_SHOWING;
	}

	void UpdateFill ( float percentage )
	{
		//adjust fill based on how full the bar is
		fill_.width = (int)( maxWidth_ * percentage );

		//store its percentage
		percentage_ = percentage;
	}
	
	void TransitionComplete ()
	{
		if( state_ == TransitionState.STATE_HIDING )
		{
			state_ = TransitionState.STATE_HIDDEN;
		}
		else if( state_ == TransitionState.STATE_SHOWING )
		{
			state_ = TransitionState.STATE_VISIBLE;
		}
	}
	
}
