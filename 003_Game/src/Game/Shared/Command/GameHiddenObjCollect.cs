/*
 * Collects one hidden object spawned by a structure, whose spawn state lives as a
 * LimitedCollectionTimer stored in the structure's crafting-queue specialized data. Both
 * checkValidity and internalProcess find the structure's grid through the player's island, take
 * the grid's crystal recipe, build a timer from it and load the stored array into it.
 * checkValidity requires the recipe's first reward to be the requested object type, room for one
 * unit in the inventory and a current count above zero. internalProcess collects one, grants the
 * item and writes the timer back into the same array.
 */
using System;
using javax.json;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameHiddenObjCollect : UnauthenticatedServerCommand
    {
        public const int commandCode = 1800;

        private const System.String LABEL_ISLAND    = "islandId";
        private const System.String LABEL_OBJECTTYPE = "hiddenObjectTypeID";
        private const System.String LABEL_SPAWNING_ID   = "spawningId";
        
        /// <summary>
        /// islandId is only serialized and logged; the island actually used is the one the spawning
        /// structure reports.
        /// </summary>
        protected int islandId;
        protected int hiddenObjectTypeID;
        protected int spawningId;


        public GameHiddenObjCollect(ServerTime when, int hiddenObjectTypeID, int islandId, int spawningId) : base(when)
        {
            this.islandId = islandId;
            this.hiddenObjectTypeID = hiddenObjectTypeID;
            this.spawningId = spawningId;
        }

        public GameHiddenObjCollect()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "hidden_object_collect";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(LABEL_ISLAND, islandId);
            builder.add(LABEL_OBJECTTYPE, hiddenObjectTypeID);
            builder.add(LABEL_SPAWNING_ID, spawningId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            islandId = json.getInt(LABEL_ISLAND);
            hiddenObjectTypeID = json.getInt(LABEL_OBJECTTYPE);
            spawningId = json.getInt(LABEL_SPAWNING_ID);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            Entity spawningEnt = player.findItemInstance(spawningId);
            if (spawningEnt == null || !(spawningEnt is Structure))
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            Structure structure = (Structure)spawningEnt;
            Grid grid = player.getIslandByID(structure.getIslandDatabaseID()).getGridByID(structure.getGridId());
            RecipeStatic recipe = grid.getStaticData().crystalRecipe;

            // Without a crystal recipe the timer falls back to a count of 4 and 300 for both tick
            // duration and start time; either way the start time equals the tick duration. The
            // check further down still rejects a null recipe.
            int expectedCount = (recipe != null)? (int)recipe.getRewards()[0].getCount() : 4;
            int tickDuration = recipe != null? recipe.getBaseTime() : 300;
            int startTime = recipe != null? recipe.getBaseTime() : 300;

            LimitedCollectionTimer timer = new LimitedCollectionTimer(expectedCount, tickDuration, startTime, when);

            int[] timerSpecializedData = structure.craftingQueue.internalGetSpecializedData();
            // The stored timer state must hold at least two ints before timer.read loads it.
            if (timerSpecializedData == null || timerSpecializedData.Length < 2)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            timer.read(timerSpecializedData);

            if (recipe == null || recipe.getRewards()[0].getDatabaseID() != hiddenObjectTypeID)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }
            
            // Check for inventory overflow
            int calculatedInventoryRequired = player.getInventory().getRequiredSpaces() + player.getInventory().calcInventoryRequired(recipe.getRewards()[0].getDatabaseID(), 1);
            if (calculatedInventoryRequired > GameServerState.getPlayerInventoryLimit(player))
            {
                return ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
            }
            
            // Succeeds only while the timer shows at least one object waiting at the command's
            // time.
            if (timer.currentCount(when) > 0)
            {
                return ValidationCode.SUCCESS;
            }
            
            return ValidationCode.HIDDEN_OBJECT_NOT_READY;
        }


        public override IList<InventoryEntity> reward(PlayerState player)
        {
            IList<InventoryEntity> entities = GameServerState.GetInventoryEntityList();
            // One unit of the requested type, independent of the recipe reward's count.
            entities.Add(new InventoryEntity(hiddenObjectTypeID, 1));
            return entities;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            Structure structure = (Structure)player.findItemInstance(spawningId);
            GameServerState.debugPrintCommand("HiddenObjCollect: islandID={0} hiddenObjTypeID={1} spawningId={2} at time: {3}",
                islandId, hiddenObjectTypeID, spawningId, when.getLong());

            Grid grid = player.getIslandByID(structure.getIslandDatabaseID()).getGridByID(structure.getGridId());
            RecipeStatic recipe = grid.getStaticData().crystalRecipe;

            int expectedCount = (recipe != null)? (int)recipe.getRewards()[0].getCount() : 4;
            int tickDuration = recipe != null? recipe.getBaseTime() : 300;
            int startTime = recipe != null? recipe.getBaseTime() : 300;

            // The piggybank gets the tick duration before collectOne runs, so it is credited even
            // when collectOne returns false.
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.HIDDEN_OBJECT_COLLECT, tickDuration);
            LimitedCollectionTimer timer = new LimitedCollectionTimer(expectedCount, tickDuration, startTime, when);

			int[] timerSpecializedData = structure.craftingQueue.internalGetSpecializedData();
			timer.read(timerSpecializedData);

            // collectOne updates the timer in memory; the item, quest event and metrics follow
            // only when it returns true.
            if (timer.collectOne(when))
            {
                IList<InventoryEntity> rewards = reward(player);
                player.addItems(PlayerState.InventoryType.Default, rewards);
                // treasure found
                GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent(QuestEventName.FIND_HIDDEN_ITEM, hiddenObjectTypeID));

                additionalMetricsData.addItemList("rewards", rewards);
                // The list goes back through ReturnInventoryEntityList only after addItems and the
                // metrics have read it.
                GameServerState.ReturnInventoryEntityList(rewards, true);
            }

            // The timer is written into the same array and set back on the queue whether or not an
            // object was collected.
            timer.write(timerSpecializedData);
            structure.craftingQueue.internalSetSpecializedData(timerSpecializedData);


        }
    }
}
