/*
 * A small popup whose upgrade action closes it, selects the grid's castle and focuses the camera
 * on the castle. Pop plays its position and alpha tweens in reverse and completes the transition
 * when the position tween ends.
 */
using UnityEngine;


public class InsufficientBedsMenuScript : MenuScript {
	private TweenPosition positionTween;
	private TweenAlpha alphaTween;

	public override void Init ()
	{
		base.Init ();

		positionTween = this.GetComponent<TweenPosition>();
		alphaTween = this.GetComponent<TweenAlpha>();
	}


	public void UpgradeCastle()
	{
		Close();
		var grid = FindObjectOfType<Grid>();
		if (grid.Castle != null)
		{
			grid.AttemptSelectEntity(grid.Castle, false);
			Camera.main.GetComponent<CameraScroller>().FocusOn(grid.Castle.transform.position, 0.4f, 1);
		}
	}

	public override void Pop()
	{		
		base.Pop ();

		EventDelegate.Add(positionTween.onFinished, TransitionComplete);
		positionTween.PlayReverse();
		alphaTween.PlayReverse();
	}

	public void Close()
	{
		UIManager.Instance.PopMenu();
	}
}
