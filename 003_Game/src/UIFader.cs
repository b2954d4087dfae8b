using UnityEngine;

/// <summary>
/// Full-screen fade layer that passes clicks on to faderClicked.
/// </summary>
public class UIFader : MonoBehaviour
{
	public TweenAlpha fadeTween;
	public UI2DSprite fadeSprite;


	void Awake()
	{
		fadeTween = GetComponent<TweenAlpha>();
		fadeSprite = GetComponent<UI2DSprite>();
	}


	public void FadeOut()
	{
		fadeTween.enabled = true;

		fadeTween.duration = .25f;
		// Resetting and then setting the factor to 1 makes the reverse play always start from the
		// tween's far end, over 0.25 seconds.
		fadeTween.ResetToBeginning();
		fadeTween.tweenFactor = 1f;
		fadeTween.PlayReverse();
	}

	public System.EventHandler faderClicked;

	public void OnClick()
	{
		// Sender is this fader and the event args are null.
		if (faderClicked != null)
			faderClicked (this, null);
	}
}
