/*
 * Sells the finished front item of a structure's crafting queue for coins instead of collecting
 * it. canSell succeeds only when the front item has finished and its recipe's first reward is a
 * monster with count 2. soldItems draws the rewards the front recipe would give. When reward
 * previews a sale, it draws on a new RNG built from the queue's RNG; when internalProcess carries
 * one out, it uses the queue's RNG itself. The price is half the summed sell prices, with a floor
 * of 1. internalProcess pops the item, pays the coins and raises sale quest events. It still
 * grants any diamonds or XP among the drawn items.
 */
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class GameCraftQueueSell : ServerEntityCommand
	{
		public const int commandCode = 1602;
		public GameCraftQueueSell(ServerTime when, int instanceId) : base(when, instanceId)
		{
		}
		public GameCraftQueueSell()
		{
		}
		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "craft_sell";
		}
		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			return GameCraftQueueSell.canSell(player, this);
		}
		/// <summary>
		/// Checks run in this order: the instance must be a structure, the queue non-empty and the
		/// front recipe's reward list non-empty. The elapsed time must then be strictly greater
		/// than totalTime, so an equal time gives NO_ITEMS_FOUND. A finished item whose first
		/// reward is not a count-2 monster gives INCORRECT_OBJECT_TYPE.
		/// </summary>
		public static ServerCommand.ValidationCode canSell(PlayerState player, ServerEntityCommand this2)
		{
			Entity item = player.findItemInstance(this2.instanceId);
			if (item == null || item.getObjectType() != EntityType.STRUCTURE)
			{
				return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
			}
			Structure structure = (Structure)item;
			if (structure.craftingQueue.internalQueuedItems().Count == 0)
			{
				return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
			}
			RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(structure.craftingQueue.peek().recipeId);
			if (recipe.getRewards().Count == 0)
			{
				return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
			}
			if (structure.craftingQueue.getStartTime().elapsedSeconds(this2.When) > structure.craftingQueue.peek().totalTime)
			{
				if (recipe.getRewards()[0].getStaticData().getType() == EntityType.MONSTER && recipe.getRewards()[0].getCount() == 2)
				{
					return ServerCommand.ValidationCode.SUCCESS;
				}
				return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
			}
			return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
		}
		/// <summary>
		/// The result is null when sellPrice returns −1, which happens when soldItems found no
		/// structure, an empty queue or specialized data. Otherwise the result is a single coins
		/// entry.
		/// </summary>
		public override IList<InventoryEntity> reward(PlayerState player)
		{
			int sellValue = sellPrice(player, false);
			if (sellValue < 0)
			{
				return null;
			}
			IList<InventoryEntity> result = GameServerState.GetInventoryEntityList();
			InventoryEntity item = new InventoryEntity(GameServerState.CoinsID(), (long)sellValue);
			result.Add(item);
			return result;
		}
		/// <summary>
		/// With updateRNG false, soldItems draws on a new RNG built from the queue's RNG. The drawn
		/// list is returned to the pool once it has been priced.
		/// </summary>
		public int sellPrice(PlayerState player, bool updateRNG)
		{
			IList<InventoryEntity> itemsGoingToBeSold = soldItems(player, updateRNG);
			int sellValue = sellPrice(itemsGoingToBeSold);
			GameServerState.ReturnInventoryEntityList(itemsGoingToBeSold, true);
			return sellValue;
		}
		/// <summary>
		/// Diamonds and XP are left out of the price because internalProcess grants them as items.
		/// A monster is priced at sellPrice(1) whatever its count. Example: items priced 30 and 15
		/// total 45, and halving gives 22. A total of 1 halves to 0 and is raised to 1.
		/// </summary>
		private static int sellPrice(IList<InventoryEntity> items)
		{
			if (items == null)
			{
				return -1;
			}
			int itemSellPrice = 0;
			foreach (InventoryEntity current in items)
			{
				if (current.getStaticData().getDatabaseID() == GameServerState.DiamondsID())
				{
					continue;
				}
				if (current.getStaticData().getDatabaseID() == GameServerState.XPID())
				{
					continue;
				}
				if (current.getStaticData().getType() == EntityType.MONSTER)
				{
					itemSellPrice += current.getStaticData().sellPrice(1);
				}
				else
				{
					itemSellPrice += current.getStaticData().sellPrice((int)current.getCount());
				}
			}
			itemSellPrice /= 2;
			if (itemSellPrice < 1)
			{
				itemSellPrice = 1;
			}
			return itemSellPrice;
		}
		/// <summary>
		/// Returns null when the structure or queue is missing, when the queue is empty or when it
		/// carries specialized data. Otherwise it draws the rewards of the recipe of the first
		/// queued entry.
		/// </summary>
		private IList<InventoryEntity> soldItems(PlayerState player, bool updateRNG)
		{
			IList<InventoryEntity> newSoldItems = null;
			Structure structure = (Structure)player.findItemInstance(instanceId);
			if (structure != null && structure.craftingQueue != null && structure.craftingQueue.internalQueuedItems().Count > 0)
			{
				CraftingQueuedItem queuedItem = structure.craftingQueue.internalQueuedItems()[0];
				RNG randomSource = structure.craftingQueue.getRNG();
				if (!updateRNG)
				{
					randomSource = new RNG(randomSource);
				}
				if (structure.craftingQueue.internalGetSpecializedData() == null)
				{
					RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(queuedItem.recipeId);
					newSoldItems = recipe.internalFindReward(false, randomSource, player.getLevel());
				}
			}
			return newSoldItems;
		}
		public override int diamondCost(PlayerState player)
		{
			return GameStructureSpeedup.offerDiamondCost(player, this);
		}
		/// <summary>
		/// Does nothing for queues with specialized data. The items are drawn on the queue's RNG
		/// before the item is popped. The piggybank is credited with the same total that is paid in
		/// coins.
		/// </summary>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameCraftQueueSell gameCraftQueueSell = this;
			GameServerState.debugPrintCommand("structure #{0} selling result at time:{1}", new object[]
			{
				gameCraftQueueSell.instanceId,
				gameCraftQueueSell.when.getLong()
			});
			Structure structure = (Structure)player.findItemInstance(gameCraftQueueSell.instanceId);
			if (structure.craftingQueue.internalGetSpecializedData() == null)
			{
				IList<InventoryEntity> itemsGoingToBeSold = soldItems(player, true);
				int sellItemsTotal = sellPrice(itemsGoingToBeSold);
				structure.craftingQueue.pop();
				InventoryEntity payment = new InventoryEntity(GameServerState.CoinsID(), (long)sellItemsTotal);
				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.CRAFTING_SELL, sellItemsTotal);
				player.addItem(PlayerState.InventoryType.Default, payment);
				// A null draw is replaced with an empty list, so the grant loop and the metrics
				// see no items.
				if (itemsGoingToBeSold == null)
				{
					itemsGoingToBeSold = new List<InventoryEntity>();
				}
				else
				{
					// Each sold item raises ENTITY_SELL. Structures also raise STRUCTURE_STATIC
					// and monsters MONSTER_STATIC, each with the item's database id.
					foreach (InventoryEntity current in itemsGoingToBeSold)
					{
						if (current.getStaticData().getType() == EntityType.STRUCTURE)
						{
							GameServerState.Instance.getQuestManager().triggerEvent(player, gameCraftQueueSell.when, new QuestEvent[]
							{
								new QuestEvent(QuestEventName.ENTITY_SELL, 0L),
								new QuestEvent(QuestEventName.STRUCTURE_STATIC, (long)current.getDatabaseID())
							});
						}
						else
						{
							if (current.getStaticData().getType() == EntityType.MONSTER)
							{
								GameServerState.Instance.getQuestManager().triggerEvent(player, gameCraftQueueSell.when, new QuestEvent[]
								{
									new QuestEvent(QuestEventName.ENTITY_SELL, 0L),
									new QuestEvent(QuestEventName.MONSTER_STATIC, (long)current.getDatabaseID())
								});
							}
							else
							{
								GameServerState.Instance.getQuestManager().triggerEvent(player, gameCraftQueueSell.when, new QuestEvent[]
								{
									new QuestEvent(QuestEventName.ENTITY_SELL, 0L)
								});
							}
						}
					}
				}
				// Diamonds and XP were left out of the price, so they are granted here as items.
				foreach (InventoryEntity current2 in itemsGoingToBeSold)
				{
					if (current2.getStaticData().getDatabaseID() == GameServerState.DiamondsID())
					{
						player.addItem(PlayerState.InventoryType.Default, current2);
					}
					else
					{
						if (current2.getStaticData().getDatabaseID() == GameServerState.XPID())
						{
							player.addItem(PlayerState.InventoryType.Default, current2);
						}
					}
				}
				additionalMetricsData.addItemList("items", itemsGoingToBeSold);
				additionalMetricsData.add("payment", payment);
				GameServerState.ReturnInventoryEntityList(itemsGoingToBeSold, true);
			}
		}
	}
}
