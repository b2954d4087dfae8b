/*
 * Shows an airship's order as a grid of child orders with a reward preview, and lets the player
 * work through them and collect the reward. Each frame, Update polls the crafting progress of the
 * target item. When a new cycle starts it rebuilds the order rows through DisplayOrder and
 * Populate, and it refreshes the countdown label. Clicking a row selects it and shows it in
 * orderDetails. An OrderCompleted event from orderDetails marks that row and moves the selection
 * to an unfinished one. CompleteQuest builds, validates and runs the order-complete command,
 * reusing the offer cached by Populate.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using UnityEngine;
using UnityCommon.Singleton;

public class AirshipMenuScript : MenuScript
{
	public GameObject airshipOrderPrefab;
	public GameObject shipmentRewardPrefab;
	public UIGrid orderGrid;
	public UIGrid rewardGrid;
	public TweenAlpha alphaTween;
	public TweenScale scaleTween;

	public AirshipOrderDetails orderDetails;

	public GameObject rewardCollectButton;
	
	public UILabel orderTimerLabel;
	public UILabel orderStatusLabel;
	
	public ContextStatic awaitingOrderContext;
	
	/// <summary>
	/// The order last passed to Populate, whose goals are the child orders shown as rows.
	/// </summary>
	Quest masterQuest;
	/// <summary>
	/// Start of the crafting cycle last seen by Update, used to rebuild the display only once per
	/// cycle.
	/// </summary>
	ServerTime currentStart;
	string arrivesText;
	string departsText;
	
	/// <summary>
	/// Offer chosen in Populate and reused by CompleteQuest and UpdateCompleteButton, which search
	/// for one only while this is null.
	/// </summary>
	Offer masterQuestCompleteOffer;
	
	/// <summary>
	/// Caches the two localized status strings so Update can compare label text without looking
	/// them up each frame.
	/// </summary>
	public override void Init ()
	{
		base.Init();
		arrivesText = SOLVEDEXLocalization.Instance.getString("LABEL_AIRSHIP_ARRIVES");
		departsText = SOLVEDEXLocalization.Instance.getString("LABEL_AIRSHIP_DEPARTS");
		
		if(context != null)
		{
			UIManager.Instance.hud.contextbar_.QueueContext(context);	
		}
		ScaleToScreen();
		orderDetails.Init(this);
	}
	
	
	/// <summary>
	/// A null order clears the rows and shows the awaiting context instead of the menu's own
	/// context.
	/// </summary>
	public void DisplayOrder(Quest order)
	{
		if(order != null)
		{
			Populate(order);
			UIManager.Instance.hud.contextbar_.QueueContext(context);
		}
		else
		{
			ClearQuestDetails();
			UIManager.Instance.hud.contextbar_.QueueContext(awaitingOrderContext);		
		}
		
		
	}
	
	/// <summary>
	/// Does nothing while no item is queued, so the labels keep their last values.
	/// </summary>
	void Update()
	{
		CraftingProgress progress = GameServerState.Instance.craftingProgress(target.InstanceItem);
		if(progress.queued > 0)
		{
			// Rebuilding here, and not every frame, avoids destroying and recreating the rows each
			// frame.
			if(progress.currentStart != currentStart)
			{
				Quest activeOrder = (target as UIAirship).ActiveOrder;
				if(activeOrder != null)
				{
					DisplayOrder(activeOrder);
					if(orderStatusLabel.text != departsText)
					{
						orderStatusLabel.text = departsText;
					}
				}
				else if(orderStatusLabel.text != arrivesText)
				{
					orderStatusLabel.text = arrivesText;
				}
				currentStart = progress.currentStart;
			}
			
			// Remaining time is the required duration minus the time elapsed since the cycle
			// started; for example, 3600 required and 1205 elapsed leaves 2395 seconds, shown as
			// "00:39:55".
			long countDownSeconds = progress.currentRequired - progress.currentStart.elapsedSeconds(GameServerState.Instance.getTime());
			TimeSpan countDown = TimeSpan.FromSeconds(countDownSeconds);
			orderTimerLabel.text = countDown.ToString();
		}
	}
	
	/// <summary>
	/// Always removes child 0, because Destroy does not take a child out of the transform at once;
	/// handlers are unhooked first so destroyed rows get no further events.
	/// </summary>
	void ClearQuestDetails()
	{
		while(orderGrid.transform.childCount	> 0)
		{
			AirshipOrderScript aos = orderGrid.transform.GetChild(0).GetComponent<AirshipOrderScript>();
			aos.OrderClicked -= aos_OrderClicked;
			aos.SelectionChanged -= aos_SelectionChanged;
			orderDetails.OrderCompleted -= aos.HandleOrderCompleted;
			NGUITools.Destroy(aos.gameObject);
		}
		while(rewardGrid.transform.childCount > 0)
		{
			NGUITools.Destroy(rewardGrid.transform.GetChild(0).gameObject);
		}
	}
	
	/// <summary>
	/// TransitionComplete is hooked to the alpha tween so it runs after both tweens finish playing
	/// in reverse.
	/// </summary>
	public override void Pop ()
	{
		base.Pop();
		UIManager.Instance.hud.contextbar_.QueueContext(UIManager.Instance.hud.contextbar_.DefaultContext());
		EventDelegate.Add(alphaTween.onFinished, TransitionComplete);
		scaleTween.PlayReverse();
		alphaTween.PlayReverse();
	
	}
	
	/// <summary>
	/// Rebuilds from scratch: each goal value of the master order is looked up as a dynamic quest,
	/// and each quest gets its own row.
	/// </summary>
	void Populate(Quest order)
	{				
		ClearQuestDetails();
		
		masterQuest =  order;
		if(masterQuest)
		{
			animator.SetBool("OrderComplete", masterQuest.IsDone );	
		}
		
		
		List<long> goalIds = new List<long>();
		//expand master to all quests for display
		for(int i=0; i<masterQuest.data.goals.Count; i++)
		{
			QuestGoalBase goalBase = masterQuest.data.goals.get(i);
			goalIds.Add(goalBase.value);
		}
		
		foreach(int qid in goalIds)
		{
			GameObject questGO = NGUITools.AddChild(orderGrid.gameObject, airshipOrderPrefab);
			
			Quest childQuest = GameServerState.Instance.getDynamicQuest(qid);
			
			AirshipOrderScript aos = questGO.GetComponent<AirshipOrderScript>();
			aos.Init(this, childQuest);
			aos.OrderClicked += aos_OrderClicked;
			aos.SelectionChanged += aos_SelectionChanged;
		}
		orderGrid.Reposition();
			
		// The reward preview is computed from an order-complete command for this order with the
		// best offer applied, and the same offer is kept for the real completion.
		Game.Shared.Command.GameOrderComplete goc = GameServerState.Instance.orderComplete(masterQuest);
		masterQuestCompleteOffer = GameServerState.Instance.findBestOffer(goc);
		GameServerState.Instance.applyOffer(goc, masterQuestCompleteOffer);
		IList<InventoryEntity> compositeRewards = GameServerState.Instance.commandReward(goc);			
		
		foreach(InventoryEntity reward in compositeRewards)
		{
			GameObject rewardGO = NGUITools.AddChild(rewardGrid.gameObject, shipmentRewardPrefab);
			rewardGO.GetComponentInChildren<UI2DSprite>().sprite2D = reward.getStaticData().Icon;
			UILabel rewardCount = rewardGO.GetComponentInChildren<UILabel>();
			rewardCount.text = reward.getCount().ToString("N0");
			FontProperties.ApplyProperties(reward.getStaticData().fontProperties, rewardCount);
		}
		rewardGrid.Reposition();
		
		
		// Row completion events from orderDetails are handled at menu level to pick the next row.
		orderDetails.OrderCompleted += orderDetails_OrderCompleted;
		
	}
	
	
	void aos_OrderClicked(AirshipOrderScript order)
	{
		Select(order);	
		// Removing before adding keeps at most one subscription for the row, however many times it
		// is clicked.
		orderDetails.OrderCompleted -= order.HandleOrderCompleted;
		orderDetails.OrderCompleted += order.HandleOrderCompleted;
	}
	
	/// <summary>
	/// A row that loses selection stops hearing completions, so only the selected row reacts.
	/// </summary>
	void aos_SelectionChanged(AirshipOrderScript order, AirshipOrderScript.SelectedArgs e)
	{
		if(!e.Selected){
			orderDetails.OrderCompleted -= order.HandleOrderCompleted;	
		}
	}
	
	/// <summary>
	/// Marks the completed row and records an unfinished other row, stopping once both are known.
	/// With rows A unfinished and B completed, A is chosen; with B completed and C unfinished, C is
	/// chosen.
	/// </summary>
	void orderDetails_OrderCompleted (AirshipOrderDetails.OrderDetailArgs e)
	{
		AirshipOrderScript nextQuest = null;
		bool matchFound = false;
		for(int i=0; i<orderGrid.transform.childCount; i++)
		{
			AirshipOrderScript aos = orderGrid.transform.GetChild(i).GetComponent<AirshipOrderScript>();
			if(aos.StoredQuest == e.quest)
			{
				aos.SetComplete(e.quest.IsDone);
				matchFound = true;
			}
			else if (!aos.StoredQuest.IsDone)
			{
				nextQuest = aos;
			}
			if(matchFound && nextQuest)
			{break;}
		}
		// With no unfinished row left, the completion animation plays only once the master order
		// itself is done.
		if(nextQuest != null)
		{
			nextQuest.Select();
		}
		else if (masterQuest.IsDone)
		{
			animator.SetBool("OrderComplete", masterQuest.IsDone);
		}
	}
	
	/// <summary>
	/// Every row is updated so exactly one row, the given one, stays selected.
	/// </summary>
	void Select(AirshipOrderScript aos)
	{
		for(int i=0; i<orderGrid.transform.childCount; i++)
		{
			AirshipOrderScript otherAOS = orderGrid.transform.GetChild(i).GetComponent<AirshipOrderScript>();
			otherAOS.SetSelected(otherAOS == aos);
		}
		
		orderDetails.ShowDetails(aos.StoredQuest);
	}
	
	/// <summary>
	/// Rewards are read before commandExecute runs; the menu pops only when at least one reward was
	/// granted.
	/// </summary>
	public void CompleteQuest()
	{
		Game.Shared.Command.ServerCommand c = GameServerState.Instance.orderComplete(target.InstanceItem);
		if(masterQuestCompleteOffer == null)
		{
			masterQuestCompleteOffer = GameServerState.Instance.findBestOffer(c);
		}
		GameServerState.Instance.applyOffer(c, masterQuestCompleteOffer);
		bool valid = GameServerState.Instance.isValidCommand(c, false);
		if(valid)
		{	
			IList<InventoryEntity> rewards =GameServerState.Instance.commandReward(c);			
			GameServerState.Instance.commandExecute(c);
			if(rewards.Count > 0)
			{
				foreach(InventoryEntity reward in rewards)
				{
					UIManager.Instance.hud.ItemGained(target.gameObject, reward);
				}
				UIManager.Instance.PopMenu();
			}
		}
	}
	
	/// <summary>
	/// Uses the same command set-up as CompleteQuest, but only activates the collect button; it
	/// never hides it.
	/// </summary>
	void UpdateCompleteButton()
	{
		Game.Shared.Command.ServerCommand c = GameServerState.Instance.orderComplete(target.InstanceItem);
		if(masterQuestCompleteOffer == null)
		{
			masterQuestCompleteOffer = GameServerState.Instance.findBestOffer(c);
		}
		GameServerState.Instance.applyOffer(c, masterQuestCompleteOffer);
		bool valid = GameServerState.Instance.isValidCommand(c, false);
		if(valid)
		{	
			rewardCollectButton.SetActive(true);
		}
	}
	
	
}
