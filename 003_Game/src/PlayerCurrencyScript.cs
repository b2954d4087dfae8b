/*
 * Shows a HUD currency counter in a label and slides it off the top of the UI panel and back with
 * a TweenPosition. Awake fetches the tween; Start sets the tween's endpoints and registers
 * TransitionComplete on its finish event. Hide acts only from VISIBLE and Show only from HIDDEN,
 * and TransitionComplete moves the HIDING or SHOWING state to its end state when the tween
 * finishes.
 */
using UnityEngine;

public class PlayerCurrencyScript : MonoBehaviour {
	public enum CurrencyType {
		CURRENCY_COINS,
		CURRENCY_DIAMONDS
	};

	public enum TransitionState {
		STATE_VISIBLE = 0,
		STATE_HIDDEN,
		STATE_SHOWING,
		STATE_HIDING
	};

	const float ONSCREEN_OFFSET = -0.085f;
	const float OFFSCREEN_OFFSET = 0.05f;
	const float TRANSITION_TIME = 0.3f;
	const float CURRENCY_ADJUST_TIME = 2.0f;

	GameObject hudElement_;
	public UILabel label_;

	int amount_;

	TweenPosition positionTween_;

	TransitionState state_;

	void Start()
	{
		hudElement_ = this.gameObject;
		state_ = TransitionState.STATE_VISIBLE;
		amount_ = 20000;
		label_.text = amount_.ToString ();

		UIPanel panel = UIManager.Instance.GetComponent<UIPanel>();
		positionTween_.enabled = false;
		// The start position becomes the on-screen end of the tween.
		positionTween_.from = this.gameObject.transform.localPosition;

		// The off-screen end is just above the panel's top edge: half the panel height plus this
		// widget's height. For example, a panel 640 high and a widget 40 high give y = 360.
		positionTween_.to = new Vector3( this.gameObject.transform.localPosition.x,
			(panel.height / 2.0f) + this.GetComponent<UIWidget>().height ,
			this.gameObject.transform.localPosition.z );
		EventDelegate.Add( positionTween_.onFinished, TransitionComplete );
	}

	void Awake()
	{
		positionTween_ = this.GetComponent<TweenPosition>();
	}

	public int Amount
	{
		get { return amount_; }
	}

	public void SetAmount ( int newAmount )
	{
		label_.text = newAmount.ToString ();
	}

	public void Hide ()
	{
		if( state_ != TransitionState.STATE_VISIBLE )
			return;
		positionTween_.enabled = true;
		positionTween_.PlayForward();

		state_ = TransitionState.STATE_HIDING;
	}
	
	public void Show()
	{
		if( state_ != TransitionState.STATE_HIDDEN )
			return;
		
		positionTween_.enabled = true;
		// Playing in reverse moves the counter from the off-screen point back to its stored start
		// position.
		positionTween_.PlayReverse();
		
		state_ = TransitionState.STATE_SHOWING;
	}

	void UpdateTransition( float value )
	{
		hudElement_.GetComponent<UIAnchor>().relativeOffset.Set( 0.0f, value);
	}

	void UpdateLabel( int amount )
	{
		label_.text = amount.ToString ();
		// Keeps the stored amount, which Amount returns, in step with the label.
		amount_ = amount;
	}


	void TransitionComplete()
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
