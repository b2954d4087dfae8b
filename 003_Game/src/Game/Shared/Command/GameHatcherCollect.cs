/*
 * Collects a finished hatch from a structure's crafting queue and places any hatched monster at
 * the grid position the command carries. checkValidity passes the placement checks to
 * GameCraftQueueCollect.canPlaceReward. specialProcess then pops the queue, rolls the recipe's
 * rewards, and turns monster rewards into new placed instances. Other rewards go to
 * GameCraftQueueCollect.processReward, and XP is finally awarded from the rewards' coin costs. The
 * created monster is returned so that callers other than internalProcess can use it.
 */
using javax.json;
using System;
using System.Collections.Generic;
using CraftingQueuedItem = Game.Shared.CraftingQueuedItem;

namespace Game.Shared.Command
{

    public class GameHatcherCollect : ServerEntityCommand
    {
        public const int commandCode = 1221;

        /// <summary>
        /// Target grid, cell coordinates and flip for the hatched monster, all sent in the JSON.
        /// </summary>
        public int gridId;
        public int x;
        public int y;
        protected bool flip;

        public GameHatcherCollect(ServerTime when, int instanceId, int gridId, int x, int y, bool flip)
            : base(when, instanceId)
        {
            this.gridId = gridId;
            this.x = x;
            this.y = y;
            this.flip = flip;
        }

        public GameHatcherCollect()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "hatch_collect";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder json = base.buildJson();
            json.add(GRID_ID_KEY, gridId);
            json.add("x", x);
            json.add("y", y);
            json.add(FLIP_KEY, flip);
            return json;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            gridId = json.getInt(GRID_ID_KEY);
            x = json.getInt("x");
            y = json.getInt("y");
            flip = json.getBoolean(FLIP_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            var entity = player.findItemInstance(instanceId);
            if (entity == null || entity.getObjectType() != EntityType.STRUCTURE)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            return GameCraftQueueCollect.canPlaceReward(this, (Structure)entity, player, when, entity.getIslandDatabaseID(), gridId, x, y, flip);
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            specialProcess(player, additionalMetricsData);
        }

        public WorldEntity specialProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("hatcher #{0} hatching at time:{1}", instanceId, when.getLong());

            var structure = (Structure)player.findItemInstance(instanceId);
            // pop removes the queued item. Its recipeId, not instanceId, picks the recipe whose
            // rewards are rolled with the queue's own RNG.
            CraftingQueuedItem craftingItem = structure.craftingQueue.pop();
            var recipe = GameServerState.Instance.getStaticData().recipe(craftingItem.recipeId);
            IList<InventoryEntity> moddedRewards = recipe.internalFindReward(false, structure.craftingQueue.getRNG(), player.getLevel());

            long finishedCoins = 0;

            Monster hatchingMonster = null;
            foreach (var reward in moddedRewards)
            {
                // A MONSTER reward with a count above 1 becomes a new instance whose level is
                // count − 1, so count 2 hatches a level 1 monster. A count of 1 goes through
                // processReward.
                if (reward.getStaticData().getType() == EntityType.MONSTER && reward.getCount() > 1)
                {
                    hatchingMonster = GameServerStateBase.createEntityInstanceFromStatic<Monster>(reward.getStaticData(), player.getMyGlobalRNG(), player.generateInstanceId());
                    hatchingMonster.setLevel((byte)(reward.getCount() - 1));
					var newQuests = GameServerState.Instance.getQuestManager().createQuestOrder(player, hatchingMonster, GameServerStateBase.coreIsland().getDatabaseID());
					GameServerState.Instance.registerDynamicQuests(player, newQuests);
					// Only a level 1 hatch raises quest events: one MONSTER_HATCH, one
					// ISLAND_STATIC and one HATCH_ELEMENT per gene, so two genes make four events.
					if (hatchingMonster.getLevel() == 1)
					{
						var geneList = ((MonsterStatic)hatchingMonster.getStaticData()).getGenes();
						var events = new QuestEvent[geneList.Count + 2];
						events[0] = new QuestEvent(QuestEventName.MONSTER_HATCH, reward.getDatabaseID());
						events[1] = new QuestEvent(QuestEventName.ISLAND_STATIC, structure.getIslandDatabaseID());

						for (int geneIndex = 0; geneIndex < geneList.Count; geneIndex++)
						{
							events[2 + geneIndex] = new QuestEvent(QuestEventName.HATCH_ELEMENT, geneList[geneIndex].getDatabaseID());
						}

						GameServerState.Instance.getQuestManager().triggerEvent(player, when, events);
                        player.updateRecipeList(hatchingMonster.getEntityDatabaseID());
                    }
                    hatchingMonster.internalSetPosition(structure.getIslandDatabaseID(), gridId, x, y, flip);
                    player.addInstanceItem(hatchingMonster);
                }
                else
                {
                    GameCraftQueueCollect.processReward(reward, player, structure, when);
                }
                // Every reward, monster or not, adds count × coin cost to the total. A hatched
                // monster counts with its count, not its level.
                finishedCoins += reward.getCount() * reward.getStaticData().getCoinCost();
            }

			player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.MONSTER_HATCH, recipe.getBaseTime());
            // The coin total is raised to at least 100 before the offer's XP modifier, then
            // divided by 100 with integer division. For example, 50 becomes 100 and gives 1 XP if
            // the modifier leaves it unchanged, while 1250 gives 12.
            finishedCoins = offer.applyModXpUp(Math.Max(100L, finishedCoins));
            player.addItem(PlayerState.InventoryType.Default, new InventoryEntity(GameServerStateBase.XPID(), finishedCoins / 100));

            additionalMetricsData.add("structure", structure);
            additionalMetricsData.addItemList("items", moddedRewards);
            // The metric stores the coin total before the division by 100.
            additionalMetricsData.add("xp", finishedCoins);

            // Runs after the metrics have recorded moddedRewards.
            GameServerState.ReturnInventoryEntityList(moddedRewards, true);

            // Null when no monster was hatched. With several monster rewards, all are added but
            // only the last is returned.
            return hatchingMonster;
        }
    }
}
