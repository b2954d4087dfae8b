/*
 * Fills a cave mission details panel for a chosen monster and starts that mission. Init must run
 * first, because ShowDetails and BeginMission both use the cave it stores. ShowDetails is a
 * coroutine: it clears the old reward icons, finds the cave's recipe, adds a fading icon for each
 * loot table, and shows the recipe's base time. BeginMission then uses the monster from the most
 * recent ShowDetails. Show and Hide run the panel's alpha and scale tweens forward or in reverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Shared;
using UnityEngine;

public class CaveMissionDetails : MonoBehaviour {

	public GameObject rewardPrefab;
	public UILabel timeLabel;
	public UIGrid rewardGrid; 
	public UIButton beginButton; 
	public GameObject loadingSpinner;

	private TweenAlpha alphaTween;
	private TweenScale scaleTween;
	private Monster selectedMonster;
	private UICave caveEntity;
	
	public bool IsHidden() {
		// A panel that is fully transparent but still fading in or out does not count as hidden.
		return GetComponent<UIWidget>().alpha == 0 && !(alphaTween.enabled || scaleTween.enabled);
	}

	void Awake() {
		alphaTween = GetComponent<TweenAlpha>();
		scaleTween = GetComponent<TweenScale>();
	}

	public void Init(UICave entity) {
		caveEntity = entity;
	}

	public IEnumerator ShowDetails(Monster monster) {

		//clear reward icons
		while (rewardGrid.transform.childCount > 0) {
			NGUITools.Destroy(rewardGrid.transform.GetChild(0).gameObject);
		}
		
		//display spinner while calculting loot tables

		loadingSpinner.SetActive(true);
		// Waits one frame so the spinner can appear before the loot tables are worked through.
		yield return null;
		
		selectedMonster = monster;

		Game.RecipeStatic recipe = GameServerState.Instance.findCaveRecipe(caveEntity.InstanceItem as Game.Structure,monster);
			
		//create a new reward icon for each item in the recipe
		int rewardTableCounter = 0;

		foreach(InventoryEntity irt in recipe.getRewards()) {
			if(irt.getItemCategory() == EntityType.LOOT_TABLE) {
				LootTableStatic subTable = GameServerState.Instance.getStaticData().lootTable(irt.getDatabaseID());
				EntityStatic currentEntity = null;
				float totalProbability = 0f;
				float successProbability = 0f;
				foreach (LootItemStatic lis in subTable.getLootItems()) {
					// The last item at or below the player's level wins, but every item adds to
					// the total. With probabilities 10, 30 and 60, where only the first two
					// qualify, the chance is 30/100 = 0.3.
					if (lis.getEntity() != null && lis.getEntity().getLevel() <= GameServerState.Instance.getPlayerLevel()) {
						currentEntity = lis.getEntity();
						successProbability = lis.getProbability();
					}
					totalProbability += lis.getProbability();

					// Yields after each loot item, so the work is spread over several frames.
					yield return null; // Time Budget 1
				}
				// A table with no item the player qualifies for gets no icon and does not move the
				// delay counter.
				if (currentEntity != null) {
					List<float> lootTableProb = new List<float>();
					lootTableProb.Add(successProbability/totalProbability);

					GameObject reward = NGUITools.AddChild(rewardGrid.gameObject, rewardPrefab);
					reward.GetComponent<CaveRewardEntry>().Init(currentEntity,lootTableProb);
					// The third icon shown waits 0.5 seconds before fading in.
					reward.GetComponent<TweenAlpha>().delay = (rewardTableCounter * 0.25f); // every 0.25 seconds is added to the next reward
					rewardTableCounter++;

				}
			}
			yield return null; 
		}
		
		//refresh the grid
		rewardGrid.Reposition();

		//play the tween for all childern
		for (int i = 0; i < rewardGrid.transform.childCount; i++) {
			rewardGrid.transform.GetChild(i).GetComponent<TweenAlpha>().PlayForward();
		}

		loadingSpinner.SetActive(false);

		//calculate the time (has to be done after the initial loop to ensure all time modifiers are run)
		timeLabel.text = TimeSpan.FromSeconds(recipe.getBaseTime()).ToString();
		
		TweenScale ts = timeLabel.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();
		yield return null;
	}

	public void BeginMission() {
		// The menu stays open if the cave turns the mission down.
		if(caveEntity.BeginMission(selectedMonster)) {
			UIManager.Instance.PopMenu();
		}
	}
	
	public void Show() {
		alphaTween.PlayForward();
		scaleTween.PlayForward();
	}

	public void Hide() {
		alphaTween.PlayReverse();
		scaleTween.PlayReverse();
	}
}
