/*
 * Rate-the-game popup. Pop raises RateGameSubmitted, clears its subscribers, then invokes any
 * callback set through SetCallback before finishing the transition. Rate stores the player's level
 * and client revision in player options, marks local state dirty and opens the store page; the
 * other buttons open the positive or negative follow-up menu, contact support, or just close.
 */
using UnityEngine;
using System;
using UnityCommon;
using Game;

public class RateGameScript : MenuScript
{
	public UILabel rateGameText_;

	protected Action callback = null;

	public override void Init()
	{
		ScaleToScreen();
		base.Init();
	}

	public void Init(string rateGameText)
	{
		Init ();
		rateGameText_.text = rateGameText;
	}

	public override void Pop()
	{
		base.Pop();

		if (RateGameSubmitted != null)
		{
			RateGameSubmitted (this);
		}

		// Subscribers are dropped after one notification, so a later Pop raises the event only for
		// handlers added since.
		RateGameSubmitted = null;

		if (callback != null)
		{
			callback.Invoke ();
		}

		TransitionComplete();
	}

	public void SetText(string text)
	{
		rateGameText_.text = text;
	}

	public void SetCallback(Action callback)
	{
		this.callback = callback;
	}

	public void ContactSupport()
	{
		UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXAuth>.Instance.getSupport ();
		UIManager.Instance.PopSpecificMenu (this.gameObject);
	}

	public void Rate()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);

		string rateAppStoreUrl;

		rateAppStoreUrl = "market://details?id=com.rentalia.msm2";

		// The level and revision at rating time are kept in player options, and setDirtyLocal
		// flags local state as changed.
		GameServerState.Instance.getPlayerOptions().RateLevel = GameServerState.Instance.getActivePlayer().getLevel();
		GameServerState.Instance.getPlayerOptions().RateRevision = ClientVersion.Revision;
		GameServerState.Instance.setDirtyLocal();

		Application.OpenURL (rateAppStoreUrl);
	}

	public void GotoPositive()
	{
		// This popup is popped before the follow-up is pushed onto the front popup root.
		UIManager.Instance.PopSpecificMenu(this.gameObject);
		UIManager.Instance.PushMenu("menu_rategame_positive", UIManager.Instance.frontPopupRoot);
	}

	public void GotoNegative()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);
		UIManager.Instance.PushMenu("menu_rategame_negative", UIManager.Instance.frontPopupRoot);
	}

	public void Cancel()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);
	}

	public override void AndroidBackPressed()
	{
		Cancel ();
	}

	public delegate void RateGameSubmittedDelegate(RateGameScript sender);
	public event RateGameSubmittedDelegate RateGameSubmitted;
}
