/*
 * Manages the crafting queue panel for one structure. Init stores the structure and starts a
 * coroutine that builds one slot for each of the structure's maximum slots, spreading the work
 * across frames. Each frame, Update syncs slot contents from the server crafting progress through
 * Refresh, then pushes timing to the slot being crafted, marks earlier slots complete and hands
 * the active slot to the main timer. Recipes dragged from a list are queued when the pointer
 * passes over the next open slot, using a find-offer, apply-offer, validate, execute sequence on
 * the game server state. Unlocking a slot and cancelling a craft use the same sequence behind a
 * confirmation popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Shared;
using System;
using Game.Shared.Command;
using UnityCommon.Singleton;
using DG.Tweening;

public class ConstructorQueueScript : MonoBehaviour {

	private const float TWEEN_DELAY = 0.025f;
	
	public GameObject queueSlotPrefab;
	public UIGrid grid;
	public MainQueueTimerScript mainTimer;

	/// <summary>
	/// Set only in Init; Update, Refresh and every command builder read its InstanceItem.
	/// </summary>
	private UIStructure targetStructure;

	// QueueSlot 2.0
	private List<QueueSlotScript> queueSlots;
	/// <summary>
	/// The first locked slot, the only locked one shown with an unlock button; locked slots after
	/// it stay inactive until it is unlocked.
	/// </summary>
	private QueueSlotScript lockedQueueSlot;
	/// <summary>
	/// Slot last handed to mainTimer; Update compares against it so DisplayQueueSlot is called only
	/// when the in-progress index changes.
	/// </summary>
	private QueueSlotScript activeQueueSlot;

	/// <summary>
	/// Cached drop target, refreshed by UpdateDropBounds when a drag starts and after each
	/// successful queue add; null when every unlocked slot is queued.
	/// </summary>
	private QueueSlotScript nextOpenQueueSlot;
	private Bounds dropBounds;

	/// <summary>
	/// Offer found when the unlock confirmation is shown, reused when the player confirms and then
	/// cleared.
	/// </summary>
	private Offer unlockSlotOffer;
	
	public QueueSlotScript LockedQueueSlot {
		get { return lockedQueueSlot; }
	}

	public UIStructure TargetStructure {
		get { return targetStructure; }
	}

	// events
	public delegate void CraftItemQueuedDelegate(DraggableUIElement sender);
	/// <summary>
	/// Raised only after a dragged recipe was validated and executed.
	/// </summary>
	public event CraftItemQueuedDelegate CraftItemQueued;
	public delegate void CraftItemQueueFailedDelegate(GameCraftQueueAdd command, RecipeStatic recipeStatic);
	/// <summary>
	/// Raised only for REQUIREMENTS_NOT_MET; other failures are reported here directly or ignored.
	/// </summary>
	public event CraftItemQueueFailedDelegate CraftItemQueueFailed;

	/// <summary>
	/// queueSlots is created here and read by Update every frame, so Init must run before this
	/// component starts updating.
	/// </summary>
	public void Init(UIStructure targetStructure) {
		dropBounds = new Bounds();

		queueSlots = new List<QueueSlotScript>();
		
		this.targetStructure = targetStructure;
		// Populate fills queueSlots over several frames, so Update and Refresh can run while the
		// list is only partly built.
		StartCoroutine(Populate());
	}

	void Update() {
		Refresh();
		
		CraftingProgress craftingProgress;
		bool success = GameServerState.Instance.craftingProgress(targetStructure.InstanceItem, out craftingProgress);
		
		// complete is the index of the item now being crafted. Example: queued 3, complete 1 means
		// slot 0 is done and slot 1 gets elapsed seconds against currentRequired.
		if (craftingProgress.queued > 0 && craftingProgress.complete != craftingProgress.queued) {
			long updatedTime = craftingProgress.currentStart.elapsedSeconds(GameServerState.Instance.getTime());
			long requiredTime = craftingProgress.currentRequired;
			// calculate complete time
			ServerTime completeTime = craftingProgress.currentStart;
			completeTime.addSeconds(craftingProgress.currentRequired);

			// The current slot may not exist yet while Populate is still creating slots.
			if ((int)craftingProgress.complete >= queueSlots.Count) {
				return;
			}

			// Earlier slots are forced to full progress and the timer retargeted only when the
			// in-progress index moves on, not on every frame.
			if (activeQueueSlot != queueSlots[(int)craftingProgress.complete]) {
				// set all previous queueslots to be complete
				for (int i = 0; i < craftingProgress.complete; i++) {
					queueSlots[i].UpdateProgress(1, 1);
				}

				activeQueueSlot = queueSlots[(int)craftingProgress.complete];
				mainTimer.DisplayQueueSlot(activeQueueSlot);
			}
			
			queueSlots[(int)craftingProgress.complete].UpdateProgress(updatedTime, requiredTime); 
		} else if (craftingProgress.queued > 0 && craftingProgress.complete == craftingProgress.queued && mainTimer.ActiveQueueSlot != null && mainTimer.ActiveQueueSlot.Completion < 1) {
			queueSlots[(int)craftingProgress.complete - 1].UpdateProgress(1, 1);
		} else {
			// Remaining cases (nothing queued, or the timer already shows completion) mark every
			// finished slot as full, bounded by the slots built so far.
			for (int i = 0; i < craftingProgress.complete && i < queueSlots.Count; i++) {
				queueSlots[i].UpdateProgress(1, 1);
			}
		}
	}

	/// <summary>
	/// numSlots is how many slots are unlocked and totalSlots the static maximum. Example: 3
	/// unlocked of 6 gives slots 0 to 2 unlocked, slot 3 locked with the unlock button, slots 4 and
	/// 5 hidden. When numSlots equals totalSlots no slot is made the locked slot, so
	/// lockedQueueSlot stays null.
	/// </summary>
	private IEnumerator Populate() {
		int numSlots = (int)((Structure)targetStructure.InstanceItem).craftingQueue.getSlotCount();
		int totalSlots = (int)((StructureStatic)targetStructure.InstanceItem.getStaticData()).maxSlotCount;
		System.DateTime startTime = System.DateTime.Now;

		for (int i = 0; i < totalSlots; i++) {
			GameObject go = NGUITools.AddChild(this.grid.gameObject, queueSlotPrefab);
			go.gameObject.name = "queue_slot_" + i;
			
			// add cancel crafting callbacks
			QueueSlotScript qss = go.GetComponent<QueueSlotScript>();
			// Each slot's cancel request is routed here; OnDestroy removes these subscriptions.
			qss.OnCancelCraftingRequested += qss_OnCancelCraftingRequested;
			
			if (i < numSlots) {
				qss.Init(this, false, i);
			} else {
				qss.Init(this, true, i);

				if (i == numSlots) {
					lockedQueueSlot = qss;
					qss.ShowUnlockButton();
				} else {
					qss.gameObject.SetActive(false);
				}
			}
			
			queueSlots.Add(qss);

			// Yields once 16 ms have passed since the last yield, about one frame at 60 fps, so a
			// long slot list does not stall a single frame.
			if((System.DateTime.Now - startTime).TotalMilliseconds >= 16){
				yield return null;
				startTime = System.DateTime.Now;
			}
		}

		// Contents and grid layout are applied once after the last slot exists, so the reposition
		// accounts for the hidden slots.
		Refresh();
		grid.Reposition();
	}
	
	/// <summary>
	/// Slot i shows the first reward of the i-th queued recipe; slots at or past the queued count
	/// are emptied if they still hold an item. A recipe with no rewards ends the pass early,
	/// leaving later slots unchanged.
	/// </summary>
	private void Refresh() {
		if (targetStructure == null || targetStructure.InstanceItem == null) {
			Debug.Log("ConstructorQueueScript: targetStructure or InstanceItem is null.");
			return;
		}

		//Crafting Progress
		CraftingProgress craftingProgress;
		bool success = GameServerState.Instance.craftingProgress(targetStructure.InstanceItem, out craftingProgress);

		if(success == false) {
			Debug.Log("ConstructorQueueScript: Crafting progress is null.");
			return;
		}
		
		//For each queue script
		for (int i = 0; i < queueSlots.Count; i++) {
			//Check queued count
			if (craftingProgress.queued > i) {
				//If the queue is greater than the index
				//We should be holding an item
				var test = GameServerState.Instance.getStaticData().recipe(craftingProgress.queuedItems[i]);

				if (test.getRewards().Count == 0) {
					Debug.Log("ConstructorQueueScript: No crafting rewards found.");
					return;
				}
				// Only the first reward is shown, with its count as the slot's quantity.
				var reward = GameServerState.Instance.getStaticData().recipe(craftingProgress.queuedItems[i]).getRewards()[0];
				queueSlots[i].SetItem(reward.getDatabaseID(), (int)reward.getCount());
			} else {
				//If the queue is not greater than the index
				//We should not be holding an item
				//If we are, remove it
				if (queueSlots[i].EntityStatic != null) {
					queueSlots[i].SetEmpty();
				}
			}
		}
	}
	
	/// <summary>
	/// Both toggles act on the single locked slot that currently shows the unlock button.
	/// </summary>
	public void EnableQueueSlotUnlock() {
		lockedQueueSlot.EnableUnlockButton();
	}
	
	public void DisableQueueSlotUnlock() {
		lockedQueueSlot.DisableUnlockButton();
	}
	
	/// <summary>
	/// Only prices the unlock and asks for confirmation; the command runs in
	/// ConfirmationScript_OnConfirmationSubmission.
	/// </summary>
	public void UnlockQueueSlot() {
		string confirmationText = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_UNLOCK_QUEUE_SLOT");

		// get cost
		GameStructureAddSlot command = GameServerState.Instance.structureAddSlot(targetStructure.InstanceItem);
		unlockSlotOffer = GameServerState.Instance.findBestOffer(command);
		// The offer is applied before commandCost so the price read back matches what the
		// confirmation handler charges when it reapplies the same offer.
		GameServerState.Instance.applyOffer(command, unlockSlotOffer);
		System.Collections.Generic.List<InventoryEntity> cost = GameServerState.Instance.commandCost(command);

		// Stays 0 when the cost contains no diamond entry.
		int diamonds = 0;
		for (int i = 0; i < cost.Count; i ++) {
			if (cost[i].getStaticData() == GameServerState.Instance.getStaticData().getPlayerStaticState().getDiamonds()) {
				diamonds = (int)cost[i].getCount();
				break;
			}
		}

		// Every {DIAMOND_QUANTITY} placeholder in the localized text becomes the diamond amount.
		Regex rItemName = new Regex(@"{DIAMOND_QUANTITY}");
		confirmationText = rItemName.Replace(confirmationText, diamonds.ToString());
		
		GameObject confirmationPopup = UIManager.Instance.DisplayConfirmation(confirmationText);
		// The handler unsubscribes itself, so each popup fires it once.
		confirmationPopup.GetComponent<ConfirmationScript>().ConfirmationSubmitted += ConfirmationScript_OnConfirmationSubmission;
	}
	
	/// <summary>
	/// Builds a fresh add-slot command and reuses the stored offer, or finds one if none is stored.
	/// On success the cost is taken, the slot unlocked and the next slot in the list becomes the
	/// locked slot, activated and given the unlock button; if the unlocked slot was the last,
	/// lockedQueueSlot keeps pointing at it. Currency shortfalls open the buy-currency screen;
	/// other codes show a notification keyed "ERROR_" plus the code name.
	/// </summary>
	private void ConfirmationScript_OnConfirmationSubmission(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args) {
		sender.ConfirmationSubmitted -= ConfirmationScript_OnConfirmationSubmission;
		
		if (args.confirmed && lockedQueueSlot != null) {
			GameStructureAddSlot command = GameServerState.Instance.structureAddSlot(targetStructure.InstanceItem);
			if (unlockSlotOffer == null) {
				unlockSlotOffer = GameServerState.Instance.findBestOffer(command);
			}
			GameServerState.Instance.applyOffer(command, unlockSlotOffer);
			// Cleared so the next unlock looks up its offer afresh.
			unlockSlotOffer = null;
			ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);
			if (validationCode == ServerCommand.ValidationCode.SUCCESS) {
				// Cost is read before commandExecute and then passed to the HUD as removed items.
				System.Collections.Generic.List<InventoryEntity> cost = GameServerState.Instance.commandCost(command);
				GameServerState.Instance.commandExecute(command);
				UIManager.Instance.hud.ItemRemoved(cost);
				lockedQueueSlot.Unlock();
				
				int index = queueSlots.IndexOf(lockedQueueSlot);
				
				if (index < queueSlots.Count - 1) {
					lockedQueueSlot = queueSlots[index + 1];
					lockedQueueSlot.gameObject.SetActive(true);
					lockedQueueSlot.ShowUnlockButton();
					grid.Reposition();
				}
			} else if (validationCode == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
				UIManager.Instance.DisplayBuyCurrency("ERROR_" + validationCode.ToString(), command);
				AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
			} else {
				UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
				AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
			}
		}
	}
	
	/// <summary>
	/// Destroys the whole panel; OnDestroy then detaches the slot cancel handlers.
	/// </summary>
	public void PopEventHandler(object sender, EventArgs e) {
		NGUITools.Destroy(gameObject);
	}
	
	#region Dragging Callbacks
	/// <summary>
	/// The next open slot is the one at the queued count, valid only while that is below the
	/// unlocked slot count. Example: 4 unlocked and 2 queued returns grid child 2; 4 queued returns
	/// null. Relies on grid children being in creation order.
	/// </summary>
	private QueueSlotScript NextOpenQueueSlot() {
		CraftingProgress cp;
		bool success = GameServerState.Instance.craftingProgress(TargetStructure.InstanceItem, out cp);
		int numItemsBeingCrafted = (int) cp.queued;
		Structure structure = TargetStructure.InstanceItem as Structure;
		int queueSize = (int) structure.craftingQueue.getSlotCount();
		if (numItemsBeingCrafted < queueSize) {
			return grid.transform.GetChild(numItemsBeingCrafted).GetComponent<QueueSlotScript>();
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Highlights the drop target, dims the other slots and starts listening to drag updates for
	/// this recipe.
	/// </summary>
	public void ElementGrabbed(BladeEntryRecipe entry) {
		QueueSlotScript qss = NextOpenQueueSlot();
		UpdateDropBounds();
		Highlight(qss);
		// Removed again in ElementDropped, or in ElementDragged after a level or requirements
		// failure.
		entry.RecipeDragged += ElementDragged;
	}

	public void ElementDropped(BladeEntryRecipe entry) {
		Unhighlight();
		entry.RecipeDragged -= ElementDragged;
	}

	/// <summary>
	/// Runs on every drag update. After a successful add the target moves to the following slot and
	/// the subscription stays, so dragging onto that slot queues another copy.
	/// </summary>
	public void ElementDragged(BladeEntryRecipe recipe) {
		if (nextOpenQueueSlot != null && recipe.DraggableUIElement.IsOver(nextOpenQueueSlot.gameObject)) {
			RecipeStatic recipeStatic = recipe.RecipeStatic;
			GameCraftQueueAdd command = GameServerState.Instance.craftQueueAdd(TargetStructure.InstanceItem, recipeStatic);
			Offer offer = GameServerState.Instance.findBestOffer(command);
			GameServerState.Instance.applyOffer(command, offer);
			ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);
			
			if (validationCode == ServerCommand.ValidationCode.SUCCESS) {
				System.Collections.Generic.List<InventoryEntity> cost = GameServerState.Instance.commandCost(command);
				GameServerState.Instance.commandExecute(command);
				UIManager.Instance.hud.ItemRemoved(cost);
				
				Unhighlight();
				QueueSlotScript qss = NextOpenQueueSlot();
				UpdateDropBounds();
				Highlight(qss);

				if (CraftItemQueued != null) {
					CraftItemQueued(recipe.DraggableUIElement);
				}
			} else if (validationCode == ServerCommand.ValidationCode.INSUFFICIENT_LEVEL) {
				recipe.RecipeDragged -= ElementDragged;

				// display insufficient level message
				string levelString = SOLVEDEXLocalization.Instance.getString("ERROR_INSUFFICIENT_LEVEL");
				Regex rItemName = new Regex(@"{REQUIRED_LEVEL}");
				// Every {REQUIRED_LEVEL} placeholder becomes the recipe's level.
				levelString = rItemName.Replace(levelString, recipeStatic.getLevel().ToString());
				UIManager.Instance.DisplayNotification(levelString);

			} else if (validationCode == ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET) {
				recipe.RecipeDragged -= ElementDragged;
				if (CraftItemQueueFailed != null) {
					CraftItemQueueFailed(command, recipeStatic);
				}
			}
		}
	}

	private void UpdateDropBounds() {
		nextOpenQueueSlot = NextOpenQueueSlot();
	}
	
	/// <summary>
	/// The target slot is highlighted; every other active slot is unhighlighted and tinted half
	/// grey, unless the target is locked, which leaves the others untouched. With no target (queue
	/// full) all active slots are dimmed.
	/// </summary>
	private void Highlight(QueueSlotScript qss) {
		foreach (Transform child in grid.GetChildList()) {
			if (child.gameObject.activeSelf == true) {
				QueueSlotScript otherQSS = child.GetComponent<QueueSlotScript>();
				if (otherQSS == qss) {
					otherQSS.SetHighlight(true);
				} else if (qss == null || qss.Locked == false) {
					otherQSS.SetHighlight(false);
					Color color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
					otherQSS.Tint(color);
				}
			}
		}
	}
	
	/// <summary>
	/// Active slots that are not highlighted get a tint of 2 per colour channel, then the highlight
	/// is cleared on all active slots.
	/// </summary>
	private void Unhighlight() {
		foreach (Transform child in grid.GetChildList()) {
			if (child.gameObject.activeSelf == true) {
				QueueSlotScript qss = child.GetComponent<QueueSlotScript>();
				if (qss.Highlighted == false) {
					Color color = new Color(2f, 2f, 2f, 1.0f);
					qss.Tint(color);
				}
				qss.SetHighlight(false);
			}
		}
	}

	/// <summary>
	/// Prepares a cancel command for the slot's index with the best offer applied, then shows a
	/// confirmation popup; the command, captured by the callback, is validated and executed only if
	/// the player confirms.
	/// </summary>
	private void qss_OnCancelCraftingRequested(QueueSlotScript queueSlot) {
		GameCraftQueueCancel command = GameServerState.Instance.craftQueueCancel(targetStructure.InstanceItem, queueSlot.SlotIndex);
		GameServerState.Instance.applyOffer(command, GameServerState.Instance.findBestOffer(command));
		IList<InventoryEntity> rewards = GameServerState.Instance.commandReward(command);
		
		// confirmation popup
		string confirmationText = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_CANCEL_CRAFT");
		// Every {ITEM_NAME} placeholder becomes the localized name of the slot's item.
		confirmationText = Regex.Replace(confirmationText, "{ITEM_NAME}", SOLVEDEXLocalization.Instance.getString(queueSlot.EntityStatic.getName()));

		CraftingProgress craftingProgress;
		bool success = GameServerState.Instance.craftingProgress(targetStructure.InstanceItem, out craftingProgress);

		CraftCancellationConfirmationScript confirmationPopup = UIManager.Instance.PushMenu("menu_craft_cancel_confirmation", UIManager.Instance.frontPopupRoot).GetComponent<CraftCancellationConfirmationScript>();
		confirmationPopup.QueueSlot = queueSlot;
		confirmationPopup.Init(confirmationText);
		confirmationPopup.SetItemSprite(queueSlot.EntityStatic.IconRef);
		confirmationPopup.SetCallback((confirmed) => {
			
			if (confirmed == true) {
				ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(command);
				
				if (validationCode == ServerCommand.ValidationCode.SUCCESS) {
					// execute
					GameServerState.Instance.commandExecute(command);
					Refresh();

					// After Refresh shifts items down, each filled slot from the cancelled index
					// on starts its sprite at the next slot's sprite and eases back over 0.5 s, so
					// items appear to slide along. Example: cancelling slot 1 of 4 queued animates
					// slots 1 and 2. The last slot has no neighbour and is skipped.
					for (int i = queueSlot.SlotIndex; i < queueSlots.Count; i++) {
						if (queueSlots[i].EntityStatic != null && i < queueSlots.Count - 1) {
							queueSlots[i].itemSprite.transform.position = queueSlots[i + 1].itemSprite.transform.position;
							queueSlots[i].itemSprite.transform.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.OutQuad);
						}
					}
				}
			}
		});

		// The rewards list goes back through ReturnInventoryEntityList once the popup is set up;
		// the callback does not use it.
		GameServerState.ReturnInventoryEntityList(rewards);
	}
	#endregion

	#region Cleanup
	private void OnDestroy() {
		for (int i = 0; i < queueSlots.Count; i++) {
			// Slots may already be destroyed when the panel is torn down, hence the check.
			if (queueSlots[i] != null) {
				queueSlots[i].OnCancelCraftingRequested -= qss_OnCancelCraftingRequested;
			}
		}
	}
	#endregion
}
