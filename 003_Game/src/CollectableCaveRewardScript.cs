/*
 * Reward card that plays the "CaveRewardReveal" animation when clicked. UpdateComponents shows or
 * hides the item sprite and quantity label and reorders the title layers. Reveal and Hide are thin
 * wrappers around it.
 */
using UnityEngine;

public class CollectableCaveRewardScript : MonoBehaviour {

	public GameObject itemWidget;
	public UI2DSprite itemSprite;
	public UISprite frame;
	public UISprite backing;
	public UISprite titleFrame;
	public UISprite titleBacking;

	public UILabel quantityLabel;
	public UILabel itemNameLabel;

	Animator animator;

	void Awake() {
		animator = GetComponent<Animator> ();
	}

	void OnClick() {

		animator.Play("CaveRewardReveal");
	}

	public void RevealComponents() {

		this.UpdateComponents (true);
	}

	public void HideComponents() {

		this.UpdateComponents (false);
	}

	public void UpdateComponents(bool revealed) {
		Debug.Log ("Update Components:" + (revealed ? "Revealing" : "Hiding"));
		itemSprite.gameObject.SetActive (revealed);
		quantityLabel.gameObject.SetActive (revealed);
		// If the frame depth is 10, revealing puts the title frame at 12 and the title backing at
		// 11, above the frame. Hiding puts both below the backing.
		titleFrame.depth = revealed ? frame.depth + 2 : backing.depth - 1;
		titleBacking.depth = revealed ? frame.depth + 1 : backing.depth - 2;
	}

	public void SetIdle() {
		animator.StopPlayback ();
	}
}
