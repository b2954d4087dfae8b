/*
 * Pops up a volume slider beside a context button. Init loads the selected entity's 0–100 volume
 * into the 0–1 slider, re-parents the slider under the bar so it follows the button's anchor, and
 * starts it hidden. A click on its own button toggles the slider, and a click on any other button
 * hides it. SetVolume writes the slider value back to the entity.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

using UnityCommon;
using Game;


public class VolumeAttachment : ContextButtonAttachment {

	public UISlider slider;
	private ContextBarButtonScript button;
	private ContextBarScript contextBar;
	private bool visible = false;
	private UIFollowTarget followTarget;

	private bool firstSet = true;

	private List<Tween> activeTweens;

	public override void Init(ContextBarScript contextBar, ContextBarButtonScript button) {
		base.Init(contextBar, button);
		Grid grid = UnityEngine.Camera.main.GetComponent<CameraScroller>().grid;
		// An entity volume of 75 sets the slider to 0.75.
		slider.value = (float)grid.SelectedEntity.GetComponent<UIGameEntity> ().getVolume () / 100.0f; 
		this.contextBar = contextBar;
		this.button = button;
		activeTweens = new List<Tween>();



		contextBar.ContextButtonClicked += contextBar_ButtonClicked;
		GameStateManager.Instance.IslandLoadComplete += UpdateButtonState;
		// After moving under the bar, UIFollowTarget keeps the slider placed on the button's
		// attachmentAnchor.
		transform.SetParent(contextBar.transform);
		followTarget = GetComponent<UIFollowTarget>();
		if(followTarget == null) {
			followTarget = gameObject.AddComponent<UIFollowTarget>();
		}
		followTarget.target = button.attachmentAnchor;
		// Starting hidden tweens the slider to 0.8 scale and 0 alpha over 0.2 s.
		Hide();
	}

	void OnDestroy() {
		if(contextBar != null) {
			contextBar.ContextButtonClicked -= contextBar_ButtonClicked;
		}

		// Both subscriptions made in Init are removed here.
		GameStateManager.Instance.IslandLoadComplete -= UpdateButtonState;
	}

	private void contextBar_ButtonClicked(ContextBarScript.ContextButtonClickedArgs args) {
		if(args.button == button.ButtonStatic)  {
			SetVisible(!visible);
		}
		else if(visible) {
			Hide();
		}
	}

	private void UpdateButtonState() {
	}

	private void Show() {
		SetVisible(true);
	}

	private void Hide() {
		SetVisible(false);
	}

	private void SetVisible(bool visible) {
		this.visible = visible;
		// Running tweens are killed first so a show and a hide never animate at the same time.
		while(activeTweens.Count > 0) {
			activeTweens[0].Kill();
			activeTweens.RemoveAt(0);
		}

		if(visible) {
			// Showing scales to 1 with an overshoot ease and fades to full alpha over 0.2 s.
			// Hiding shrinks to 0.8 and fades to 0.
			activeTweens.Add(slider.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack));
			activeTweens.Add(DOTween.To(()=>{return slider.alpha;},(float x)=>{slider.alpha=x;},1.0f,0.2f));
		}
		else {
			activeTweens.Add(slider.transform.DOScale(new Vector3(0.8f,0.8f,0.8f), 0.2f).SetEase(Ease.InQuad));
			activeTweens.Add(DOTween.To(()=>{return slider.alpha;},(float x)=>{slider.alpha=x;},0.0f,0.2f));
		}
	}

	public void SetVolume(float volume)
	{

		// The first call after creation is ignored and writes nothing.
		if( firstSet == true )
		{
			firstSet = false;
			return;
		}

		Grid grid = UnityEngine.Camera.main.GetComponent<CameraScroller>().grid;
		// The value is truncated: 0.756 becomes 75.
		grid.SelectedEntity.GetComponent<UIGameEntity> ().setVolume ((int)(volume * 100.0f)); 
	}
}
