/*
 * Draws a row of login-streak day cells with an arrow under the current consecutive day, plus a
 * countdown to the next daily spin. Init rebuilds the cells from template children and snaps the
 * arrow to the player's streak. UpdateLoginWidget later animates the arrow and cell colours to the
 * new streak. currentDay is shared between SetCurrentDay and AnimateToDay and is used directly as
 * a child index into the grid. Update polls server time every frame. When the spin becomes
 * available it switches the label to the localized now text once, raises OnFreeSpinActive and
 * refreshes the roll-dice button's price attachments.
 */
using UnityEngine;

using DG.Tweening;

using Game;
using Game.Shared;

using UnityCommon.Util;

public class ZodiacLoginDayWidget : MonoBehaviour
{
	public const float ANIMATION_SPEED = 0.5f;
	public const int TOTAL_DAYS = 5;
	
	public delegate void OnFreeSpinActiveDelegate();
	public event OnFreeSpinActiveDelegate OnFreeSpinActive;
	public UIWidget root;
	public UIGrid grid;
	public UIWidget frame;
	public UIWidget arrow;
	
	public UILabel dailySpinCountdown;
	
	public Color baseColor;
	public Color highlightColor;

	private string localizedNowString;
	
	/// <summary>
	/// Day values index grid children directly, so with TOTAL_DAYS 5 valid values are 0 to 5:
	/// labels 0 to 4 and the trailing sprite at 5.
	/// </summary>
	private int currentDay = 1;
	public int CurrentDay { get { return currentDay; } }
	
	private TweenPosition activeArrowTween; // Allows us to track if the arrow is currently mid-animation or not.
	
	public void Init(int boardId)
	{
		SetTotalDays(TOTAL_DAYS);
		SetCurrentDay(Game.GameServerState.Instance.getActivePlayer().getConsecutiveDays(Game.GameServerState.Instance.getTime()));
	}
	
	private void SetTotalDays(int totalDays)
	{
		// Templates are found before the children are cleared; Unity defers destruction to the end
		// of the frame, so they can still be cloned below.
		GameObject cell = grid.GetComponentInChildren<UILabel>().gameObject;
		GameObject trailingCell = grid.GetComponentInChildren<UI2DSprite>().gameObject;
		
		// NGUITools.Destroy detaches each child, which is what lets childCount fall and the loop
		// end.
		while (grid.transform.childCount > 0)
			NGUITools.Destroy(grid.transform.GetChild(0).gameObject);
		
		// Runs totalDays + 1 times; the extra last cell is a copy of the trailing sprite instead
		// of a numbered label.
		for (int i = 0; i <= totalDays; i++)
		{
			if (i == totalDays)
			{
				UI2DSprite cellClone = NGUITools.AddChild(grid.gameObject, trailingCell).GetComponent<UI2DSprite>();
				cellClone.enabled = true;
				cellClone.name = i.ToString();
			}
			else
			{
				UILabel cellClone = NGUITools.AddChild(grid.gameObject, cell).GetComponent<UILabel>();
				cellClone.enabled = true;
				cellClone.name = cellClone.text = i.ToString();
				cellClone.color = baseColor;
			}
		}

		grid.Reposition();
		NGUITools.Destroy(cell.gameObject);

		// For example, 6 cells with cellWidth 40 give a width of 6 * 40 + 25 = 265.
		root.width = (int)(grid.transform.childCount * grid.cellWidth) + 25;

		// Anchored children are refreshed so they follow the new root width.
		foreach (var widget in root.GetComponentsInChildren<UIWidget>())
		{
			widget.ResetAndUpdateAnchors();
		}
	}
	
	public void AnimateToDay(int newDay, System.Action completionCallback = null)
	{
		// The callback still runs when there is nothing to animate.
		if (newDay == currentDay)
		{
			if (completionCallback != null)
				completionCallback();
			return;
		}
		
		UIWidget currentWidget = grid.GetChild(currentDay).GetComponent<UIWidget>();
		UIWidget newWidget = grid.GetChild(newDay).GetComponent<UIWidget>();
		
		TweenPosition arrowTweenPositionScript = arrow.GetComponent<TweenPosition>();
		if (arrowTweenPositionScript == null)
		{
			arrowTweenPositionScript = arrow.gameObject.AddComponent<TweenPosition>();
		}
		// The tween starts from the arrow's current spot, so an interrupted move continues
		// smoothly. The target uses the new cell's world x with the arrow's own y and z, converted
		// into the parent's local space.
		arrowTweenPositionScript.SetStartToCurrentValue();
		arrowTweenPositionScript.to = arrow.transform.parent.InverseTransformPoint(new Vector3(grid.GetChild(newDay).transform.position.x, arrow.transform.position.y, arrow.transform.position.z));
		arrowTweenPositionScript.duration = ANIMATION_SPEED;
		arrowTweenPositionScript.ResetToBeginning();
		
		activeArrowTween = arrowTweenPositionScript;
		
		TweenColor currentTweenColorScript = currentWidget.GetComponent<TweenColor>();
		if (currentTweenColorScript == null)
		{
			currentTweenColorScript = currentWidget.gameObject.AddComponent<TweenColor>();
		}
		currentTweenColorScript.SetStartToCurrentValue();
		currentTweenColorScript.to = baseColor;
		currentTweenColorScript.duration = ANIMATION_SPEED;
		currentTweenColorScript.ResetToBeginning();
		
		TweenColor newTweenColorScript = newWidget.GetComponent<TweenColor>();
		if (newTweenColorScript == null)
		{
			newTweenColorScript = newWidget.gameObject.AddComponent<TweenColor>();
		}
		newTweenColorScript.SetStartToCurrentValue();
		newTweenColorScript.to = highlightColor;
		newTweenColorScript.duration = ANIMATION_SPEED;
		newTweenColorScript.ResetToBeginning();
		
		// Sprite cells tween to white instead of the base or highlight tint.
		if (newWidget is UI2DSprite)
			newTweenColorScript.to = Color.white;
		if (currentWidget is UI2DSprite)
			currentTweenColorScript.to = Color.white;
		
		// Passing true registers the callbacks as one-shot, so reused tween components do not pile
		// up old punches or completions across calls.
		EventDelegate.Add(newTweenColorScript.onFinished, delegate()
		{
			Transform t = newWidget.transform;
			t.DOPunchScale(new Vector3(0.4f, 0.4f, 0.4f), 0.4f, 1, 1f);
		
		}, true);
		
		if (completionCallback != null)
		{
			EventDelegate.Add(arrowTweenPositionScript.onFinished, delegate()
			{
				completionCallback();
			}, true);
		}

		arrowTweenPositionScript.PlayForward();
		currentTweenColorScript.PlayForward();
		newTweenColorScript.PlayForward();

		// currentDay changes as soon as the tweens start, so a following call animates from this
		// target, not from the old day.
		currentDay = newDay;
	}
	
	private void SetCurrentDay(int currentDay)
	{
		// Stops an arrow move still in progress so it cannot pull the arrow away from the snapped
		// position set below.
		if (activeArrowTween != null && activeArrowTween.isActiveAndEnabled)
		{
			activeArrowTween.enabled = false;
		}
		
		this.currentDay = currentDay;
		
		GameObject dayObject = grid.GetChild(currentDay).gameObject;
		
		UILabel dayLabel = dayObject.GetComponent<UILabel>();
		// Only label cells are tinted; the trailing sprite has no UILabel.
		if (dayLabel != null)
			dayLabel.color = highlightColor;
		
		arrow.transform.localPosition = arrow.transform.parent.InverseTransformPoint(new Vector3(dayObject.transform.position.x, arrow.transform.position.y, arrow.transform.position.z));
	}
	
	public void DisplayInfo()
	{
		UIManager.Instance.DisplayNotification("NOTIFICATION_ZODIAC_STREAK_HELP");
	}

	public void UpdateLoginWidget(int boardId)
	{
		AnimateToDay(Game.GameServerState.Instance.getActivePlayer().getConsecutiveDays(Game.GameServerState.Instance.getTime()));
	}
	
	void Awake()
	{
		localizedNowString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("STAR_CHART_LABEL_NOW");
	}

	void Update ()
	{
		// A non-negative value is the seconds left before the next daily spin.
		var remainingTime = GameServerState.Instance.getTime().elapsedSeconds(GameServerState.Instance.getActivePlayer().getNextDailySpin());

		if (remainingTime >= 0)
		{
			dailySpinCountdown.text = Utils.FormatTimeHours(remainingTime);
		}
		else
		{
			// The label text acts as a once-only guard, so the event and refresh fire once when
			// the spin becomes available, not every frame.
			if (dailySpinCountdown.text != this.localizedNowString)
			{			
				dailySpinCountdown.text = this.localizedNowString;
	
				if (OnFreeSpinActive != null)
				{
					OnFreeSpinActive();
				}
				
				// The button may be missing, so both the object and its script are checked before
				// use.
				GameObject contextButton = UIManager.Instance.hud.contextbar_.GetButtonObject("ContextButton_Zodiac_RollDice");
				
				if (contextButton != null && contextButton.GetComponent<ContextBarButtonScript>() != null)
				{
					var attachments = contextButton.GetComponent<ContextBarButtonScript>().Attachments;
					for (int i = 0; i < attachments.Count; i++)
					{
						if (attachments[i] is SpinPriceAttachment)
						{
							(attachments[i] as SpinPriceAttachment).Refresh();
						}
					}
				}
			}		
		}
	}
	
}
