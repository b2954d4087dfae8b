/*
 * Manages a player's quests, achievements and orders: it feeds game events into each matching
 * quest, records quests as collected or removed, and builds orders whose goals are random feeding
 * requirements. Event handling goes through triggerEvent and retroactiveEvents, which call
 * processEvent on each eligible quest and then the virtual update hooks. The hooks are empty here,
 * so a derived class can react to progress. Players' quest lists, the order map and questRNG hold
 * all state except the active flag. The order builders read the static data and versions from
 * GameServerState.Instance, and each RNG draw they make moves later results from the same
 * per-player generator.
 */
using System;
using System.Collections.Generic;
using Game.Shared;

namespace Game.Shared {
public class QuestManagerBase
{
    public const int LAST_TUTORIAL_QUEST_ID = 75;

	/// <summary>
	/// When false, triggerEvent and retroactiveEvents return false at once without touching any
	/// quest. updateRetroactiveAchievements still walks all its data, but nothing it builds reaches
	/// a quest.
	/// </summary>
	private bool active = true;

	/// <summary>
	/// Size of the itemHistory buffers in the order builders. The structure builder caps its order
	/// count at 8 so every pick fits.
	/// </summary>
	private const int MAX_ORDER_SIZE = 8;

    public QuestManagerBase(PlayerStateBase player) {


    }

	public void setActive(bool active)
	{
		this.active = active;
	}

	public bool getActive()
	{
		return active;
	}


    /// <summary>
    /// Sends one batch of events to the player's active quests, then orders, then achievements, and
    /// returns true if any of them made progress. Quests and achievements flagged comingSoon, or
    /// whose timer is inactive at when, are skipped. Orders get no such filter and no update hook.
    /// </summary>
    public bool triggerEvent(PlayerStateBase player, ServerTime when, params QuestEvent[] eventList)
    {

		if (!active)
		{
			return false;
		}
        bool somethingTriggered = false;

        foreach (Quest quest in player.getActiveQuests())
        {
			if (quest.getStaticQuest().hasProperty(QuestStatic.Property.comingSoon)) continue;
			if (!quest.timer.isActiveAt(when))
			{
				continue;
			}
           
            QuestGoalBase completedGoal = null;
            // processEvent fills completedGoal by ref. The hook runs only when the event made
            // progress and also finished the quest.
            if (quest.processEvent(eventList, ref completedGoal)) {
                if (quest.IsDone) {
                    triggerEventUpdate(quest, completedGoal);
                }
                somethingTriggered = true;
            }
        }

		// Orders are keyed by an instance ID or an order ID, but only the Quest values matter
		// here.
		foreach (Quest quest in player.getOrderMap().Values)
		{
            QuestGoalBase completedGoal = null;
            if (quest.processEvent(eventList, ref completedGoal)) {
				somethingTriggered = true;
			}
		}

		foreach (Quest quest in player.getActiveAchievements())
		{
			if (quest.getStaticQuest().hasProperty(QuestStatic.Property.comingSoon)) continue;
			if (!quest.timer.isActiveAt(when))
			{
				continue;
			}

            QuestGoalBase completedGoal = null;
			if (quest.processEvent(eventList, ref completedGoal))
			{
				somethingTriggered = true;
				if (quest.IsDone) {
                    triggerAchievementUpdate(quest, completedGoal);
                }
			}
		}

        return somethingTriggered;
    }

	/// <summary>
	/// Replays the player's existing state as events so achievements can count progress made before
	/// they became active. It covers hatched monsters and placed decorations per island, coins
	/// beyond the starting amount, and decorations held in inventory.
	/// </summary>
	public void updateRetroactiveAchievements(PlayerState player)
	{
        //monsters
        List<IslandStatic> islands = GameServerState.Instance.getStaticData().islandList();
        for (int i = 0; i < islands.Count; i++) {
       
            List<Monster> monsterList = GameServerState.Instance.getPlayerMonsters(player, islands[i].getDatabaseID());
    		for (int p = 0; p < monsterList.Count; p++)
    		{
    			List<MonsterGene> genelist = (monsterList[p].getStaticData () as MonsterStatic).getGenes ();

    			// Two fixed events plus one per gene. A monster with 3 genes yields 5 events:
    			// hatch, island, and three HATCH_ELEMENT.
    			QuestEvent[] events = new QuestEvent[2 + genelist.Count];
    			events [0] = new QuestEvent (QuestEventName.MONSTER_HATCH, monsterList [p].getEntityDatabaseID());
                events [1] = new QuestEvent (QuestEventName.ISLAND_STATIC, monsterList [p].getIslandDatabaseID());

    			for (int g = 0; g < genelist.Count; g++) {
    				events [2 + g] = new QuestEvent (QuestEventName.HATCH_ELEMENT, genelist [g].getDatabaseID());
    			}
                retroactiveEvents (player, events);
            }

    
            //decorations
            IEnumerable<WorldEntity> decoItems = player.getIslandItems(islands[i].getDatabaseID());
    
            foreach(WorldEntity item in decoItems) {
    	       	EntityStatic itemStatic = item.getStaticData();

    		    if (itemStatic.getType() == EntityType.DECORATION) {
                    // Placed decorations are replayed as a buy with value 0, plus the decoration's
                    // static ID and its island.
                    retroactiveEvents (player, new QuestEvent(QuestEventName.ENTITY_BUY, 0), new QuestEvent(QuestEventName.DECORATION_STATIC, itemStatic.getDatabaseID()), new QuestEvent(QuestEventName.ISLAND_STATIC, item.getIslandDatabaseID()));
    		    }
            }
        }

    //inventory items - mostly intended to track raw material stockpiling
	
		QuestEvent ev = new QuestEvent(QuestEventName.IN_INVENTORY, GameServerStateBase.CoinsID());
        // Coins given at start are subtracted so only coins the player gained count toward
        // IN_INVENTORY. Only the first coin entry is used.
        List<InventoryEntity> startingInventory = GameServerState.Instance.getStaticData().getPlayerStaticState().StartingInventory;
        //find porioner of starting inventory that should be discounted (gold only right now)
        long discount = 0;
        for (int s = 0; s < startingInventory.Count; s++)
        {
            if (startingInventory[s].getDatabaseID() == GameServerStateBase.CoinsID())
            {
                discount = startingInventory[s].getCount();
                break;
            }
        }
    
		// One ev object is reused, with its count overwritten before it is sent.
		Inventory inventory = player.getInventory();

        for (int i = 0; i < inventory.getItemList().Count; i++) {
            
            if (inventory.getItemList()[i].getStaticData() == null) {
                continue;
            }
            
            if (inventory.getItemList()[i].getDatabaseID() == GameServerStateBase.CoinsID()) {
                // Example: 500 coins held with 100 at start gives 400. With only 80 held, the
                // result is clamped to 0 rather than going negative.
                long count = inventory.getItemList()[i].getCount() - discount;
                if (count < 0) {
                    count = 0;
                }
                // The long count is narrowed to int for the event.
                ev.setCount((int)count);
                retroactiveEvents (player, ev);
            }
            else if (inventory.getItemList()[i].getItemCategory() == EntityType.DECORATION) {
                // Decorations still in inventory are replayed like a purchase but without an
                // island event, since they are not placed.
                retroactiveEvents (player, new QuestEvent(QuestEventName.ENTITY_BUY, 0), new QuestEvent(QuestEventName.DECORATION_STATIC, inventory.getItemList()[i].getDatabaseID()));
            }
        }
	}

	/// <summary>
	/// Unlike triggerEvent, this checks only achievements and skips the comingSoon and timer
	/// filters. It calls triggerAchievementUpdate on any progress, not only when the achievement is
	/// done.
	/// </summary>
	private bool retroactiveEvents(PlayerStateBase player, params QuestEvent[] eventList)
	{
		if (!active)
		{
			return false;
		}
		bool somethingTriggered = false;
		
		foreach (Quest quest in player.getActiveAchievements())
		{
            QuestGoalBase completedGoal = null;
            if (quest.processEvent(eventList, ref completedGoal))
			{
				somethingTriggered = true;
                triggerAchievementUpdate(quest, completedGoal);
			}
		}
		return somethingTriggered;
	}

	/// <summary>
	/// Applies one event to one given quest, without the active-list, timer or property filters and
	/// without calling any update hook.
	/// </summary>
	public bool triggerEvent(QuestEvent questEvent, Quest quest) {
		if (!active)
		{
			return false;
		}
        QuestGoalBase completedGoal = null;
        return quest.processEvent(new QuestEvent[] { questEvent }, ref completedGoal);
    }

    /// <summary>
    /// Empty here. Called by triggerEvent only when an active quest is completed by an event.
    /// </summary>
    virtual public void triggerEventUpdate(Quest quest, QuestGoalBase completedGoal) {
    }
    /// <summary>
    /// Empty here. Called for completed achievements by triggerEvent, and for any progress by
    /// retroactiveEvents.
    /// </summary>
    virtual public void triggerAchievementUpdate(Quest quest, QuestGoalBase completedGoal) {
    }


    /// <summary>
    /// True if the quest's static ID is in the active quests, or in the collected or completed ID
    /// lists.
    /// </summary>
    public bool isQuestActiveOrCompleted(PlayerStateBase player, Quest quest) {
        return isQuestActive (player, quest) || isQuestCollected (player, quest.getStaticQuest()) || isQuestCompleted (player, quest.getStaticQuest());
	}

    /// <summary>
    /// Same test by raw ID. Active quests are matched through their static ID, the other two lists
    /// hold IDs directly.
    /// </summary>
    public bool isQuestActiveOrCompleted(PlayerStateBase player, int questId) {
		for (int i = 0; i < player.getActiveQuests().Count; i++)
		{
			if (player.getActiveQuests()[i].getStaticQuest().getDatabaseID() == questId)
			{
                return true;
			}
		}
		for (int i = 0; i < player.getCollectedQuests().Count; i++)
		{
			if (player.getCollectedQuests()[i] == questId)
			{
                return true;
			}
		}
		for (int i = 0; i < player.getCompletedQuests().Count; i++)
		{
			if (player.getCompletedQuests()[i] == questId)
			{
                return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Achievements share the collected and completed ID lists with quests, since
    /// collectAchievement writes into getCollectedQuests.
    /// </summary>
    public bool isAchievementActiveOrCompleted(PlayerStateBase player, int questId) {
		for (int i = 0; i < player.getActiveAchievements().Count; i++)
		{
			if (player.getActiveAchievements()[i].getStaticQuest().getDatabaseID() == questId)
			{
                return true;
			}
		}
		for (int i = 0; i < player.getCollectedQuests().Count; i++)
		{
			if (player.getCollectedQuests()[i] == questId)
			{
                return true;
			}
		}
		for (int i = 0; i < player.getCompletedQuests().Count; i++)
		{
			if (player.getCompletedQuests()[i] == questId)
			{
                return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Fires STRUCTURE_OWNED and COUNT events for each distinct structure the player owns, through
    /// the singleton's quest manager. It does nothing unless the static data version reaches the
    /// threshold. Returns true if any quest progressed.
    /// </summary>
    public bool updateOwnedStructures(PlayerStateBase player, Quest quest, ServerTime when) {
        bool somethingTriggered = false;
		IEnumerable<WorldEntity> structures = player.getInstanceItems();
		List<Structure> triggerAble = new List<Structure>();
		
		foreach(WorldEntity structure in structures) {
			if (structure.getStaticData().getType() != EntityType.STRUCTURE) {
				continue;
			}
			// Skips repeats of the same entry in getInstanceItems. Two different structures with
			// the same static type still each fire, with the same count.
			if (triggerAble.Contains(structure as Structure)) {
				continue;
			}
			triggerAble.Add(structure as Structure);
		}
		
		for (int i = 0; i < triggerAble.Count; i++) {
			
			// COUNT carries how many entities of this structure's static type exist, as reported
			// by countEntities.
			if (GameServerState.Instance.getStaticDataVersion() >= 10506 && GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent(QuestEventName.STRUCTURE_OWNED, triggerAble[i].getEntityDatabaseID()), 
                                                                                                                                   new QuestEvent(QuestEventName.COUNT, GameServerState.Instance.countEntities(triggerAble[i].getStaticData())))) {
                somethingTriggered = true;
            }
        }

        return somethingTriggered;
    }

	/// <summary>
	/// Compares static database IDs, so a separate Quest object with the same static ID counts as
	/// active.
	/// </summary>
	public bool isQuestActive(PlayerStateBase player, Quest quest) {
		for (int i = 0; i < player.getActiveQuests().Count; i++)
		{
			if (player.getActiveQuests()[i].getStaticQuest().getDatabaseID() == quest.getStaticQuest().getDatabaseID())
			{
				return true;
			}
		}
		return false;
	}

	public bool isQuestCollected(PlayerStateBase player, QuestStatic quest) {
		return player.getCollectedQuests().Contains(quest.getDatabaseID());
	}

	public bool isQuestCompleted(PlayerStateBase player, QuestStatic quest) {
		return player.getCompletedQuests().Contains(quest.getDatabaseID());
	}

	/// <summary>
	/// Under newer static data, obsolete quests are dropped silently. There is no duplicate check,
	/// so adding the same quest twice lists it twice.
	/// </summary>
	virtual public void addQuest(PlayerStateBase player, Quest quest, bool isAchievement = false) {
        if (GameServerState.Instance.getStaticDataVersion() >= 10632 && quest.getStaticQuest().isObsolete) {
            return;
        }
		if (isAchievement)
		{
			player.getActiveAchievements().Add(quest);
		}
        else
        {
			player.getActiveQuests().Add(quest);
		}
	}

	/// <summary>
	/// The order is keyed by the entity's instance ID, so a later order for the same entity uses
	/// the same key.
	/// </summary>
	public void addOrder(PlayerStateBase player, Quest quest, Entity entity) {
		player.addOrder(entity.getInstanceId(), quest);
    }

	public void addDynamicOrder(PlayerStateBase player, Quest quest, int orderId) {
		player.addOrder(orderId, quest);
    }

	/// <summary>
	/// Generated quests, as counted by getNumDailyQuests, leave the active list without being
	/// recorded as collected.
	/// </summary>
	virtual public void collectQuest(PlayerStateBase player, Quest quest) {
		player.getActiveQuests().Remove(quest);
		if (!quest.isGenerated())
        {
			player.getCollectedQuests().Add(quest.getStaticQuest().getDatabaseID());
		}
	}

	public void removeQuest(PlayerStateBase player, Quest quest) {
		player.getActiveQuests().Remove(quest);
	}
	
	public void collectAchievement(PlayerStateBase player, Quest quest) {
		player.getActiveAchievements().Remove(quest);
		player.getCollectedQuests().Add(quest.getStaticQuest().getDatabaseID());
	}

    public void removeDynamicOrder(PlayerStateBase player, int questId)
    {
        player.removeOrder(questId);
    }

	public void removeOrder(PlayerStateBase player, Entity monster) {
		player.removeOrder(monster.getInstanceId());
	}

    /// <summary>
    /// Removes a structure's order along with the sub-orders its ORDER_PART goals point to. The
    /// goal value doubles as the sub-order's key in the order map. Returns quietly if there is no
    /// order, no static quest or no goals.
    /// </summary>
    public void removeBoatOrder(PlayerStateBase player, Structure struc) {

        if (!player.getOrderMap().ContainsKey(struc.getInstanceId())) {
            return;
        }

        Quest order = player.getOrderMap()[struc.getInstanceId()];
        if (order == null || order.getStaticQuest() == null || order.getStaticQuest().goals == null) {
            return;
        }

        for (int i = 0; i < order.getStaticQuest().goals.Count; i++) {
            QuestGoalBase goal = order.getStaticQuest().goals.get(i);
            if (goal.eventName == QuestEventName.ORDER_PART && player.getOrderMap().ContainsKey((int)goal.value)) {
                player.removeOrder((int)goal.value);
            }
        }

        // The parent order is removed only after its goals have been scanned.
        player.removeOrder(struc.getInstanceId());
    }

    /// <summary>
    /// Clears the market's boat requests and assists, marks the crafter's queue as departing, and
    /// restarts it with the departing recipe.
    /// </summary>
    virtual public void boatOrderIsReady(PlayerStateBase player, Structure crafter, ServerTime when) {
        player.getMarket().boatRequests.Clear();
        player.getMarket().boatAssists.Clear();

        int[] specializedData = crafter.craftingQueue.internalGetSpecializedData();
        if (specializedData == null) {
            // A missing array gets one slot, just enough for index 0.
            specializedData = new int[1];
        }
        specializedData[0] = (int)StructureQueue.SpecializedDataIndex.DEPARTING;

        crafter.craftingQueue.internalSetSpecializedData(specializedData);
        crafter.craftingQueue.internalClearQueue();
        // 18 hours, that is 64800 seconds, passed with a multiplier of 1.0.
        int regrowthTimeInSeconds = 18 * 60 * 60;
        crafter.craftingQueue.internalAddCustom(GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDeparting(), regrowthTimeInSeconds, when, 1.0);
    }

	/// <summary>
	/// Builds a single-entry map from the monster's instance ID to a new feeding order. When both
	/// static data and client versions exceed the threshold, createQuestOrder_v2 builds it instead.
	/// </summary>
	public SortedDictionary<int, Quest> createQuestOrder(PlayerStateBase player, Monster monster, int islandId) {

       
        if (GameServerState.Instance.getStaticDataVersion() > 7609 && GameServerState.Instance.getClientVersion() > 7609) {

            return createQuestOrder_v2(player, monster, islandId);
        
        }



        SortedDictionary<int, Quest> dynamicQuests = new SortedDictionary<int, Quest>();
		int questId = generateQuestId(player);
		List<QuestGoalBase> goals = new List<QuestGoalBase>();
		
		int numOrders = 2;
		// Example: a monster of level 7 gives (int)sqrt(9) = 3 goals, before the caps.
		numOrders = (int) Math.Sqrt(2 + monster.getLevel());
		
		int maxMonsterOrder = GameServerState.Instance.getStaticData().getPlayerStaticState().maxMonsterOrder;
		if (numOrders > maxMonsterOrder) {
			numOrders = maxMonsterOrder;
		}
		
		long xpReward = 0;
		List<EntityStatic> foodList = GameServerState.Instance.getStaticData().itemsOfType(EntityType.GENERIC);
		// Half of the lower of monster and player level, but at least 1, is passed as
		// filterLevel's lower bound.
		int maxLevel = monster.getLevel() / 2;
		if (maxLevel > player.getLevel() / 2) {
			maxLevel = player.getLevel() / 2;
		} 
        if (maxLevel < 1) {
            maxLevel = 1;
        }
        foodList = GameStaticStateBase.filterLevel (foodList, maxLevel, player.getLevel());
        foodList = GameStaticStateBase.filterOrderFlag (foodList, true);
        // Capping at the list size keeps the no-repeat loop able to finish. An empty list gives
        // zero goals.
        if (numOrders > foodList.Count) {
            numOrders = foodList.Count;
        }
		int[] itemHistory = new int[MAX_ORDER_SIZE];
		for (int i = 0; i < numOrders; i++) {
			int foodItemId;
			bool repeat;
			do {
				int index = player.questRNG.rand(foodList.Count);
				foodItemId = foodList[index].getDatabaseID();
				// A pick is retried if it matches any of the first three picks made before it.
				repeat = (i > 0 && foodItemId == itemHistory[0])
					|| (i > 1 && foodItemId == itemHistory[1])
						|| (i > 2 && foodItemId == itemHistory[2]);
			} while (repeat);
			
			itemHistory[i] = foodItemId;
			long foodMax = 1;
			EntityStatic food = GameServerState.Instance.getStaticData().getItemByID(foodItemId);
			long cost = 0;
			List<InventoryEntity> foodCost = food.getCost(islandId);
			foreach (InventoryEntity ie in foodCost) {
				cost += ie.getCount();
			}
			
			double level = player.getLevel()*0.25 + monster.getLevel()*2;
			// Example: player level 8 and monster level 4 give level = 10, so 3*(0.5+3.162) =
			// 10.99. Cost 10 gives 3 + 2^0.6 = 4.52, so the count is 1 + (int)2.43 = 3. Cheaper
			// items and higher levels raise the count.
			foodMax = 1 + (int) (3 * (0.5 + Math.Sqrt(level)) / (3 + Math.Pow (1+cost*0.10, 0.6)));
			// Players below level 4 are never asked for more than their level in any one item.
			if (player.getLevel() < 4 && foodMax > player.getLevel()) {
				foodMax = player.getLevel();
			}
			// xpReward adds up cost times count over all goals. In the example above that is 30.
			xpReward += cost * foodMax;
			
			QuestGoalBase goal = new QuestGoal2();
			goal.eventName = QuestEventName.MONSTER_FEED_ORDER;
			goal.eventOperator = QuestGoalBase.OperatorType.OpEqual;
			goal.value = foodItemId;
			goal.count.type = QuestGoalBase.CounterType.Collect;
			goal.count.count = foodMax;
			goals.Add(goal);
		}

        float fuzz = GameServerState.Instance.getStaticData().getPlayerStaticState().orderFuziness;
        // Half the total, scaled by a random factor within plus or minus orderFuziness, then
        // truncated. The same amount is granted as both XP and coins.
        xpReward = (int) (xpReward * 0.5f * player.questRNG.randf (1-fuzz, 1+fuzz));

	    List<InventoryEntity> rewards = new List<InventoryEntity>();
	    rewards.Add(new InventoryEntity(GameServerStateBase.XPID(), xpReward));
        rewards.Add(new InventoryEntity(GameServerStateBase.CoinsID(), xpReward));
		
		QuestStatic quest = QuestStatic.Create();
		quest.setDatabaseID(questId);
		// BooleanAND: the order finishes only when every feeding goal is met.
		quest.goals.goalType = QuestGoalBase.GoalType.BooleanAND;
		quest.goals.set(goals);
        quest.rewards = rewards;
		
		Quest questData = Quest.Create(quest);
		dynamicQuests[monster.getInstanceId()] = questData;
		return dynamicQuests;
	}
	    
    
        /// <summary>
        /// Same order shape as the legacy builder, with three differences. Under newer versions the
        /// goal count uses sqrt(level) without the +2. Goals are randomly dropped. The count
        /// formula and both rewards get extra scaling.
        /// </summary>
        public SortedDictionary<int, Quest> createQuestOrder_v2(PlayerStateBase player, Monster monster, int islandId) {
            
            
            SortedDictionary<int, Quest> dynamicQuests = new SortedDictionary<int, Quest>();
    		int questId = generateQuestId(player);
    		List<QuestGoalBase> goals = new List<QuestGoalBase>();
    		
    		int numOrders = 2;
    	    if (GameServerState.Instance.getStaticDataVersion() > 8139 && GameServerState.Instance.getClientVersion() > 8139) {
                numOrders = (int) Math.Sqrt(monster.getLevel());
            } else {
    		    numOrders = (int) Math.Sqrt(2 + monster.getLevel());
            }
            
    		int maxMonsterOrder = GameServerState.Instance.getStaticData().getPlayerStaticState().maxMonsterOrder;
    		if (numOrders > maxMonsterOrder) {
    			numOrders = maxMonsterOrder;
    		}
    		
    		long xpReward = 0;
    		List<EntityStatic> foodList = GameServerState.Instance.getStaticData().itemsOfType(EntityType.GENERIC);
    		int maxLevel = monster.getLevel() / 2;
    		if (maxLevel > player.getLevel() / 2) {
    			maxLevel = player.getLevel() / 2;
    		} 
            if (maxLevel < 1) {
                maxLevel = 1;
            }
            
            foodList = GameStaticStateBase.filterLevel (foodList, maxLevel, player.getLevel());
            foodList = GameStaticStateBase.filterOrderFlag (foodList, true);
            if (numOrders > foodList.Count) {
                numOrders = foodList.Count;
            }
            
            // Rolls once per goal above the first, dropping one goal with 40% chance each. For
            // example, 3 goals make two rolls and end with 1 to 3. A starting count of 1 or more
            // never falls below 1.
            for (int orderIndex = numOrders; orderIndex > 1; orderIndex--) {
                if (player.questRNG.rand(100) < 40) {
                    numOrders--;
                }
            }
            
    		int[] itemHistory = new int[MAX_ORDER_SIZE];
            for (int i = 0; i < numOrders; i++) {
    			int foodItemId;
    			bool repeat;
    			do {
    				int index = player.questRNG.rand(foodList.Count);
    				foodItemId = foodList[index].getDatabaseID();
    				repeat = (i > 0 && foodItemId == itemHistory[0])
    					|| (i > 1 && foodItemId == itemHistory[1])
    						|| (i > 2 && foodItemId == itemHistory[2]);
    			} while (repeat);
    			
    			itemHistory[i] = foodItemId;
    			long foodMax = 1;
    			EntityStatic food = GameServerState.Instance.getStaticData().getItemByID(foodItemId);
    			long cost = 0;
    			List<InventoryEntity> foodCost = food.getCost(islandId);
    			foreach (InventoryEntity ie in foodCost) {
    				cost += ie.getCount();
    			}
    			
    			double level = player.getLevel()*0.25 + monster.getLevel()*2;
                double rand = player.questRNG.randd() * 3;
    			// The fixed factor 3 of the legacy formula becomes 3 times randd(), so item counts
    			// vary per goal.
    			foodMax = 1 + (int) (rand * (0.5 + Math.Sqrt(level)) / (3 + Math.Pow (1+cost*0.10, 0.6)));
    			if (player.getLevel() < 4 && foodMax > player.getLevel()) {
    				foodMax = player.getLevel();
    			}
    			xpReward += cost * foodMax;
    			
    			QuestGoalBase goal = new QuestGoal2();
    			goal.eventName = QuestEventName.MONSTER_FEED_ORDER;
    			goal.eventOperator = QuestGoalBase.OperatorType.OpEqual;
    			goal.value = foodItemId;
    			goal.count.type = QuestGoalBase.CounterType.Collect;
    			goal.count.count = foodMax;
    			goals.Add(goal);
    		}

            double fuzz = GameServerState.Instance.getStaticData().getPlayerStaticState().orderFuziness;
            xpReward = (int) (xpReward * 0.5 * player.questRNG.randd (1-fuzz, 1+fuzz));

    	    List<InventoryEntity> rewards = new List<InventoryEntity>();
    	    
    	    // The XP and gold rewards start from the same fuzzed base and are scaled separately by
    	    // the static state's multipliers.
    	    long orderXp = GameServerState.Instance.getStaticData().getPlayerStaticState().multiplyOrderXP(xpReward);
    	    rewards.Add(new InventoryEntity(GameServerStateBase.XPID(), orderXp));
    	    
    	    long multiGold = GameServerState.Instance.getStaticData().getPlayerStaticState().multiplyOrderGold(xpReward);
            rewards.Add(new InventoryEntity(GameServerStateBase.CoinsID(), multiGold));
    		
    		QuestStatic quest = QuestStatic.Create();
    		quest.setDatabaseID(questId);
    		quest.goals.goalType = QuestGoalBase.GoalType.BooleanAND;
    		quest.goals.set(goals);
            quest.rewards = rewards;
    		
    		Quest questData = Quest.Create(quest);
    		dynamicQuests[monster.getInstanceId()] = questData;
    		return dynamicQuests;
    	}
        
	/// <summary>
	/// Counts active quests marked generated, whatever their timer says.
	/// </summary>
	public int getNumDailyQuests(PlayerStateBase player) {
        int num = 0;
        List<Quest> activeQuests = player.getActiveQuests();

        for (int i = 0; i < activeQuests.Count; i++) {
            if (activeQuests[i].isGenerated()) {
                num++;
            }
        }

        return num;
    }
	
	/// <summary>
	/// Counts generated active quests whose timer is active at the current server time.
	/// </summary>
	public int getNumUnlockedDailyQuests(PlayerStateBase player) {
		int num = 0;
		List<Quest> activeQuests = player.getActiveQuests();

		for (int i = 0; i < activeQuests.Count; i++) {
            if (activeQuests[i].isGenerated() && activeQuests[i].timer.isActiveAt(GameServerState.Instance.getTime())) {
				num++;
			}
		}
		
		return num;
	}

    public int generateQuestId(PlayerStateBase player)
    {
        return player.generateQuestId();
    }

    public int generateServerQuestId(PlayerStateBase player)
    {
        return player.generateServerQuestId();
    }
	public RNG getQuestRNG(PlayerStateBase player) {
		return player.questRNG;
	}

    /// <summary>
    /// Returns a new list, so changing it leaves the player's active quests as they are.
    /// </summary>
    public List<Quest> getDailyQuests(PlayerStateBase player)
    {
        List<Quest> dailies = new List<Quest>();
        List<Quest> activeQuests = player.getActiveQuests();

        for (int i = 0; i < activeQuests.Count; i++) {
            if (activeQuests[i].isGenerated()) {
                dailies.Add (activeQuests[i]);
            }
        }

        return dailies;
    }

    public void createDailyQuest(bool delayedStart) { }

    /// <summary>
    /// Builds a structure order: random item goals from the structure's upgrade items, plus a final
    /// coin goal. The map has one entry keyed by the structure's instance ID.
    /// </summary>
    public SortedDictionary<int, Quest> createQuestOrder(PlayerStateBase player, Structure structure, int islandId)
    {
        SortedDictionary<int, Quest> dynamicQuests = new SortedDictionary<int, Quest>();
		int questId = generateQuestId(player);
		List<QuestGoalBase> goals = new List<QuestGoalBase>();
		
		int numOrders = (int)Math.Sqrt(1+structure.getLevel());
		if (numOrders > 8) {
			numOrders = 8;
		}
		// One slot below maxStructureOrder, so item goals plus the coin goal appended later stay
		// within that maximum.
		int maxStructureOrder = GameServerState.Instance.getStaticData().getPlayerStaticState().maxStructureOrder - 1;
		if (numOrders > maxStructureOrder) {
			numOrders = maxStructureOrder;
		}
		
		long xpReward = 0;
		List<EntityStatic> foodList = ((StructureStatic)structure.getStaticData ()).structureUpgradeItems();
		// Items up to level*4 plus the structure type's own level are allowed. A level 2 structure
		// of static level 3 allows levels 1 through 11.
		int foodLevel = structure.getLevel() * 4  + structure.getStaticData().getLevel();
        foodList = GameStaticStateBase.filterLevel(foodList, 1, foodLevel);
        if (numOrders > foodList.Count) {
			numOrders = foodList.Count;
		}
		int[] itemHistory = new int[MAX_ORDER_SIZE];
		for (int i = 0; i < numOrders; i++) {
			int foodItemId;
			bool repeat;
			do {
				int index = player.questRNG.rand(foodList.Count);
				foodItemId = foodList[index].getDatabaseID();
				repeat = (i > 0 && foodItemId == itemHistory[0]) 
					|| (i > 1 && foodItemId == itemHistory[1]) 
						|| (i > 2 && foodItemId == itemHistory[2]);
			} while (repeat);
			
			itemHistory[i] = foodItemId;
			long foodMax = 1;
			EntityStatic food = GameServerState.Instance.getStaticData().getItemByID(foodItemId);
			long cost = 0;
			List<InventoryEntity> foodCost = food.getCost(islandId);
			foreach (InventoryEntity ie in foodCost) {
				cost += ie.getCount();
			}

			double val1 = GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade_levelCounts().tableValue(structure.getLevel());
			double val2 = GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade_valueCounts().tableDouble(cost);
            // The count comes from two tables: one indexed by structure level, one looked up by
            // item cost. A higher cost value lowers the count.
            foodMax = 1 + (int) (val1 / (1 + val2) );
			if (player.getLevel() < 4 && foodMax > player.getLevel()) {
				foodMax = player.getLevel();
			}
			xpReward += cost * foodMax;
			
			QuestGoalBase goal = new QuestGoal2();
			goal.eventName = QuestEventName.MONSTER_FEED_ORDER;
			goal.eventOperator = QuestGoalBase.OperatorType.OpEqual;
			goal.value = foodItemId;
			goal.count.type = QuestGoalBase.CounterType.Collect;
			goal.count.count = foodMax;
			goals.Add(goal);
		}

        double fuzz = GameServerState.Instance.getStaticData().getPlayerStaticState().orderFuziness;
        // Structure orders pay an eighth of the summed cost, scaled by the fuzz factor.
        xpReward = (int) (xpReward * 0.125 * player.questRNG.randd (1-fuzz, 1+fuzz));
		
		long upgradeGold = GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade_levelCost().tableInt(structure.getLevel());
		// The coin goal is the table's upgrade cost minus the XP reward, with a floor of 100.
		// Otherwise it is rounded down to a multiple of 100: 1250 - 130 = 1120 becomes 1100, and
		// 150 - 80 = 70 becomes 100.
		upgradeGold = upgradeGold - xpReward;
		if (upgradeGold < 100) {
			upgradeGold = 100;
		}
		else {
			upgradeGold = upgradeGold / 100 * 100;
		}
		
		QuestGoalBase goldGoal = new QuestGoal2();
		// Coins are required through the same MONSTER_FEED_ORDER event as the items, matched on
		// the coin ID.
		goldGoal.eventName = QuestEventName.MONSTER_FEED_ORDER;
		goldGoal.eventOperator = QuestGoalBase.OperatorType.OpEqual;
		goldGoal.value = GameServerStateBase.CoinsID();
		goldGoal.count.type = QuestGoalBase.CounterType.Collect;
		goldGoal.count.count = upgradeGold;
		goals.Add(goldGoal);
		
	    List<InventoryEntity> rewards = new List<InventoryEntity>();
	    rewards.Add(new InventoryEntity(GameServerStateBase.XPID(), xpReward));
        // Older static data also grants coins equal to the XP. From the threshold on, only XP is
        // rewarded.
        if (GameServerState.Instance.getStaticDataVersion () < 11722)
        {
            rewards.Add(new InventoryEntity(GameServerStateBase.CoinsID(), xpReward));
        }
		
		QuestStatic quest = QuestStatic.Create();
		quest.setDatabaseID(questId);
		quest.goals.goalType = QuestGoalBase.GoalType.BooleanAND;
		quest.goals.set(goals);
        quest.rewards = rewards;
		
		Quest questData = Quest.Create(quest);
		dynamicQuests[structure.getInstanceId()] = questData;
		return dynamicQuests;
	}
}
}
