/*
 * Fills one achievement row in the goals menu, either from a live quest or from a static quest
 * whose chain is already finished. Both entry points run the base setup, decide whether the
 * collect button shows, then call Init. Init fills the objectives, the reward slots and the
 * progress bar, and the progress step ends by picking the tier star from the length of the quest's
 * follow-up chain. CollectAchievement runs the collect command through the game server state,
 * shows the items gained and notifies the OnGoalCollected listeners.
 */
using UnityEngine;
using System.Collections;
using Game;
using Game.Shared;
using Game.Shared.Command;
using System.Linq;

public class AchievementListEntry : GoalListEntry
{
	public UIProgressBar progressBar;
	
	public AlphaSprite bronzeStarSprite;
	public AlphaSprite silverStarSprite;
	public AlphaSprite goldStarSprite;
	public UI2DSprite currentGoalStar;
		
	public UI2DSprite bronzeAwardSprite;
	public UI2DSprite silverAwardSprite;
	public UI2DSprite goldAwardSprite;
	
	public AchievementReward[] rewards;
	
	public GameObject collectButton;
	
	public UILabel progressBarText;

	/// <summary>
	/// Added to both the logged count and the goal count of the quest whose ID is SILVER_COIN_ID,
	/// so its bar and label measure from this base rather than from zero.
	/// </summary>
	private const int SILVER_COIN_OFFSET = 250000;
	private const int SILVER_COIN_ID = 138;

	private const int GOLD_COIN_OFFSET = 1000000;
	private const int GOLD_COIN_ID = 5;

	public override void AddEntry(Quest quest, GoalMenuScript menu)
	{
		base.AddEntry(quest, menu);
		
		// The button shows only for a done quest that the active player has not collected yet,
		// which is the case CollectAchievement acts on.
		collectButton.SetActive(quest.IsDone && !GameServerState.Instance.getQuestManager().isQuestCollected(GameServerState.Instance.getActivePlayer(), quest.getStaticQuest()));
		
		Init();
	}
	
	public override void AddCompletedEntry(QuestStatic questStatic, GoalMenuScript menu)
	{
		base.AddCompletedEntry(questStatic, menu);
		
		// The menu builds these rows only for chains already collected, so no collect button is
		// offered.
		collectButton.SetActive(false);
		
		Init();
	}
	
	/// <summary>
	/// Runs after the base setup because every step reads questStatic, and UpdateProgress also
	/// reads quest before it calls PopulateStars.
	/// </summary>
	private void Init()
	{
		PopulateObjectives();
		AddRewards();
		UpdateProgress();
	}
	
	private void PopulateObjectives()
	{
		// Single and BooleanAND goals become one objective built from the whole goal; any other
		// type lists each sub-goal under its own index, e.g. three sub-goals give objectives 0, 1
		// and 2.
		if (questStatic.goals.goalType == QuestGoalBase.GoalType.Single ||
			    questStatic.goals.goalType == QuestGoalBase.GoalType.BooleanAND)
		{
		    this.AddObjective(questStatic.goals, 0);
        }
        else
        {
			for (int i = 0; i < questStatic.goals.Count; i ++)
			{
                this.AddObjective(questStatic.goals.get(i), i);
			}
		 }
	 }

    private void AddObjective(QuestGoalBase objective, int objectiveIndex)
	{
        AddObjective(objective, objectiveIndex, true);
    }
    
    private void AddRewards()
	{
		// Walks the fixed UI slots, not the quest's rewards: with three slots and two rewards the
		// third slot is blanked, and rewards beyond the slot count are not shown.
		for (int i = 0; i < rewards.Length; i ++)
		{
			if (i < questStatic.rewards.Count)
			{
				// Image
				rewards[i].sprite.load(questStatic.rewards[i].getStaticData().IconRef);
				
				// Text
				rewards[i].text.text = questStatic.rewards[i].getCount().ToString();
			}
			else
			{
				// Both the image and the text are cleared so an unused slot shows nothing.
				rewards[i].sprite.sprite2D = null;
				rewards[i].text.text = string.Empty;
			}
		}
	}
	
	private void UpdateProgress()
	{
		// A bar is shown only while a live quest is unfinished; finished quests and rows built
		// from static data hide the bar, its label and the current-goal star.
		if (quest != null && !quest.IsDone)
		{
			// Silver Coins.
			if (quest.getStaticQuest().getDatabaseID() == SILVER_COIN_ID)
			{
				// Both sides get the same offset, e.g. a log of 1,000 against a goal of 5,000
				// shows 251,000 / 255,000 and a bar value of about 0.98 instead of 0.2.
				progressBar.value = (float)(quest.log.count + SILVER_COIN_OFFSET) / (float)(quest.getStaticQuest().goals.count.count + SILVER_COIN_OFFSET);
				progressBarText.text = (quest.log.count + SILVER_COIN_OFFSET).ToString("N0") + " / " + (quest.getStaticQuest().goals.count.count + SILVER_COIN_OFFSET).ToString("N0");
			}
			// Gold Coins.
			else if (quest.getStaticQuest().getDatabaseID() == GOLD_COIN_ID)
			{
				progressBar.value = (float)(quest.log.count + GOLD_COIN_OFFSET) / (float)(quest.getStaticQuest().goals.count.count + GOLD_COIN_OFFSET);
				progressBarText.text = (quest.log.count + GOLD_COIN_OFFSET).ToString("N0") + " / " + (quest.getStaticQuest().goals.count.count + GOLD_COIN_OFFSET).ToString("N0");
			}
			else
			{
				// Plain ratio of logged count to goal count; N0 adds thousand separators to the
				// label.
				progressBar.value = (float)quest.log.count / (float)quest.getStaticQuest().goals.count.count;
				progressBarText.text = quest.log.count.ToString("N0") + " / " + quest.getStaticQuest().goals.count.count.ToString("N0");
			}
		}
		else
		{
			progressBarText.gameObject.SetActive(false);
			progressBar.gameObject.SetActive(false);
			currentGoalStar.gameObject.SetActive(false);
		}
		
		// Star To Display
		PopulateStars();
		
	}
	
	private void PopulateStars()
	{
		// Awards are reset first, then each branch lights the awards below the current tier, plus
		// the current one when quest is null or done.
		bronzeAwardSprite.gameObject.SetActive(false);
		silverAwardSprite.gameObject.SetActive(false);
		goldAwardSprite.gameObject.SetActive(false);
		
		// Bronze stars.
		if (this.getChainLength(questStatic) > 2)
		{
			currentGoalStar.sprite2D = bronzeStarSprite;
			
			// If this is a "completed" achievement, we have the final one.
			// If not, quest could be null, or if it's completed it holds the highest level attained.
			if (quest == null || (quest != null && quest.IsDone))
			{
				bronzeAwardSprite.gameObject.SetActive(true);
			}
		}
		// Silver stars.
		else if (questStatic.next.Length > 0)
		{
			currentGoalStar.sprite2D = silverStarSprite;
			bronzeAwardSprite.gameObject.SetActive(true);
			
			if (quest == null || (quest != null && quest.IsDone))
			{
				silverAwardSprite.gameObject.SetActive(true);
			}
		}
		// Gold stars.
		else
		{
			currentGoalStar.sprite2D = goldStarSprite;
			
			bronzeAwardSprite.gameObject.SetActive(true);
			silverAwardSprite.gameObject.SetActive(true);
			
			// If this is a "completed" achievement, we have the final one.
			// If not, quest could be null, or if it's completed it holds the highest level attained.
			if (quest == null || (quest != null && quest.IsDone))
			{
				goldAwardSprite.gameObject.SetActive(true);
			}
		}
	}
	
	#region Events
	public void CollectAchievement()
	{
		// The best offer is applied to the collect command before validation, and nothing is
		// rewarded or executed unless validation returns OK.
		GameAchievementCollect achievementCollect = GameServerState.Instance.achievementCollect(this.quest);
		Offer offer = GameServerState.Instance.findBestOffer(achievementCollect);
		GameServerState.Instance.applyOffer(achievementCollect, offer);
		
		if (GameServerState.Instance.commandValidate(achievementCollect) == ServerCommand.ValidationCode.OK)
		{
			// The reward list is read before the command executes, then shown and handed back
			// through ReturnInventoryEntityList after the loop.
			System.Collections.Generic.IList<InventoryEntity> gainedItems = GameServerState.Instance.commandReward(achievementCollect);
			GameServerState.Instance.commandExecute(achievementCollect);

            for (int i = 0; i < gainedItems.Count; ++i )
            {
                // Entries without static data have nothing to show in the HUD and are skipped.
                if (gainedItems[i].getStaticData() == null) // gold coins
                    continue;

                // Items marked visible in the inventory pass the UI manager object to ItemGained;
                // the others pass null.
                UIManager.Instance.hud.ItemGained(gainedItems[i].getInventoryVisible() ? UIManager.Instance.gameObject : null
                    , gainedItems[i], false);
            }
            GameServerState.ReturnInventoryEntityList(gainedItems);
			
			// The menu's handler unhooks this row, destroys it and starts a repopulate; menu is
			// still used afterwards to play the particles.
			for (int i = 0; i < OnGoalCollected.Count; i ++)
			{
				OnGoalCollected[i](this);
			}

			menu.particles.Play();
		}
	}
	#endregion
	
	/// <summary>
	/// Counts the quests on the path that follows next[0], root included, and returns 0 when root
	/// has no follow-up. Example: root → A → B gives 3, root → A gives 2.
	/// </summary>
	private int getChainLength(QuestStatic root)
	{
        int result = 0;

        if (root.next.Length == 0)
        {
            return result;
        }
        
        while (root != null)
        {
            result ++;

            if (root.next.Length > 0)
            {
                root = root.next[0];
            }
            else
            {
                root = null;
            }
        }

        return result;
	}
}
