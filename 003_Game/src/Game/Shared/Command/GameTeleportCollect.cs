/*
 * Collects a finished teleport from a structure's crafting queue by moving the resulting monster
 * onto a chosen grid cell. Both command types ask the global state for the structure's
 * TeleportResults, fire monster and island quest events, call moveItem and pop the head of the
 * queue. GameTeleportCollect takes the island from the results and delegates placement checks to
 * GameCraftQueueCollect.canPlaceReward. GameTeleportCollect2 carries its own island and accepts -1
 * as meaning the results island. It also carries over the order timer of a matching entity on that
 * island and grants recipe rewards and XP.
 */
using System;
using javax.json;
using UnityEngine;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class GameTeleportCollect : ServerEntityCommand
    {
        public const int commandCode = 1211;

        /// <summary>
        /// These fields give the placement target; this command carries no island, which is taken
        /// from the teleport results instead.
        /// </summary>
        protected int gridId;
        protected int x;
        protected int y;
        /// <summary>
        /// Passed unchanged to the placement checks and to moveItem.
        /// </summary>
        protected bool flip;

        public GameTeleportCollect(ServerTime when, int instanceId, int gridId, int x, int y, bool flip)
            : base(when, instanceId)
        {
            this.gridId = gridId;
            this.x = x;
            this.y = y;
            this.flip = flip;
        }

        public GameTeleportCollect()
            : base()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "teleport_collect";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();

            builder.add(GRID_ID_KEY, gridId);
            builder.add("x", x);
            builder.add("y", y);
            builder.add(FLIP_KEY, flip);
            return builder;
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
            WorldEntity targetEnt = player.findItemInstance(instanceId);
            if (targetEnt == null || targetEnt.getObjectType() != EntityType.STRUCTURE)
                return ValidationCode.INCORRECT_OBJECT_TYPE;

            TeleportResults info = GameServerState.Instance.resultsTeleportCollect((Structure)targetEnt);
            // Validation reuses the craft-queue collect placement rules, passing in the results
            // island.
            return GameCraftQueueCollect.canPlaceReward(this, (Structure)targetEnt, player, when, info.islandId, gridId, x, y, flip);
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} teleportCollecting to grid:{1} @{2},{3} at time: {4}", this.instanceId, this.gridId, x, y, this.when.getLong());

            Structure crafter = (Structure)player.findItemInstance(instanceId);

            TeleportResults results = GameServerState.Instance.resultsTeleportCollect(crafter);

            // Quest events fire before the move, with the monster's database id and the results
            // island.
            GameServerState.Instance.getQuestManager().triggerEvent(player,when, new QuestEvent( QuestEventName.TELEPORT_MONSTER_STATIC, results.monster.getEntityDatabaseID()), new QuestEvent( QuestEventName.TELEPORT_ISLAND_STATIC, results.islandId));

            player.moveItem(results.monster, results.islandId, gridId, x, y, flip);
            // The queue is popped last, so the results were read while the item was still at its
            // head.
            crafter.craftingQueue.pop(); // consume the set

            additionalMetricsData.add("results", results);
        }
    }

    /// <summary>
    /// A location-based variant: island, grid and cell come from ServerLocationCommand, and the
    /// structure id is carried as an extra field.
    /// </summary>
    public class GameTeleportCollect2 : ServerLocationCommand
    {
        public const int commandCode = 1214;

        public int instanceId;
        protected bool flip;

        public GameTeleportCollect2(ServerTime when, int instanceId, int islandId, int gridId, int x, int y, bool flip)
            : base(when, islandId, gridId, x, y)
        {
            this.instanceId = instanceId;
            this.flip = flip;
        }

        public GameTeleportCollect2()
            : base()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "teleport_collect2";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(INSTANCE_ID_KEY, instanceId);
            builder.add(FLIP_KEY, flip);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            instanceId = json.getInt(INSTANCE_ID_KEY);
            flip = json.getBoolean(FLIP_KEY);
        }


        protected override ValidationCode checkValidity(PlayerState player)
        {
            WorldEntity targetEnt = player.findItemInstance(instanceId);
            if (targetEnt == null || targetEnt.getObjectType() != EntityType.STRUCTURE)
                return ValidationCode.INCORRECT_OBJECT_TYPE;

            Structure crafter = (Structure)targetEnt;
            // The collect rules are checked first, so placement is only checked for an item that
            // can be collected.
            ValidationCode current = GameCraftQueueCollect.canCollect(this, crafter, player,when);

            if (current != ValidationCode.SUCCESS)
                return current;

            TeleportResults info = GameServerState.Instance.resultsTeleportCollect(crafter);

            // A given island must match the results island. Here -1 is replaced by the results
            // island, so checkValidity changes islandId and must run before internalProcess reads
            // it.
            if (islandId != -1 && islandId != info.islandId)
                return ValidationCode.INVALID_ISLAND;
            if (islandId == -1)
                islandId = info.islandId;

            return GameServerState.Instance.canPlaceItem(info.monster.getStaticData(), islandId, gridId, x, y, flip);
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            Structure crafter = (Structure)player.findItemInstance(instanceId);
            CraftingQueuedItem todo = crafter.craftingQueue.peek();
            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(todo.recipeId);

            // This preview draws its rewards from a new RNG built from the queue's RNG, while
            // internalProcess passes the queue's RNG itself.
            RNG r = new RNG(crafter.craftingQueue.getRNG());
            IList<InventoryEntity> rewards = recipe.internalFindReward(false, r, player.getLevel());

            return rewards;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("entity #{0} teleportCollecting2 to grid:{1} @{2},{3} at time: {4}", this.instanceId, this.gridId, x, y, this.when.getLong());

            Structure crafter = (Structure)player.findItemInstance(instanceId);

            TeleportResults results = GameServerState.Instance.resultsTeleportCollect(crafter);

            GameServerState.Instance.getQuestManager().triggerEvent(player,when, new QuestEvent(QuestEventName.TELEPORT_MONSTER_STATIC, results.monster.getEntityDatabaseID()), new QuestEvent(QuestEventName.TELEPORT_ISLAND_STATIC, islandId));

            // Disconnect
            Quest quest1 = GameServerState.Instance.getOrder(results.monster);
            // If the teleported monster has an order, its timer start is copied from the order of
            // an entity with the same database id already on the target island. When there is no
            // such order, the start is set to an invalid time.
            if (quest1 != null)
            {
                // Get the time it should have been collected before teleporting it
                Entity disconnectEnt = player.findEntity(this.islandId, results.monster.getEntityDatabaseID());
                Quest quest2 = null;
                if (disconnectEnt != null)
                {
                    quest2 = GameServerState.Instance.getOrder(disconnectEnt);
                }

                if (quest2 != null)
                {
                    quest1.timer.internalSetStartTime(new ServerTime(quest2.timer.startTime()));
                }
                else
                {
                    quest1.timer.internalSetStartTime(ServerTime.InvalidTime());
                }
            }

            player.moveItem(results.monster, islandId, gridId, x, y, flip);
            // The popped item supplies the recipe used for the rewards.
            CraftingQueuedItem item = crafter.craftingQueue.pop(); // consume the set
            RecipeStatic recipe = GameServerState.Instance.getStaticData().recipe(item.recipeId);
            IList<InventoryEntity> rewards = recipe.internalFindReward(false, crafter.craftingQueue.getRNG(), player.getLevel());
            long piggy = 0;
            foreach (InventoryEntity item2 in rewards)
            {
                // Genes and monsters are not added to the inventory, but every reward still counts
                // toward the piggy value.
                if (!GameServerState.isGene(item2) && item2.getStaticData().getType() != EntityType.MONSTER)
                    player.addItem(PlayerStateBase.InventoryType.Default, item2);
                piggy += item2.getCount() * item2.getStaticData().getCoinCost();
            }

            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.TELEPORT_COLLECT, piggy);
            // XP is the offer-adjusted piggy value, at least 100, divided by 100. If the offer
            // leaves values unchanged, piggy 30 becomes 100 and gives 1 XP, and piggy 250 gives 2
            // XP.
            piggy = this.offer.applyModXpUp((long)Math.Max(100, piggy));
            player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(GameServerStateBase.XPID(), piggy / 100));

            additionalMetricsData.add("results", results);

            // The reward list is handed back to the global state once it has been used.
            GameServerState.ReturnInventoryEntityList(rewards, true);
        }

    }


}
