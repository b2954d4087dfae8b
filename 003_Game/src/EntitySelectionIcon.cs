/*
 * Shows a checkmark over a backing sprite, fading the checkmark in or out and replaying one
 * reusable punch-scale tween on each selection change.
 */
using UnityEngine;
using DG.Tweening;

public class EntitySelectionIcon : MonoBehaviour {
	public SpriteRenderer checkmark;
	public SpriteRenderer backing;

	Tweener punchScaleTween;

	void Start () {
		checkmark.color = new Color(1f, 1f, 1f, 0f);
	}

	public void SetSelected(bool selected) {
		checkmark.DOFade(selected ? 1f : 0f, 0.35f);
		if (punchScaleTween == null)
		{
			// SetAutoKill(false) keeps the finished tween alive so later calls can Restart it.
			punchScaleTween = checkmark.transform.DOPunchScale(checkmark.transform.localScale * 1.2f, 0.5f, 3, 0.6f).SetAutoKill(false);
		}
		punchScaleTween.Restart();
	}
	
	public void SetOrder(int orderInLayer) {
		backing.sortingOrder = orderInLayer;
		checkmark.sortingOrder = orderInLayer + 1;
	}
	
	public void SetFlipped(bool flipped) {
		checkmark.flipX = backing.flipX = flipped;
	}
}
