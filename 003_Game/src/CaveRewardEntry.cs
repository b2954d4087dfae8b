/*
 * Shows a reward icon with a radial wheel built from one sprite slice per percentage. Init rotates
 * each slice to start where the previous one ended and stores the running total in fillPercent.
 * StartFill records a start time, after which Update animates the percent label, the fill amount
 * and the gradient colour up to that total, so Init has to run first.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;
using Game.Shared;

public class CaveRewardEntry : MonoBehaviour {

	private const float FILL_TIME = 1f;

	/* PUBLIC MEMBERS */
	public UI2DSprite itemSprite;
	public UILabel percentLabel;
	public UI2DSprite percentageSprite;

	/* PRIVATE MEMBERS */
	private float fillPercent = 0f;

	private float fillStart = 0f;
	private bool filling = false;
	private TweenAlpha spriteAlphaTween;
	private TweenAlpha labelAlphaTween;
	private TweenScale spriteScaleTween;
	public Gradient wheelColor;

	void Update() {
		
		if (this.filling) {
			// FILL_TIME * (fillPercent / FILL_TIME) equals fillPercent, so the lerp factor is
			// elapsed / fillPercent and the wheel fills at one full turn per second. A total of
			// 0.6 takes 0.6 s.
			float currPercent = Mathf.Lerp (0, fillPercent, (Time.time - fillStart) / (FILL_TIME * (fillPercent / FILL_TIME)));
			currPercent = Mathf.Clamp (currPercent, 0, fillPercent);

			// The clamp caps the value at exactly fillPercent, which lets this equality end the
			// animation.
			if (currPercent == fillPercent) {
				filling = false;
			}

			percentLabel.text = Mathf.RoundToInt(currPercent*100).ToString() + "%";
			// Only the field's own sprite is animated here; the copies made in Init are not
			// touched by Update.
			percentageSprite.fillAmount = currPercent;

			percentageSprite.color = this.wheelColor.Evaluate (currPercent / FILL_TIME);
		}
	}

	public void Init(EntityStatic entity, List<float> percentages) {

		this.itemSprite.load (entity.IconRef);
		this.GetComponent< EntityStaticRepresentation >().EntityStatic = entity;

		//Set up wheel directions
		float progressPercentage = 0;
		int i = 0;
		foreach (float percentage in percentages) {
			UI2DSprite newSprite;
			if (i == 0) {
				newSprite = percentageSprite;
			} else {
				newSprite = Instantiate (percentageSprite, percentageSprite.transform.parent, false) as UI2DSprite;
			}
			// With percentages 0.25 and 0.5, the first slice is rotated 0° and the second 90°, and
			// fillPercent ends at 0.75.
			newSprite.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 360 * progressPercentage));
			this.fillPercent = progressPercentage = progressPercentage + percentage;

			i++;
		}

	}

	public void StartFill() {

		this.filling = true;
		this.fillStart = Time.time;
	}
}
