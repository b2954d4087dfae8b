/*
 * Completes an order by handing over the goods its feed goals ask for and paying out its rewards;
 * it also holds the static helpers the other order commands share. An order is found either
 * through a world entity (non-negative instanceId) or directly by a negative id. Validation checks
 * the entity, the level cap, the timer and goal progress. Processing calls completeQuest to fire
 * goal events and collect the delivered items, removes those items, scales the rewards for a
 * favorite monster, adds the rewards, and lets processRewards rebuild or advance the requester.
 * missingOrderItems and the diamond formula back the buy-missing and pricing paths.
 */
namespace Game.Shared.Command
{
    using Game.Shared;
    using javax.json;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class GameOrderComplete : ServerEntityCommand
    {
        /// <summary>
        /// JSON key under which orderRequirements is written and read back.
        /// </summary>
        protected const string ORDER_KEY = "orderData";
        /// <summary>
        /// Snapshot of the order's feed goals, taken when the command is built and serialised with
        /// the command.
        /// </summary>
        public string[] orderRequirements;
        /// <summary>
        /// The same snapshot, recomputed from the order when the command is processed.
        /// </summary>
        public string[] serverOrderRequirements;
        public const int commandCode = 0x579;

        public GameOrderComplete(ServerTime when, int instanceId) : base(when, instanceId)
        {
            // Uses the id overload of getOrder, so the snapshot is null when no order is found for
            // that id.
            this.orderRequirements = getOrderRequirements(instanceId);
        }

        public GameOrderComplete()
        {
        }

        public override int commandType() => 
            0x579;

        public override string commandName() => 
            "order_complete";

        /// <summary>
        /// Flattens the order's goals into string pairs, two slots per goal: item id and count for
        /// monster feed goals, and "0","0" for any other goal. Example: goals [feed item 12 x3,
        /// some other goal] give ["12","3","0","0"]. Returns null when there is no order.
        /// </summary>
        private static string[] getOrderRequirements(int questId)
        {
            string[] requirements = null;
            Quest order = GameServerState.Instance.getOrder(questId);
            if (order != null)
            {
                requirements = new string[order.data.goals.Count * 2];
                for (int i = 0; i < order.data.goals.Count; i++)
                {
                    QuestGoalBase goal = order.data.goals.get(i);
                    if (goal.eventName == QuestEventName.MONSTER_FEED_ORDER)
                    {
                        requirements[i * 2] = goal.value.ToString();
                        requirements[(i * 2) + 1] = goal.count.count.ToString();
                    }
                    else
                    {
                        requirements[i * 2] = "0";
                        requirements[(i * 2) + 1] = "0";
                    }
                }
            }
            return requirements;
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder json = base.buildJson();
            // A null snapshot writes no key, and fromJson then leaves the field untouched.
            if (this.orderRequirements != null)
            {
                JsonArrayBuilder builder = GameServerState.getJsonFactory().createArrayBuilder();
                for (int i = 0; i < this.orderRequirements.Length; i++)
                {
                    builder.add(this.orderRequirements[i]);
                }
                json.add(ORDER_KEY, builder);
            }
            return json;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            // When the key is absent, orderRequirements keeps its current value. Otherwise the
            // entries are read back as strings in their written order.
            if (json.containsKey(ORDER_KEY))
            {
                JsonArray jsonArray = json.getJsonArray(ORDER_KEY);
                this.orderRequirements = new string[jsonArray.size()];
                for (int i = 0; i < jsonArray.size(); i++)
                {
                    this.orderRequirements[i] = jsonArray.getString(i);
                }
            }
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            // Recomputed before anything changes, so it reflects the goals as they stood when
            // processing began.
            this.serverOrderRequirements = getOrderRequirements(this.instanceId);
            GameServerState.debugPrintCommand("entity #{0} order completing at time: {1}", new object[] { this.instanceId, this.when.getLong() });
            Entity requester = null;
            // A negative id keeps this direct lookup and leaves the requester null; a non-negative
            // id re-resolves the order through the entity.
            Quest order = GameServerState.Instance.getOrder(this.instanceId);
            if (this.instanceId >= 0)
            {
                requester = player.findItemInstance(this.instanceId);
                order = GameServerState.Instance.getOrder(requester);
            }
            if (order != null)
            {
                // With payCosts true, piggybank credit and goal events are applied, and the
                // delivered items come back at full goal count so they can be removed next.
                List<InventoryEntity> items = completeQuest(player, order, requester, true, this.when);
                player.removeItems(PlayerState.InventoryType.Default, items);
                // The rewards include any coupon from the command's offer.
                IList<InventoryEntity> rewards = this.rewardWithCoupon(player);
                // The favorite bonus applies only from this static data version onward.
                if (GameServerState.Instance.getStaticDataVersion() >= 0x26b8)
                {
                    Monster monster = requester as Monster;
                    if ((monster != null) && monster.getFavorite())
                    {
                        for (int i = 0; i < rewards.Count; i++)
                        {
                            if (GameServerState.isXP(rewards[i]) || GameServerState.isCoins(rewards[i]))
                            {
                                // Only XP and coin rewards are scaled. Example: 40 XP with an
                                // xpMultiplier of 1.5 becomes 60; a fractional result is truncated
                                // by the long cast.
                                float multiplier = GameServerState.isXP(rewards[i]) ? GameServerState.Instance.getStaticData().getPlayerStaticState().getFavoriteMonsterState().xpMultiplier : GameServerState.Instance.getStaticData().getPlayerStaticState().getFavoriteMonsterState().goldMultiplier;
                                rewards[i].internalSetCount((long) (rewards[i].getCount() * multiplier));
                            }
                        }
                    }
                }
                player.addItems(PlayerState.InventoryType.Default, rewards);
                // processRewards sums XP from this same scaled list, so a favorite monster also
                // receives the boosted XP.
                processRewards(player, rewards, requester, this.when);
                additionalMetricsData.add("order", order);
                additionalMetricsData.addItemList("rewards", rewards);
                additionalMetricsData.add("requester", requester);
                additionalMetricsData.addItemList(COST_KEY, items);
                if (requester is Monster)
                {
                    additionalMetricsData.add("favourite", (requester as Monster).getFavorite());
                }
                // The reward list is passed to ReturnInventoryEntityList after its last use in
                // this method.
                GameServerState.ReturnInventoryEntityList(rewards, true);
            }
        }

        /// <summary>
        /// Settles an order's goals and returns the items its feed goals require, at full goal
        /// count. It first fires an ORDER_PART event with the quest's database id. Then, for every
        /// boat or monster feed goal, it credits the piggybank (only when payCosts is true), fires
        /// the matching events and records the item; other goal kinds are skipped. The caller
        /// decides whether the returned items leave the inventory.
        /// </summary>
        public static List<InventoryEntity> completeQuest(PlayerState player, Quest quest, Entity obj, bool payCosts, ServerTime when)
        {
            QuestEvent orderPart = new QuestEvent(QuestEventName.ORDER_PART, (long) quest.getStaticQuest().getDatabaseID());
            GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[] { orderPart });
            QuestGoal1 goals = quest.getStaticQuest().goals;
            List<InventoryEntity> list = new List<InventoryEntity>();
            if (goals.HasGoals)
            {
                for (int i = 0; i < goals.Count; i++)
                {
                    QuestGoalBase goal = goals.get(i);
                    QuestEventName eventName = goal.eventName;
                    QuestEventName triggered = eventName;
                    if ((eventName == QuestEventName.BOAT_FEED) || (eventName == QuestEventName.MONSTER_FEED_ORDER))
                    {
                        InventoryEntity item = new InventoryEntity((int) goal.value, goal.count.count);
                        // This is the sell price of the full goal amount. It is the piggybank
                        // credit for boat orders without a requester and for monster orders.
                        int sellPrice = item.getStaticData().sellPrice((int) item.getCount());
                        if (eventName == QuestEventName.BOAT_FEED)
                        {
                            // A structure requester credits the piggybank by its level rather than
                            // by the sell price.
                            if ((obj != null) && (obj.getObjectType() == EntityType.STRUCTURE))
                            {
                                if (payCosts)
                                {
                                    player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ORDER_BOAT_COMPLETE, obj.getLevel());
                                }
                            }
                            else if (obj == null)
                            {
                                // With no requester, payment also drops this quest id's entries
                                // from the market's boatRequests and boatAssists.
                                if (payCosts)
                                {
                                    player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ORDER_BOAT, sellPrice);
                                    triggered = QuestEventName.BOAT_FEED;
                                    Market.PlayerMarket market = player.getMarket();
                                    int key = quest.getStaticQuest().getDatabaseID();
                                    if (market.boatRequests.ContainsKey(key))
                                    {
                                        market.boatRequests.Remove(key);
                                    }
                                    if (market.boatAssists.ContainsKey(key))
                                    {
                                        market.boatAssists.Remove(key);
                                    }
                                }
                                else
                                {
                                    triggered = QuestEventName.BOAT_FEED;
                                }
                            }
                        }
                        else if (eventName == QuestEventName.MONSTER_FEED_ORDER)
                        {
                            if (payCosts)
                            {
                                player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ORDER_MONSTER, sellPrice);
                                // Monster orders also report the fed item and the monster's static
                                // id, which is 0 when there is no requester.
                                GameServerState.Instance.getQuestManager().triggerEvent(player, when, new[] { new QuestEvent(QuestEventName.MONSTER_FEED_QUEST, (long) item.getDatabaseID()), new QuestEvent(QuestEventName.MONSTER_STATIC, (long) ((obj != null) ? obj.getEntityDatabaseID() : 0)) });
                            }
                            else
                            {
                                triggered = QuestEventName.MONSTER_FEED_ORDER;
                            }
                        }
                        // Every feed goal ends with one goal event sent against this quest. Boat
                        // feeds also carry the item count; for example, a goal of 20 items yields
                        // a count of 20.
                        QuestEvent feedEvent = new QuestEvent(triggered, goal.value);
                        if (triggered == QuestEventName.BOAT_FEED)
                        {
                            feedEvent.setCount((int) item.getCount());
                        }
                        GameServerState.Instance.getQuestManager().triggerEvent(feedEvent, quest);
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Applies an order's aftermath to the requester and does nothing when the requester is
        /// null. A monster gains the sum of all XP rewards and gets a freshly generated order. A
        /// boat levels up, re-enters docking, fires BOAT_ORDER_COMPLETE and receives one of each
        /// shipping ticket. Any other structure levels up and gets a new order. The boat test comes
        /// before the generic structure test, so boats never take the structure branch.
        /// </summary>
        public static void processRewards(PlayerState player, IList<InventoryEntity> rewards, Entity obj, ServerTime when)
        {
            if (obj != null)
            {
                if (obj.getStaticData().getType() == EntityType.MONSTER)
                {
                    // Example: rewards of 30 XP, 50 coins and 10 XP add 40 XP to the monster.
                    long xp = 0L;
                    foreach (InventoryEntity entity in rewards)
                    {
                        if (GameServerState.isXP(entity))
                        {
                            xp += entity.getCount();
                        }
                    }
                    Monster monster = obj as Monster;
                    monster.addXp(player, xp);
                    // The old order is removed before the next one is generated and registered, in
                    // the same order that GameOrderCancel uses.
                    GameServerState.Instance.getQuestManager().removeOrder(player, monster);
                    SortedDictionary<int, Quest> dict = GameServerState.Instance.getQuestManager().createQuestOrder(player, monster, monster.getIslandDatabaseID());
                    GameServerState.Instance.registerDynamicQuests(player, dict);
                }
                else if (GameServerState.isBoat(obj))
                {
                    Structure structure = obj as Structure;
                    structure.setLevel(structure.getLevel() + 1);
                    GameServerState.Instance.getQuestManager().removeBoatOrder(player, structure);
                    structure.craftingQueue.internalClearQueue();
                    structure.craftingQueue.internalSetSpecializedData(new[] { 1 });
                    // The docking recipe is restarted with the boat order timer from the command
                    // time, matching the reset performed on cancel.
                    structure.craftingQueue.internalAddCustom(GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking(), GameServerState.Instance.getStaticData().getPlayerStaticState().boatOrderTimer, when, 1.0);
                    GameServerState.Instance.getQuestManager().triggerEvent(player, when, new[] { new QuestEvent(QuestEventName.BOAT_ORDER_COMPLETE, (long) obj.getEntityDatabaseID()) });
                    player.addItem(PlayerState.InventoryType.Default, new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipShippingTicket().getDatabaseID(), 1L));
                    player.addItem(PlayerState.InventoryType.Default, new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipShippingTicketMonthly().getDatabaseID(), 1L));
                }
                else if (obj.getStaticData().getType() == EntityType.STRUCTURE)
                {
                    Structure building = obj as Structure;
                    building.setLevel(building.getLevel() + 1);
                    GameServerState.Instance.getQuestManager().removeOrder(player, building);
                    SortedDictionary<int, Quest> buildingOrders = GameServerState.Instance.getQuestManager().createQuestOrder(player, building, building.getIslandDatabaseID());
                    GameServerState.Instance.registerDynamicQuests(player, buildingOrders);
                }
            }
        }

        protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            // A non-negative id must name an existing entity before the order is looked up through
            // it.
            if ((this.instanceId >= 0) && (player.findItemInstance(this.instanceId) == null))
            {
                return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
            }
            Quest quest = getQuest(this, player);
            if (quest == null)
            {
                return ServerCommand.ValidationCode.QUEST_INVALID;
            }
            if (this.instanceId >= 0)
            {
                WorldEntity itemInstance = player.findItemInstance(this.instanceId);
                if (itemInstance == null)
                {
                    return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
                }
                // Non-boat structures level up on completion, so they are refused at their cap; a
                // maxLevel of 0 means the global maxStructureLevel applies. Example: with maxLevel
                // 0, a global cap of 10 and a level of 10, the result is MAX_LEVEL.
                if ((itemInstance.getStaticData().getType() == EntityType.STRUCTURE) && !GameServerState.isBoat(itemInstance))
                {
                    int maxLevel = (itemInstance.getStaticData() as StructureStatic).maxLevel;
                    if (maxLevel == 0)
                    {
                        maxLevel = GameServerState.Instance.getStaticData().getPlayerStaticState().maxStructureLevel;
                    }
                    if (itemInstance.getLevel() >= maxLevel)
                    {
                        return ServerCommand.ValidationCode.MAX_LEVEL;
                    }
                }
            }
            if (!quest.timer.isActiveAt(this.when))
            {
                return ServerCommand.ValidationCode.QUEST_INACTIVE;
            }
            // An order that is already done passes without any goods check.
            if (quest.IsDone)
            {
                return ServerCommand.ValidationCode.SUCCESS;
            }
            QuestGoal1 goals = quest.getStaticQuest().goals;
            if (goals.HasGoals)
            {
                for (int i = 0; i < goals.Count; i++)
                {
                    if (goals.get(i).eventName.Equals(QuestEventName.MONSTER_FEED_ORDER) || goals.get(i).eventName.Equals(QuestEventName.BOAT_FEED))
                    {
                        QuestGoalBase goal = goals.get(i);
                        // Each feed goal needs its full count on hand; for example, 3 required and
                        // 2 owned fails.
                        if (player.getInventory().count((int) goal.value) < goal.count.count)
                        {
                            return ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET;
                        }
                    }
                    else if (goals.get(i).eventName.Equals(QuestEventName.ORDER_PART))
                    {
                        // ORDER_PART goals read the player's quest log at the same index as the
                        // static goal, so the two goal lists must line up.
                        if (!quest.log.HasGoals)
                        {
                            return ServerCommand.ValidationCode.QUEST_ORDER_PART_HAS_NO_GOALS;
                        }
                        if (!quest.log.get(i).result)
                        {
                            return ServerCommand.ValidationCode.QUEST_ORDER_PART_HAS_NO_RESULT;
                        }
                    }
                }
            }
            return ServerCommand.ValidationCode.SUCCESS;
        }

        /// <summary>
        /// Shared lookup rule for the order commands. A non-negative id finds the player's entity
        /// and that entity's order; a negative id asks GameServerState for the player's order with
        /// that id.
        /// </summary>
        public static Quest getQuest(ServerEntityCommand command, PlayerState player)
        {
            Quest order = null;
            if (command.instanceId >= 0)
            {
                order = GameServerState.Instance.getOrder(player.findItemInstance(command.instanceId));
            }
            else
            {
                order = GameServerState.Instance.getOrder(player, command.instanceId);
            }
            return order;
        }

        public override IList<InventoryEntity> reward(PlayerState player) => 
            this.rewardWithCoupon(player);

        /// <summary>
        /// Applies the command's offer coupon to the order's static rewards.
        /// </summary>
        public IList<InventoryEntity> rewardWithCoupon(PlayerState player) => 
            GameServerState.rewardApplyCoupon(this.rewardWithoutCoupon(player), this.offer);

        public List<InventoryEntity> rewardWithoutCoupon(PlayerState player)
        {
            Quest quest = getQuest(this, player);
            if (quest != null)
            {
                // This is the static reward list as stored on the quest; the favorite scaling in
                // internalProcess works on the list returned by rewardWithCoupon.
                return quest.getStaticQuest().rewards;
            }
            return null;
        }

        /// <summary>
        /// Returns the full amounts of all feed goals, not net of what the player holds. The result
        /// is null when there is no order, the order is done, or an ORDER_PART goal still lacks its
        /// result.
        /// </summary>
        public override List<InventoryEntity> cost(PlayerState player)
        {
            Quest quest = getQuest(this, player);
            if (quest != null)
            {
                if (quest.IsDone)
                {
                    return null;
                }
                List<InventoryEntity> list = new List<InventoryEntity>();
                QuestGoal1 goals = quest.getStaticQuest().goals;
                QuestGoalBase goal = null;
                if (goals.HasGoals)
                {
                    for (int i = 0; i < goals.Count; i++)
                    {
                        if (goals.get(i).eventName.Equals(QuestEventName.MONSTER_FEED_ORDER) || goals.get(i).eventName.Equals(QuestEventName.BOAT_FEED))
                        {
                            goal = goals.get(i);
                            list.Add(new InventoryEntity((int) goal.value, goal.count.count));
                        }
                        else if (goals.get(i).eventName.Equals(QuestEventName.ORDER_PART) && !quest.log.get(i).result)
                        {
                            return null;
                        }
                    }
                }
                return list;
            }
            return null;
        }

        public override int diamondCost(PlayerState player) => 
            offerDiamondCost(player, getQuest(this, player), this.offer);

        public override List<InventoryEntity> missingItems(PlayerState player) => 
            missingOrderItems(player, getQuest(this, player));

        /// <summary>
        /// The raw price from dumbDiamondCost passes through the offer's diamond reduction.
        /// </summary>
        public static int offerDiamondCost(PlayerState player, Quest quest, Offer offer) => 
            offer.applyModDiamondDown(dumbDiamondCost(player, quest));

        /// <summary>
        /// Prices each missing item as ceil(sqrt(count - 1) / 2 + diamondValue * count), with the
        /// product converted to float before the sum. Example: 5 missing at a value of 2.0 gives
        /// sqrt(4)/2 = 1 plus 10, so 11; 1 missing at 0.3 gives ceil(0.3) = 1. A null shortfall
        /// list counts as empty, so the price is 0.
        /// </summary>
        protected static int dumbDiamondCost(PlayerState player, Quest quest)
        {
            int total = 0;
            foreach (InventoryEntity entity in missingOrderItems(player, quest) ?? new List<InventoryEntity>())
            {
                long count = entity.getCount();
                double calculatedDiamondValue = entity.getStaticData().getCalculatedDiamondValue();
                total += (int) Math.Ceiling((double) ((Math.Sqrt((double) (count - 1L)) / 2.0) + ((float) (calculatedDiamondValue * count))));
            }
            return total;
        }

        /// <summary>
        /// Returns each feed goal's shortfall against the inventory and skips goals that are
        /// already covered. Example: needing 5 and owning 2 gives an entry of 3. Null means no
        /// order, a finished order, or an unfinished ORDER_PART goal.
        /// </summary>
        public static List<InventoryEntity> missingOrderItems(PlayerState player, Quest quest)
        {
            if (quest != null)
            {
                if (quest.IsDone)
                {
                    return null;
                }
                List<InventoryEntity> list = new List<InventoryEntity>();
                QuestGoal1 goals = quest.getStaticQuest().goals;
                QuestGoalBase goal = null;
                if (goals.HasGoals)
                {
                    for (int i = 0; i < goals.Count; i++)
                    {
                        if (goals.get(i).eventName.Equals(QuestEventName.MONSTER_FEED_ORDER) || goals.get(i).eventName.Equals(QuestEventName.BOAT_FEED))
                        {
                            goal = goals.get(i);
                            long owned = player.getInventory().count((int) goal.value);
                            if (owned < goal.count.count)
                            {
                                list.Add(new InventoryEntity((int) goal.value, goal.count.count - owned));
                            }
                        }
                        else if (goals.get(i).eventName.Equals(QuestEventName.ORDER_PART) && !quest.log.get(i).result)
                        {
                            return null;
                        }
                    }
                }
                return list;
            }
            return null;
        }
    }
}
