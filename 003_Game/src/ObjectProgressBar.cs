/*
 * Shows a canvas on a game entity with a crafting fill image and a time label. Init parents it to
 * the entity or a given root, matches the entity's facing and sorting order, and plays a chime if
 * crafting began within the last second. Init then subscribes to the entity's select, deselect,
 * tick and flip events. OnDestroy removes those handlers, so Init must run first. Each tick
 * recomputes the label from the crafting start and required time. FadeOut can be blocked for
 * specific reasons.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;
using UnityCommon.Util;
using UnityEngine.UI;

public class ObjectProgressBar : MonoBehaviour
{
	public Text timerLabel;
	public Image fill;

	private Canvas canvas;
	private UIGameEntity target;
	private Animator animator;

	private const float MIN_FILL_PCT = .03f;
	
	public float Value {
		get {
			return fill.fillAmount;
		}
		set {
			// Maps 0–1 onto 0.03–1 so the bar never looks empty; 0.5 becomes 0.03 + 0.5 × 0.97 =
			// 0.515. The getter returns this mapped amount, not the value set.
			fill.fillAmount = MIN_FILL_PCT + (value*(1.0f - MIN_FILL_PCT));
		}
	}
	
	public int OrderInLayer {
		get {
			return canvas.sortingOrder;
		}
		set {
			canvas.sortingOrder = value;
		}
	}
	
	private void Awake ()
	{
		canvas = GetComponent<Canvas> ();
		animator = GetComponent<Animator>();
	}
	
	private void OnDestroy()
	{
		// target is assigned only in Init, so these removals depend on Init having run.
		target.onSelectEvent -= UIGameEntity_onSelectEvent;
		target.onDeselectEvent -= UIGameEntity_onDeselectEvent;
		target.onTickEvent -= UIGameEntity_onTickEvent;
		target.onEntityFlipped -= UIGameEntity_onEntityFlipped;
	}
	
	private void UIGameEntity_onSelectEvent()
	{
		animator.SetTrigger("ShowTime");
	}
	
	private void UIGameEntity_onDeselectEvent()
	{
	}
	
	private void UIGameEntity_onTickEvent()
	{
		UpdateTimer();
	}
	
	private void UIGameEntity_onEntityFlipped(UIGameEntity gameEntity)
    {
		// A 180° turn about Y mirrors the bar for flipped entities.
		transform.localRotation = target.Flipped ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
    }
	
	private void UpdateTimer()
	{
		CraftingProgress progress;
		bool crafting = GameServerState.Instance.craftingProgress(target.InstanceItem, out progress);

		// currentRequired is in seconds and the start is in milliseconds. A start of 1,000,000
		// with 60 required gives an end time of 1,060,000, and the time from now to that end is
		// formatted.
		timerLabel.text = Utils.FormatTimeHours(GameServerState.Instance.getTime().elapsedSeconds(new Game.Shared.ServerTime(progress.currentStart.getLong() + (progress.currentRequired * 1000))));
	}

	public void Init (UIGameEntity gameEntity, Vector2 offset, Transform root = null)
	{
		target = gameEntity;
		transform.SetParent (root == null ? target.transform : root);
		transform.localPosition = new Vector3 (offset.x, offset.y, 0);
		transform.localRotation = target.Flipped ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
		// Shrinks canvas units to world scale.
		transform.localScale = new Vector3(.01f, .01f, .01f);

		if(target.GetAnimRenderer() != null)
		{
			// Sorts one above the entity's renderer so the bar draws over it.
			OrderInLayer = target.GetAnimRenderer().SortingLayerOrder + 1;
		}

		CraftingProgress progress;
		bool crafting = GameServerState.Instance.craftingProgress(gameEntity.InstanceItem, out progress);

		Game.Shared.ServerTime time = GameServerState.Instance.getTime();
		float seconds = progress.currentStart.elapsedSeconds(time);
		// If the progress has just started play the chime.
		if(seconds <= 1)
		{
			AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundProgressBarStarts, AudioManager.SoundContext.ANY);
		}
		
		gameEntity.onSelectEvent += UIGameEntity_onSelectEvent;
		gameEntity.onDeselectEvent += UIGameEntity_onDeselectEvent;
		gameEntity.onTickEvent += UIGameEntity_onTickEvent;
		gameEntity.onEntityFlipped += UIGameEntity_onEntityFlipped;
	}

	public void FadeIn(string reason = null)
	{
		foreach(Graphic g in GetComponentsInChildren<Graphic>())
		{
			g.CrossFadeAlpha(1, .35f, false);
		}
	}

	public void FadeOut(string reason = null)
	{
		// Only a reason registered through addReasonNotToFade blocks the fade; other reasons still
		// fade out.
		if(noFadeReasons != null && noFadeReasons.Contains(reason))
			return;

		foreach(Graphic g in GetComponentsInChildren<Graphic>())
		{
			g.CrossFadeAlpha(0, .35f, false);
		}
	}

	private List<string> noFadeReasons;
	public void addReasonNotToFade(string reason)
	{
		if(noFadeReasons == null)
			noFadeReasons = new List<string>();

		// Duplicate reasons are ignored.
		if(!noFadeReasons.Contains(reason))
			noFadeReasons.Add(reason);
	}
}
