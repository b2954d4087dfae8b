/*
 * Shows a whole skyboat order: how many of its goals are done, the rewards it grants and the time
 * until departure. Init must run first; it stores the order and target entity, sets the completion
 * label, rebuilds the reward table and loads the departure text. Refresh and IsComplete recount
 * goals through OrdersComplete. Update counts down the target's crafting job and raises
 * OrderExpired when it ends.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityCommon.Singleton;
using UnityCommon.Util;
using UnityEngine;
using Market;

public class SkyboatFullOrderWidget : MonoBehaviour
{
	public delegate void OrderExpiredDelegate();
	public event OrderExpiredDelegate OrderExpired;

	public GameObject rewardPrefab;
	public UIWidget loadingWidget;
	public UIWidget content;
	public UILabel orderStatusLabel;
	public UILabel rewardQuantityLabel;
	public UILabel departsLabel;
	public UI2DSprite rewardSprite;
	public UITable rewardTable;

	private TweenScale orderStatusChangedTween;
	private Game.Quest activeOrder;

	private string skyboatDepartsString;

	private UIGameEntity target;

	public void Init( Game.Quest order, UIGameEntity target )
	{
		loadingWidget.gameObject.SetActive( false );
		content.gameObject.SetActive( true );

		// The target is stored before UpdateOrderCompletion because OrdersComplete counts zero
		// while it is null.
		this.target = target;

		activeOrder = order;
		
		UpdateOrderCompletion();

		// NGUITools.Destroy detaches each child as it destroys it, which lets childCount fall
		// inside this loop.
		while ( rewardTable.transform.childCount > 0 )
		{
			NGUITools.Destroy( rewardTable.transform.GetChild( 0 ).gameObject );
		}

		List<Game.InventoryEntity> rewards = order.data.rewards;

		foreach( Game.InventoryEntity r in rewards ) {
			GameObject new_widget = NGUITools.AddChild( rewardTable.gameObject, rewardPrefab );
			UILabel quantity = new_widget.GetComponent<UILabel>();
			quantity.text = r.getCount().ToString();
			FontProperties.ApplyProperties( r.getStaticData().fontProperties, quantity );
			UI2DSprite sprite = new_widget.GetComponentInChildren<UI2DSprite>();
			sprite.load( r.getStaticData().IconRef );
		}

		rewardTable.Reposition();

		skyboatDepartsString = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString( "LABEL_SKYBOAT_DEPARTS_IN" );
	}

	public void Refresh()
	{
		UpdateOrderCompletion();
	}

	public bool IsComplete()
	{
		if ( activeOrder == null )
		{
			return false;
		}

		// This is true only when every goal counts as done, e.g. 4 of 4; with no order it is
		// false.
		return OrdersComplete() == activeOrder.data.goals.Count;
	}

	public void Hide() { content.gameObject.SetActive( false ); loadingWidget.gameObject.SetActive( false ); }

	void Awake()
	{
		orderStatusChangedTween = orderStatusLabel.GetComponent<TweenScale>();
	}

	private void UpdateOrderCompletion()
	{
		if ( activeOrder == null )
		{
			return;
		}

		var ordersTotal = activeOrder.data.goals.Count;
		var ordersCompleted = OrdersComplete();

		string labelString = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString( "LABEL_SKYBOAT_ORDER_COMPLETION" );

		// The localized template gets its {COMPLETE} and {TOTAL} placeholders filled, e.g. with 2
		// and 5.
		labelString = Regex.Replace( labelString, "{COMPLETE}", ordersCompleted.ToString() );
		labelString = Regex.Replace( labelString, "{TOTAL}", ordersTotal.ToString() );

		// The scale tween replays only when the text actually changes, so Refresh calls that find
		// the same count do not pulse the label.
		if ( orderStatusLabel.text.CompareTo( labelString ) != 0 )
		{
			orderStatusChangedTween.ResetToBeginning();
			orderStatusChangedTween.PlayForward();
		}
			
		orderStatusLabel.text = labelString;
	}

	private int OrdersComplete()
	{
		if ( this.target == null || this.activeOrder == null )
		{
			return 0;
		}

		int count = 0;
		for ( int i = 0; i < activeOrder.data.goals.Count; i++ )
		{
			// Each goal's value holds the database ID of a quest. A goal counts when that quest is
			// done or the last viewed market records a boat assist for it.
			Game.Quest quest = Game.GameServerState.Instance.getUIDynamicQuest( (int)activeOrder.data.goals.get(i).value );
			PlayerMarket market = Game.GameServerState.Instance.getLastViewedMarket();
			if ( quest.IsDone || market.boatAssists.ContainsKey( quest.getStaticQuest().getDatabaseID() ) )
			{
				count++;
			}
		}

		return count;
	}

	void Update()
	{	
		if ( this.target == null )
		{
			return;
		}
		
		Game.CraftingProgress craftingProgress;
		bool found = Game.GameServerState.Instance.craftingProgress( target.InstanceItem, out craftingProgress );
		
		// The countdown runs only while some jobs are queued and not all of them are complete.
		if ( craftingProgress.queued > 0 && craftingProgress.queued != craftingProgress.complete )
		{
			// Seconds left are the required seconds minus those elapsed since the start; e.g. 3600
			// required and 3000 elapsed leaves 600.
			long totalSeconds = (long)craftingProgress.currentRequired - craftingProgress.currentStart.elapsedSeconds( Game.GameServerState.Instance.getTime() );
			
			this.departsLabel.text = Regex.Replace( skyboatDepartsString, "{TIME}", UnityCommon.Util.Utils.FormatTimeHours(totalSeconds) );
			
			// expired?
			if ( craftingProgress.currentStart.isValid() && totalSeconds <= 0 && OrderExpired != null )
			{
				// This needs a valid start time, and it fires on every frame after the time runs
				// out while the queue stays unfinished.
				OrderExpired();
			}
		}
	}
}
