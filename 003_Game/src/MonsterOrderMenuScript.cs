/*
 * Shows a monster's order: the items it wants and the rewards it pays, or a countdown until the
 * order opens, and completes the order when a requirement is dropped on the monster. Init sizes
 * the menu, focuses the camera and calls DisplayOrder. DisplayOrder prepares a completion command
 * with an offer applied, then a coroutine rebuilds the requirement and reward grids from that
 * command's cost and reward. Dropping an entry onto the drop zone runs CompleteOrder; if
 * requirements are missing, it builds a diamond buy-out command that AutoCompleteOrder runs after
 * the player confirms. Grid touches and camera drags close the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Game;
using Game.Shared;
using Game.Shared.Command;
using Sirenix.OdinInspector;

public class MonsterOrderMenuScript : MenuScript
{
    /// <summary>
    /// Receives true when the completed monster was a favorite at completion time; the same flag
    /// picks the bonus completion sound.
    /// </summary>
    public delegate void OrderCompletedDelegate( bool wasFavorite );

    public GameObject recipeEntryPrefab;
    public GameObject rewardEntryPrefab;
	public UIGrid grid;
	public UIWidget reqFrame;
	public UIWidget rewardsWidget;
	public UIGrid rewardGrid;
	public DraggableUIGroup draggableGroup;
	public UILabel titleLabel;
	public UILabel countdownTimer;
	public UIDropZone dropZone;
	public ToggleFavoriteMonster favoriteToggle;
	public GameObject favoriteElements;
	public TutorialSet favoriteTutorial;

	/// <summary>
	/// Set only by the REQUIREMENTS_NOT_MET branch of CompleteOrder; AutoCompleteOrder depends on
	/// it being built first.
	/// </summary>
	private GameDiamondsBuyMissing buyMissingCommand;
	/// <summary>
	/// Rebuilt by each DisplayOrder call; both the grids and a drop on the zone use its cost,
	/// reward and applied offer.
	/// </summary>
	private GameOrderComplete completeOrderCommand;
	private bool lockOrder = false;
	/// <summary>
	/// Last favorite state shown, compared every frame in Update so the favorite visuals change
	/// only when the monster's flag flips.
	/// </summary>
	private bool isFavorite;
	private Quest order;

	/// <summary>
	/// Called when an order is completed, specify whether the order was favored.
	/// </summary>
	public event OrderCompletedDelegate OrderCompleted;
	
	/// <summary>
	/// Only affects entries built after it is set, because drag handlers are attached when
	/// DisplayOrderCo creates each entry.
	/// </summary>
	public bool BlockOrder {
		set { lockOrder = value; }
	}
    
	/// <summary>
	/// Does not call base.Start; it relies on Init having already set target, and hooks grid
	/// touches and camera drags to close the menu.
	/// </summary>
	protected override void Start () {
		target.Grid.GridTouched += PopEventHandler;
		Camera.main.GetComponent <CameraScroller>().CameraDragged += PopEventHandler;
		this.OrderCompleted += target.GetComponent <UIMonster>().MonsterOrderMenuScript_OrderCompleted;
	}

	private void Update () {
		// An inactive grid means the order is still counting down, so the server clock is polled
		// every frame until DisplayOrder can show the order.
		if(grid.gameObject.activeSelf == false) {
			if(GameServerState.Instance.getTime().elapsedTime(order.timer.startTime()) < 0){
				DisplayOrder(order);
			} else {
				// Milliseconds left; integer division by 1000 drops the fraction, e.g. 125400 ms
				// becomes 125 s and displays as 00:02:05.
				long curTime = order.timer.startTime().getLong() - GameServerState.Instance.getTime().getLong();
				countdownTimer.text = TimeSpan.FromSeconds(curTime/1000).ToString();
			}
		}
		
		if(isFavorite != (target.InstanceItem as Game.Monster).getFavorite()) {
			isFavorite = (target.InstanceItem as Game.Monster).getFavorite();
			DisplayFavoriteElements();
		}
	}
	
	// ================================================================================================================
	// Initialization -------------------------------------------------------------------------------------------------
	// ----------------------------------------------------------------------------------------------------------------
	public void Init(UIGameEntity target, Quest order){
		float scale = FindMaxScale();
		GetComponent<UIFollowPosition>().SetScaleRange(0.0f,scale);
		base.Init ();
		this.target = target;
		dropZone.Init (target, false);
		Camera.main.GetComponent<CameraScroller>().FocusOn(target, targetCameraOffset, targetCameraZoom, 1.0f);
		if (target is UIMonster) {
			((UIMonster)target).SetLevelBarVisible(true);
		}
		DisplayOrder (order);
		isFavorite = (target.InstanceItem as Game.Monster).getFavorite();
		DisplayFavoriteElements();
	}
	// Finds the distance to the side of the budget farm (the closest side of it to the monster's menu) then divides it by the width of the the monster menu
	// which gives us the perfect scale to fit the monster's menu as large as possible without going over the budget farm.
	private float FindMaxScale()
	{
		Transform parent = UIManager.Instance.hud.UIWorldElementRoot.transform;
		Bounds budgetFarmBounds = NGUIMath.CalculateRelativeWidgetBounds(parent, UIManager.Instance.hud.UIWorldElementBounds.transform);
		Bounds monsterMenu = NGUIMath.CalculateRelativeWidgetBounds(parent, transform);

		// ConstrainRect returns the offset that would move the menu rectangle inside the bounds;
		// its absolute size per axis is how far the menu sticks out.
		Vector2 overlapVector = NGUIMath.ConstrainRect(monsterMenu.min, monsterMenu.max, budgetFarmBounds.min, budgetFarmBounds.max);
		overlapVector = new Vector2( Mathf.Abs( overlapVector.x ), Mathf.Abs( overlapVector.y ) );
		UIWidget overlapWidget = GetComponent<UIWidget>();
		// Example: a menu 400 wide and 300 high that needs a 100 by 30 shift gives 0.75 and 0.9,
		// so the scale range tops out at 0.75.
		float x = ( overlapWidget.width - overlapVector.x ) / overlapWidget.width;
		float y = (overlapWidget.height - overlapVector.y) / overlapWidget.height;
		return x < y ? x : y;
	}
	
	/// <summary>
	/// Stores the order for Update, then stops early while the order is not active; Update calls
	/// DisplayOrder again once the server time allows.
	/// </summary>
	System.Collections.IEnumerator DisplayOrderCo(Quest order) {
	    this.order = order;

		bool active = (GameServerState.Instance.getTime().elapsedTime(order.timer.startTime()) < 0 );
		SetOrderActive(active);
		if(!active)
			yield break;
		
		draggableGroup.RemoveAll();
		// Each pass depends on NGUITools.Destroy detaching the child at once, so that childCount
		// falls and the loop ends.
		while(grid.transform.childCount > 0) {
			NGUITools.Destroy(grid.transform.GetChild(0).gameObject);
		}
		while(rewardGrid.transform.childCount > 0) {
			NGUITools.Destroy(rewardGrid.transform.GetChild(0).gameObject);
		}
		yield return new WaitForSeconds(0.6f);
		
		QuestGoal1 baseGoal = order.getStaticQuest().goals;
		// Cost and reward come from completeOrderCommand, so the offer applied in DisplayOrder is
		// already reflected in what is listed.
		List <Game.InventoryEntity> cost = GameServerState.Instance.commandCost(completeOrderCommand);
		System.Collections.Generic.IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(completeOrderCommand);
		
		if(baseGoal.HasGoals) {
			for(int x = 0; x < cost.Count; x++) {
				GameObject entry = NGUITools.AddChild(grid.gameObject, recipeEntryPrefab);
				EntityStatic itemEntity = cost[x].getStaticData();
				OrderRequirementEntry orderEntry = entry.GetComponent<OrderRequirementEntry>();
				orderEntry.Init(itemEntity, cost[x].getCount(), true);
				// Locked orders still show their entries but ignore drops, so dragging cannot
				// reach CompleteOrder.
				if(!lockOrder) {
					orderEntry.EntryDropped += OrderEntry_EntryDropped;
					orderEntry.EntryGrabbed += OrderEntry_EntryGrabbed;
				}
				orderEntry.DraggableUIElement.reparentTarget = UIManager.Instance.hud.UIWorldElementRoot.transform;
				draggableGroup.AddMember(orderEntry.itemSprite.GetComponent <DraggableUIElement>());
			}
			grid.Reposition();
		}
		for(int x = 0; x < rewards.Count; x++) {
			Game.InventoryEntity reward = rewards[x];
			// XP rewards are left out of the reward grid; counts use N0 formatting, so 1500 shows
			// as +1,500 under an English culture.
			if(!GameServerState.isXP(reward)) {
				GameObject rewardEntry = NGUITools.AddChild(rewardGrid.gameObject, rewardEntryPrefab);
				rewardEntry.GetComponentInChildren<UI2DSprite> ().load(reward.getStaticData().IconRef);
				UILabel rewardCount = rewardEntry.GetComponentInChildren <UILabel> ();
				rewardCount.text = "+" + reward.getCount().ToString("N0");
				FontProperties.ApplyProperties(reward.getStaticData().fontProperties, rewardCount);
			}
		}
		GameServerState.ReturnInventoryEntityList(rewards, true);
		rewardGrid.Reposition();
		GetComponent<Animator>().SetTrigger("Enter");
	}

	[Button]
	public void DisplayOrder(Quest order) {
		// Has to come before the coroutine, which reads this command's cost and reward; a stored
		// OrderCompleteOffer takes priority over searching for the best offer.
		completeOrderCommand = GameServerState.Instance.orderComplete(target.InstanceItem);		
		if(target is UIMonster){
			Offer currentOffer = (target as UIMonster).OrderCompleteOffer;
			if (currentOffer != null){				
				GameServerState.Instance.applyOffer(completeOrderCommand, currentOffer);
			}else{
				currentOffer = GameServerState.Instance.findBestOffer(completeOrderCommand, false);
				GameServerState.Instance.applyOffer(completeOrderCommand, currentOffer);
			}
		}
		StartCoroutine (DisplayOrderCo (order));
	}

	public override void Pop () {
		base.Pop ();
		draggableGroup.DestroyGroup();
		if (target is UIMonster) {
			((UIMonster)target).SetLevelBarVisible(false);
		}
		UIManager.Instance.hud.contextbar_.ShowDefault();
		Camera.main.GetComponent <CameraScroller>().CameraDragged -= PopEventHandler;
		target.Grid.GridTouched -= PopEventHandler;
		TransitionComplete();
	}
	
	void SetOrderActive(bool active) {
		rewardsWidget.gameObject.SetActive(active);
		Game.WorldEntity item = target.InstanceItem;
		// A hard cast: the target's InstanceItem has to be a Game.Monster or this throws.
		Game.Monster monster = (Game.Monster) item;
		string monsterName = monster.getName();
		// The localized title carries a %name% token, which the next line replaces with the
		// monster's name.
		titleLabel.text = UnityCommon.Singleton.SingletonBehaviour <SOLVEDEXLocalization>.Instance.getString(active ? "LABEL_MONSTER_WANTS" : "LABEL_ORDER_READY_IN");
		titleLabel.text = titleLabel.text.Replace("%name%", monster.getName());
		grid.gameObject.SetActive(active);
		countdownTimer.gameObject.SetActive(active != true);
	}
	
	// Events ------------------------------------------------
	private void PopEventHandler() {
		Camera.main.GetComponent <CameraScroller>().CameraDragged -= PopEventHandler;
		target.Grid.GridTouched -= PopEventHandler;
		// Removing a handler that was never added has no effect on a C# event, so repeating these
		// removals changes nothing.
		target.Grid.GridObjectSelected -= PopEventHandler;
		if(target) this.OrderCompleted -= target.GetComponent <UIMonster>().MonsterOrderMenuScript_OrderCompleted;
		UIManager.Instance.PopSpecificMenu(this.gameObject);
	}

	public void CompleteOrder(ServerCommand command) {
		//try to validate the command
		ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate (command);
		bool isFavorite = false;
		// Only SUCCESS and REQUIREMENTS_NOT_MET are handled; any other validation code leaves the
		// order untouched.
		if (code == ServerCommand.ValidationCode.SUCCESS) {
			Game.Monster monster = target.InstanceItem as Game.Monster;
			// Captured before executing so that a level gained from this order can be detected
			// afterwards.
			int oldLevel = monster.getLevel();
			IList <InventoryEntity> reward = GameServerState.Instance.commandReward(command);
			
			GameServerState.Instance.commandExecute (command);


			if (monster.getFavorite())
			{
				isFavorite = true;
				// The favorite refresh gets its own best offer and runs only if it validates; if
				// it fails, the completed order still stands.
				GameEntityRefreshFavorite favCommand = GameServerState.Instance.refreshFavorites(monster.getInstanceId());
				Offer currentOffer = GameServerState.Instance.findBestOffer(favCommand, false);
                GameServerState.Instance.applyOffer(favCommand, currentOffer);
				ServerCommand.ValidationCode favCode = GameServerState.Instance.commandValidate(favCommand);
				if(favCode == ServerCommand.ValidationCode.SUCCESS){
					GameServerState.Instance.commandExecute(favCommand);
				}
			}	


			// rewards UI don't require an itemSource
			if (reward != null) {
				UIManager.Instance.hud.ItemGained(target.gameObject, reward, false, null, null);
			}
			
			GameServerState.ReturnInventoryEntityList(reward, true);
			
			// Each goal of type MONSTER_FEED_ORDER is reported to the HUD as removed, using the
			// goal's value as the item id and its quantity as the count.
			for(int x = 0; x < order.data.goals.Count; x++) {
				QuestGoalBase goal = order.data.goals.get(x);
				if(goal.eventName == QuestEventName.MONSTER_FEED_ORDER) {
					InventoryEntity data = new InventoryEntity((int)goal.value,goal.quantity);
					UIManager.Instance.hud.ItemRemoved(data);
				}
			}

			
 			draggableGroup.DestroyGroup();
			// Raised only after the command has run and the requirement group is destroyed.
			if (OrderCompleted != null) {
				OrderCompleted(isFavorite);
			}
			
			if (isFavorite){
				AudioManager.PlaySound(target.GetComponent<UIMonster>().SoundMonsterBonusOrderComplete, AudioManager.SoundContext.ANY);	
			}else{
				AudioManager.PlaySound(target.GetComponent<UIMonster>().SoundMonsterOrderComplete, AudioManager.SoundContext.ANY);
			}
			
			// if monster has leveled up, play sound
			if (oldLevel < monster.getLevel()) {
				AudioManager.PlaySound(target.GetComponent<UIMonster>().SoundMonsterLevelUp, AudioManager.SoundContext.ANY);
			}
			
			(target as UIMonster).OrderCompleteOffer = null;
		} else if (code == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET) {
			// Built from completeOrderCommand rather than the command argument, so the buy-out
			// covers the order as currently displayed.
			buyMissingCommand =GameServerState.Instance.diamondBuyMissing(completeOrderCommand);
			var offer = GameServerState.Instance.findBestOffer(buyMissingCommand, false);
			GameServerState.Instance.applyOffer(buyMissingCommand, offer);
			string msg = UnityCommon.Singleton.SingletonBehaviour <SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_BUYOUT_ORDER");
			// The braces do not form a valid quantifier, so .NET matches {DIAMOND_COST} literally;
			// the first cost entry's count replaces it.
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("{DIAMOND_COST}");
			msg = regex.Replace(msg, GameServerState.Instance.commandCost(buyMissingCommand)[0].getCount().ToString());
			AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
			GameObject go = UIManager.Instance.DisplayBuyMaterials(msg, command);
			AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
			
			var script = go.GetComponent <BuyMaterialsConfirmationScript>();
			// Confirming the dialog leads to AutoCompleteOrder, which executes buyMissingCommand.
			script.ConfirmationSubmitted += new ConfirmationScript.ConfirmationSubmittedDelegate(ConfirmationScript_ConfirmationSubmitted);
			GameServerState.SendMetricEvent("buy_missing", "reason", "order");
		}
	}

	public void AutoCompleteOrder(){
		ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate (buyMissingCommand);
		if (code == ServerCommand.ValidationCode.SUCCESS) {
			// Re-enters CompleteOrder with the buy-out command, which takes the normal completion
			// path when it validates.
			CompleteOrder(buyMissingCommand);	
		} else {
			if (code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
                // The localization key is built from the code name, here
                // ERROR_INSUFFICIENT_CURRENCY.
                UIManager.Instance.DisplayBuyCurrency("ERROR_" + code.ToString(), buyMissingCommand);
			} else {
				UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
			}
			AudioManager.PlaySound(AllData.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
		}
	}
	
	public void CancelOrder(){
		var command = GameServerState.Instance.orderCancel(target.InstanceItem);
        
		var offer = GameServerState.Instance.findBestOffer(command, false); 
		GameServerState.Instance.applyOffer(command, offer);
		// The menu closes only when the cancel command validates; otherwise nothing visible
		// happens.
		if (GameServerState.Instance.isValidCommand (command, true)) {
			GameServerState.Instance.commandExecute (command);
			UIManager.Instance.PopMenu();
		}
	}
	
	void OrderEntry_EntryGrabbed (OrderRequirementEntry entry)
	{
		// The drop zone collider is enabled only while an entry is held; the drop handler switches
		// it off again whichever way the drop goes.
		dropZone.Collider.enabled = true;
	}

	void OrderEntry_EntryDropped (OrderRequirementEntry entry)
	{
		if (entry.DraggableUIElement.IsOver(dropZone.gameObject)) {
			CompleteOrder(completeOrderCommand);
		} else {
			entry.DraggableUIElement.ReturnToOrigin(false);
		}
		dropZone.Collider.enabled = false;
	}
	
	private void ConfirmationScript_ConfirmationSubmitted (object sender, ConfirmationScript.ConfirmationEventArgs args)
	{
		if(args.confirmed)
		{
			AutoCompleteOrder();
            UIManager.Instance.hud.GetComponent <HUDScript>().SetDiamonds(GameServerState.Instance.getPlayerInventory().count(GameServerState.DiamondsID()));
		}
	}
	
	protected override void TransitionComplete() {
		for(int x = 0; x < grid.transform.childCount; x++) {
			// Assumes every child of the grid carries an OrderRequirementEntry, as DisplayOrderCo
			// creates them.
			grid.transform.GetChild(x).GetComponent <OrderRequirementEntry>().CleanUp();
		}
		base.TransitionComplete();
	}
	
	private void DisplayFavoriteElements(){
		if(isFavorite){
			// Shows the multiplier with an x prefix, e.g. x2 for a gold multiplier of 2; the
			// favorite tutorial is skipped while visiting.
			favoriteElements.GetComponentInChildren <UILabel>().text = "x" + GameServerState.Instance.getStaticData().getPlayerStaticState().getFavoriteMonsterState().goldMultiplier.ToString();
			favoriteElements.GetComponent <TweenAlpha>().PlayForward();
			if (!GameServerState.Instance.isVisiting()) {
                UIManager.Instance.hud.LaunchTutorial(favoriteTutorial);
			}
		}else{
			favoriteElements.GetComponent <TweenAlpha>().PlayReverse();
		}
	}
}
