/*
 * Collects the finished front item of a structure's crafting queue and hands its rewards to the
 * player. checkValidity and the static canCollect confirm that the front item's time has passed,
 * that the inventory can hold a preview of the rewards and that free beds can take any hatched
 * monsters. The preview comes from craftingRewardList, which draws on a new RNG built from the
 * queue's RNG. internalProcess then pops the queue through processNormalQueue or
 * processSpecialQueue, which pass the queue's RNG itself, runs each reward through processReward
 * and adds XP from the rewards' coin cost. Reward lists come from
 * GameServerState.GetInventoryEntityList and go back through ReturnInventoryEntityList.
 */
using System;
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class GameCraftQueueCollect : ServerEntityCommand
	{
		public const int commandCode = 1601;
		public GameCraftQueueCollect(ServerTime when, int instanceId) : base(when, instanceId)
		{
		}
		public GameCraftQueueCollect()
		{
		}
		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "craft_collect";
		}
		/// <summary>
		/// Anything other than a structure fails before canCollect runs. If canCollect reports too
		/// little inventory space, the result is overridden to SUCCESS when the front recipe's
		/// rewards include the structure-destroy entity, so a recipe that removes the structure can
		/// still be collected with a full inventory.
		/// </summary>
		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			WorldEntity item = player.findItemInstance(instanceId);
			if (item == null || item.getObjectType() != EntityType.STRUCTURE)
			{
				return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
			}
			Structure crafter = (Structure)item;
			ServerCommand.ValidationCode validity = ServerCommand.ValidationCode.NO_ITEMS_FOUND;
			validity = GameCraftQueueCollect.canCollect(this, crafter, player, when);
			if (validity == ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE)
			{
				// canCollect only reports INSUFFICIENT_INVENTORY_SPACE after finding a non-null,
				// non-empty queue, so peek has an item here.
				RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(crafter.craftingQueue.peek().recipeId);
				for (int i = 0; i < recipe.getRewards().Count; i++)
				{
					if (recipe.getRewards()[i].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy().getDatabaseID())
					{
						return ServerCommand.ValidationCode.SUCCESS;
					}
				}
			}
			return validity;
		}
		/// <summary>
		/// Sums count times coin cost over the rewards, raises the sum to at least 100, applies the
		/// offer's XP modifier and appends XP equal to the result divided by 100 with integer
		/// division. Example with an unchanged modifier: two items of cost 30 plus one of cost 50
		/// give 110, which yields 1 XP. An empty list still gets 100, which yields 1 XP. The passed
		/// list is changed in place and returned.
		/// </summary>
		public static IList<InventoryEntity> addXPToReward(IList<InventoryEntity> rewards, ServerCommand command)
		{
			long rewardValue = 0;
			foreach (InventoryEntity item in rewards)
			{
				rewardValue += (item.getCount() * item.getStaticData().getCoinCost());
			}
			rewardValue = command.offer.applyModXpUp(Math.Max(100L, rewardValue));
			rewards.Add(new InventoryEntity(GameServerState.XPID(), rewardValue / 100L));
			return rewards;
		}
		public override IList<InventoryEntity> reward(PlayerState player)
		{
			IList<InventoryEntity> rewards = craftingRewardList(this, player.findItemInstance(instanceId) as Structure, player.getLevel(), when);
			return addXPToReward(rewards, this);
		}
		/// <summary>
		/// Reports NO_ITEMS_FOUND unless the elapsed seconds are strictly greater than the front
		/// item's totalTime. With totalTime 60, an elapsed time of 60 still counts as not ready,
		/// while 61 goes on to the space and bed checks.
		/// </summary>
		public static ServerCommand.ValidationCode canCollect(ServerCommand command, Structure structure, PlayerState player, ServerTime when)
		{
			if (structure.craftingQueue == null || structure.craftingQueue.internalQueuedItems().Count == 0 || structure.craftingQueue.getStartTime().elapsedSeconds(when) <= structure.craftingQueue.peek().totalTime)
			{
				return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
			}

			IList<InventoryEntity> rewardList = craftingRewardList(command, structure, player.getLevel(), when);
			int spaceConsumed = player.getInventory().calculateSpaceRequired(rewardList, 1);
			// Beds are counted only for monster rewards with a count above 1. processReward turns
			// exactly those into monster instances at level count − 1, so a count of 2 is a
			// level-1 hatch.
			int beds = 0;
			for (int i = 0; i < rewardList.Count; i++)
			{
				InventoryEntity ent = rewardList[i];
				if (ent.getStaticData().getType() == EntityType.MONSTER && ent.getCount() > 1)
				{
					beds += ((MonsterStatic)ent.getStaticData()).getBeds();
				}
			}

			// The inventory check is skipped when the rewards need no space. On either path the
			// preview list is returned to the pool before the bed checks, which use only the beds
			// total.
			if (spaceConsumed > 0)
			{
				if (GameServerState.Instance.getPlayerInventoryUsed() + spaceConsumed > GameServerStateBase.getPlayerInventoryLimit(player))
				{
					GameServerState.ReturnInventoryEntityList(rewardList, true);
					return ServerCommand.ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
				}
			}
			GameServerState.ReturnInventoryEntityList(rewardList, true);
			int coreID = GameServerStateBase.coreIsland().getDatabaseID();
			if (beds > 0)
			{
				// Beds are counted on the core island, not on the structure's island. Example: 10
				// beds with 8 used leaves 2, so rewards needing 3 beds fail with
				// INSUFFICIENT_BEDS.
				int freeBeds = GameServerState.Instance.bedCount(coreID) - GameServerState.Instance.usedBeds(coreID);
				if (freeBeds < beds)
				{
					return ServerCommand.ValidationCode.INSUFFICIENT_BEDS;
				}
				// This only fails when usedStorageBeds already exceeds storageBedCount.
				int freeStorageBeds = GameServerState.Instance.storageBedCount(coreID) - GameServerState.Instance.usedStorageBeds(coreID);
				if (freeStorageBeds < 0)
				{
					return ServerCommand.ValidationCode.INSUFFICIENT_STORAGE;
				}
			}
			return ServerCommand.ValidationCode.SUCCESS;
		}

		/// <summary>
		/// After canCollect passes, draws the front recipe's rewards through the non-specialized
		/// path, on a new RNG built from the queue's RNG. Each monster, structure or decoration
		/// reward is checked with canPlaceItem at the given island, grid, x, y and flip. The first
		/// code that is not SUCCESS is returned.
		/// </summary>
		public static ServerCommand.ValidationCode canPlaceReward(ServerCommand command, Structure structure, PlayerState player, ServerTime when, int islandId, int gridId, int x, int y, bool flip)
		{
			ServerCommand.ValidationCode canCollect = GameCraftQueueCollect.canCollect(command, structure, player, when);
			if (canCollect != ServerCommand.ValidationCode.SUCCESS)
			{
				return canCollect;
			}
			RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(structure.craftingQueue.peek().recipeId);
			RNG randomSource = new RNG(structure.craftingQueue.getRNG());
			IList<InventoryEntity> rewards = recipe.internalFindReward(false, randomSource, player.getLevel());
			foreach (InventoryEntity current in rewards)
			{
				if (current.getStaticData().getType() == EntityType.MONSTER || current.getStaticData().getType() == EntityType.STRUCTURE || current.getStaticData().getType() == EntityType.DECORATION)
				{
					canCollect = GameServerState.Instance.canPlaceItem(current.getStaticData(), islandId, gridId, x, y, flip);
					if (canCollect != ServerCommand.ValidationCode.SUCCESS)
					{
						return canCollect;
					}
				}
			}
			GameServerState.ReturnInventoryEntityList(rewards, true);
			return ServerCommand.ValidationCode.SUCCESS;
		}
		/// <summary>
		/// Returns an empty pooled list when the queue is missing or empty. When the queue has
		/// specialized data, only cave structures give rewards: one draw from the recipe in
		/// specializedData[0], then draws from specializedData[1]. Other specialized queues give
		/// nothing here. Without specialized data, the front item's recipe is drawn once.
		/// </summary>
		public static IList<InventoryEntity> craftingRewardList(ServerCommand command, Structure crafter, int playerLevel, ServerTime when)
		{
			IList<InventoryEntity> rewards = GameServerState.GetInventoryEntityList();
			if (crafter.craftingQueue != null && crafter.craftingQueue.internalQueuedItems() != null && crafter.craftingQueue.internalQueuedItems().Count > 0)
			{
				int[] specializedData = crafter.craftingQueue.internalGetSpecializedData();
				RNG randomSource = new RNG(crafter.craftingQueue.getRNG());
				if (specializedData != null)
				{
					if (GameServerStateBase.isCave(crafter))
					{
						RecipeStatic item = GameServerState.Instance.getStaticData().recipe(specializedData[0]);
						IList<InventoryEntity> foundReward = item.internalFindReward(true, randomSource, playerLevel);
						for (int i = 0; i < foundReward.Count; i++)
						{
							rewards.Add(foundReward[i]);
						}
						// Lists whose entries have been moved into another list are returned with
						// false. Lists that still hold their entries are returned with true.
						GameServerState.ReturnInventoryEntityList(foundReward, false);
						item = GameServerState.Instance.getStaticData().recipe(specializedData[1]);
						int startItemCount = rewards.Count;
						// Keeps drawing until the second recipe has added at least one item, so a
						// cave result always contains something from it.
						while (rewards.Count == startItemCount)
						{
							foundReward = item.internalFindReward(true, randomSource, playerLevel);
							for (int i = 0; i < foundReward.Count; i++)
							{
								rewards.Add(foundReward[i]);
							}
							GameServerState.ReturnInventoryEntityList(foundReward, false);
						}
					}
				}
				else
				{
					CraftingQueuedItem item = crafter.craftingQueue.peek();
					RecipeStatic rewardItem = GameServerState.Instance.getStaticData().recipe(item.recipeId);
					IList<InventoryEntity> foundReward = rewardItem.internalFindReward(false, randomSource, playerLevel);
					for (int i = 0; i < foundReward.Count; i++)
					{
						rewards.Add(foundReward[i]);
					}
					GameServerState.ReturnInventoryEntityList(foundReward, false);
				}
			}
			return rewards;
		}
		public override int diamondCost(PlayerState player)
		{
			return GameStructureSpeedup.offerDiamondCost(player, this);
		}
		/// <summary>
		/// The piggybank is credited with the recipe's base time, or 0 when there is no recipe,
		/// before the queue is processed. processSpecialQueue or processNormalQueue then pops the
		/// queue and returns the drawn rewards.
		/// </summary>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameCraftQueueCollect gameCraftQueueCollect = this;
			GameServerState.debugPrintCommand("structure #{0} collecting at time: {1}", new object[]
			{
				gameCraftQueueCollect.instanceId,
				gameCraftQueueCollect.when.getLong()
			});
			Structure structure = (Structure)player.findItemInstance(gameCraftQueueCollect.instanceId);
			// The recipe is read before the queue is popped by the process calls below. A whirlpool
			// pair without a recipe has none: it gives its two items back.
			RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(structure.craftingQueue.peek().recipeId);
			player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.CRAFT_STANDARD, recipe != null ? recipe.getBaseTime() : 0);
			IList<InventoryEntity> foundRewards;
			if (structure.craftingQueue.internalGetSpecializedData() != null)
			{
				foundRewards = gameCraftQueueCollect.processSpecialQueue(player, structure);
			}
			else
			{
				foundRewards = gameCraftQueueCollect.processNormalQueue(player, structure);
			}
			bool destroyObstacle = false;
			// The recipe != null test ends the loop at once for a whirlpool pair without a recipe.
			for (int i = 0; recipe != null && i < recipe.getRewards().Count; i++)
			{
				if (recipe.getRewards()[i].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy().getDatabaseID())
				{
					destroyObstacle = true;
					break;
				}
			}
			// Only for recipes that destroy the structure: each reward that is visible in the
			// inventory or is diamonds raises OBSTACLE_REMOVE_REWARD with its database id.
			if (destroyObstacle)
			{
				for (int i = 0; i < foundRewards.Count; i++)
				{
					if (foundRewards[i].getStaticData().getInventoryVisible() || GameServerState.isDiamonds(foundRewards[i]))
					{
						GameServerState.Instance.getQuestManager().triggerEvent(player, gameCraftQueueCollect.when, new QuestEvent[]
						{
							new QuestEvent(QuestEventName.OBSTACLE_REMOVE_REWARD, (long)foundRewards[i].getDatabaseID())
						});
					}
				}
			}
			// Uses the same formula as addXPToReward, but the XP goes straight to the player.
			// Example with an unchanged modifier: rewards of total coin cost 250 give 250, which
			// yields 2 XP. The metrics record the modified value before the division by 100.
			long xp = 0;
			foreach (InventoryEntity item in foundRewards)
			{
				GameCraftQueueCollect.processReward(item, player, structure, gameCraftQueueCollect.when);
				xp += (item.getCount() * item.getStaticData().getCoinCost());
			}
			xp = offer.applyModXpUp(Math.Max(100L, xp));
			player.addItem(PlayerState.InventoryType.Default, new InventoryEntity(GameServerState.XPID(), xp / 100L));
			additionalMetricsData.add("structure", structure);
			additionalMetricsData.addItemList("items", foundRewards);
			additionalMetricsData.add("xp", xp);
			GameServerState.ReturnInventoryEntityList(foundRewards, true);
		}

		/// <summary>
		/// Quest events fire first for every reward: CAVE_COLLECT_ITEM for caves, then CRAFT_ITEM
		/// with the count. Decorations also raise a CRAFT_ITEM of 0 and DECORATION_STATIC. After
		/// that the reward becomes a monster instance, is dropped, levels up the crafter, destroys
		/// the crafter or is added to the inventory.
		/// </summary>
		public static void processReward(InventoryEntity reward, PlayerState player, Structure crafter, ServerTime when)
		{
			if (GameServerState.isCave(crafter))
			{
				GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[]
                {
                    new QuestEvent(QuestEventName.CAVE_COLLECT_ITEM, (long)reward.getDatabaseID())
                });
			}
			QuestEvent collectItemEvent = new QuestEvent(QuestEventName.CRAFT_ITEM, (long)reward.getDatabaseID());
			// The long count is cast to int for the event.
			collectItemEvent.setCount((int)reward.getCount());
			GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[]
            {
                collectItemEvent
            });
			if (reward.getStaticData().getType() == EntityType.DECORATION && reward.getCount() >= 1)
			{
				GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[]
                {
                    new QuestEvent(QuestEventName.CRAFT_ITEM, 0L),
                    new QuestEvent(QuestEventName.DECORATION_STATIC, (long)reward.getDatabaseID())
                });
			}
			// A monster count of 1 falls to the else branch and is added to the inventory as a
			// plain item. A count of 2 builds a level-1 monster, which raises MONSTER_HATCH and
			// updates the recipe list.
			if (reward.getStaticData().getType() == EntityType.MONSTER && reward.getCount() > 1)
			{
				Monster monster = GameServerState.createEntityInstanceFromStatic<Monster>(reward.getStaticData(), player.getMyGlobalRNG(), player.generateInstanceId());
				monster.setLevel((byte)(reward.getCount() - 1));
				SortedDictionary<int, Quest> monsterQuests = GameServerState.Instance.getQuestManager().createQuestOrder(player, monster, monster.getIslandDatabaseID());
				GameServerState.Instance.registerDynamicQuests(player, monsterQuests);
				if (monster.getLevel() == 1)
				{
					GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[]
					{
						new QuestEvent(QuestEventName.MONSTER_HATCH, (long)reward.getDatabaseID())
					});
					player.updateRecipeList(monster.getEntityDatabaseID());
				}
				player.addInstanceItem(monster);
			}
			else
			{
				// A recipe the player already holds is dropped here, after its CRAFT_ITEM events
				// have already fired.
				if (reward.getStaticData().getType() == EntityType.RECIPE && player.getInventory().count(reward.getDatabaseID()) != 0L)
				{
					//Dont add the items.  Player already has them
					return;
				}
				if (reward.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade().getDatabaseID())
				{
					// The upgrade reward's count is a target level, and the crafter rises at most
					// one level per collect. Example: level 2 with count 5 becomes level 3, and
					// level 5 with count 5 stays unchanged.
					if (crafter.getLevel() < reward.getCount())
					{
						crafter.setLevel(crafter.getLevel() + 1);
						GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[]
						{
							new QuestEvent(QuestEventName.STRUCTURE_STATIC, (long)crafter.getEntityDatabaseID()),
							new QuestEvent(QuestEventName.STRUCTURE_LEVEL, (long)crafter.getLevel())
						});
					}
				}
				else
				{
					if (reward.getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureDestroy().getDatabaseID())
					{
						player.destroyInstanceItem(crafter);
						GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent[]
						{
							new QuestEvent(QuestEventName.OBSTACLE_REMOVE, (long)crafter.getEntityDatabaseID())
						});
					}
					else
					{
						player.addItem(PlayerState.InventoryType.Default, reward);
					}
				}
			}
		}

		/// <summary>
		/// Sets specializedData[0] to 1, the state that processSpecialQueue treats as a ready boat
		/// order. Queues the airship docking recipe for boatOrderTimer, from the queue's current
		/// start time, then pops the front entry and removes the player's boat order for this
		/// crafter.
		/// </summary>
		public static void boatIsReseting(PlayerState player, Structure crafter, ServerTime when)
		{
			CraftingQueuedItem item = crafter.craftingQueue.peek();
			int[] specializedData = crafter.craftingQueue.internalGetSpecializedData();
			specializedData[0] = 1;
			crafter.craftingQueue.internalSetSpecializedData(specializedData);
			crafter.craftingQueue.internalAddCustom(GameServerState.Instance.getStaticData().getPlayerStaticState().getAirshipRecipeDocking(), GameServerState.Instance.getStaticData().getPlayerStaticState().boatOrderTimer, crafter.craftingQueue.getStartTime(), 1d);
			crafter.craftingQueue.pop();
			GameServerState.Instance.getQuestManager().removeBoatOrder(player, crafter);
		}

		/// <summary>
		/// Boats are driven by specializedData[0]: 1 reports the order ready, 2 resets the boat,
		/// and neither pops here or gives rewards. Caves repeat craftingRewardList's two-stage
		/// draw, but on the queue's RNG. A whirlpool draws from the recipe in specializedData[0].
		/// When that recipe is missing, the whirlpool gives one each of specializedData[1] and
		/// specializedData[2]. Every structure that is not a boat has its queue popped, including
		/// types that give nothing.
		/// </summary>
		private IList<InventoryEntity> processSpecialQueue(PlayerState player, Structure crafter)
		{
			IList<InventoryEntity> rewards = GameServerState.GetInventoryEntityList();
			GameStaticState staticData = GameServerState.Instance.getStaticData();
			int[] specializedData = crafter.craftingQueue.internalGetSpecializedData();
			if (GameServerStateBase.isBoat(crafter))
			{
				if (specializedData[0] == 1)
				{
					GameServerState.Instance.getQuestManager().boatOrderIsReady(player, crafter, when);
				}
				else
				{
					if (specializedData[0] == 2)
					{
						boatIsReseting(player, crafter, when);
					}
				}
			}
			else
			{
				if (GameServerState.isCave(crafter))
				{
					RNG rand = crafter.craftingQueue.getRNG();
					IList<InventoryEntity> foundReward = staticData.recipe(specializedData[0]).internalFindReward(true, rand, player.getLevel());
					for (int i = 0; i < foundReward.Count; i++)
					{
						rewards.Add(foundReward[i]);
					}
					GameServerState.ReturnInventoryEntityList(foundReward, false);
					int startItemCount = rewards.Count;
					while (rewards.Count == startItemCount)
					{
						foundReward = staticData.recipe(specializedData[1]).internalFindReward(true, rand, player.getLevel());
						for (int i = 0; i < foundReward.Count; i++)
						{
							rewards.Add(foundReward[i]);
						}
						GameServerState.ReturnInventoryEntityList(foundReward, false);
					}
				}
				else
				{
					if (GameServerState.isWhirlPool(crafter))
					{
						RecipeStatic foundRecipe = staticData.recipe(specializedData[0]);
						if (foundRecipe == null)
						{
							RecipeStaticBase.addRewardToList(false, specializedData[1], 1L, player.getLevel(), rewards);
							RecipeStaticBase.addRewardToList(false, specializedData[2], 1L, player.getLevel(), rewards);
						}
						else
						{
							IList<InventoryEntity> foundReward = foundRecipe.internalFindReward(true, crafter.craftingQueue.getRNG(), player.getLevel());
							for (int i = 0; i < foundReward.Count; i++)
							{
								rewards.Add(foundReward[i]);
							}
							GameServerState.ReturnInventoryEntityList(foundReward, false);
						}
					}
				}
				crafter.craftingQueue.pop();
			}
			return rewards;
		}
		/// <summary>
		/// Pops first and reads the recipe from the popped item, so the draw uses the item that
		/// just finished.
		/// </summary>
		private IList<InventoryEntity> processNormalQueue(PlayerState player, Structure crafter)
		{
			CraftingQueuedItem item = crafter.craftingQueue.pop();
			RecipeStatic rewardItem = GameServerState.Instance.getStaticData().recipe(item.recipeId);
			return rewardItem.internalFindReward(false, crafter.craftingQueue.getRNG(), player.getLevel());
		}
	}
}
