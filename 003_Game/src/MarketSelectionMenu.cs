/*
 * Entry menu for the market that lets the player pick buying from the newspaper or managing their
 * own market, gated by the market unlock level from static data. Awake disables the context bar
 * and Pop enables it again. Each button pops this menu, pushes the chosen one and passes the
 * target along.
 */
using UnityEngine;
using UnityCommon.Singleton;
using System.Text.RegularExpressions;
using ads;

public class MarketSelectionMenu : MenuScript
{
	public GameObject openContent;
	public GameObject lockedContent;
	public GameObject offersButton;
	public UILabel lockedLabel;

	private const string placementName = "watch_video_earn_coins";

	protected override void Awake ()
	{
		base.Awake ();

		// Disable Contextbar
		UIManager.Instance.hud.contextbar_.Disable ();

		// Check if the player is high enough level
		bool aboveLevel = Game.GameServerState.Instance.getActivePlayer ().getLevel () >= 
					Game.GameServerState.Instance.getStaticData ().getPlayerStaticState ().getMarket ().getLevel ();

		// Below the unlock level, the locked panel shows the localized unlock text with {LEVEL}
		// replaced by the required level.
		if (aboveLevel) {

			openContent.SetActive (true);
			lockedContent.SetActive (false);
		
		} else {

			openContent.SetActive (false);
			lockedContent.SetActive (true);

			string locked = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString ("LABEL_UNLOCKS_AT_LEVEL");
			locked = Regex.Replace (locked, "{LEVEL}", 
									Game.GameServerState.Instance.getStaticData ().getPlayerStaticState ().getMarket ().getLevel ().ToString());
			lockedLabel.text = locked;

		}

		// The open-store event is tracked only when the market is unlocked.
		if (aboveLevel) {
			SOLVEDEXTapjoyEvents.TrackEvent("open_store", "market");
		}

		// The offers button is switched on only when the ad manager has the video placement.
		// Otherwise it keeps whatever state the scene gave it.
		if (ads.UnityAdManager.HasPlacement(placementName))
		{
			offersButton.SetActive(true);
		}
	}

	public void BuyButtonPressed() {
		UIManager.Instance.PopMenu ();
		target.ActiveMenu = UIManager.Instance.PushMenu ("menu_market_newspaper");
		var nms = target.ActiveMenu.GetComponent<NewspaperMenuScript>();
		nms.Init();
		nms.target = target;
	}

	public void SellButtonPressed() {
		UIManager.Instance.PopMenu ();
		target.ActiveMenu = UIManager.Instance.PushMenu ("menu_market_user");
		var mmu = target.ActiveMenu.GetComponent<MarketMenuUser>();
		// Init must run before FetchMarket, because Init creates the entries list that FetchMarket
		// uses.
		mmu.Init();
		mmu.FetchMarket(Game.GameServerState.Instance.getActiveUserId());
		mmu.target = target;
	}

	public void DisplayOffers()
	{
		UnityAdManager.ShowPlacement(placementName);
	}

	public override void Pop ()
	{
		base.Pop ();

		TransitionComplete ();

		// Reenable Contextbar
		UIManager.Instance.hud.contextbar_.Enable ();
	}
}
