/*
 * Forces the hidden-object timer of a structure to spawn, sharing the timer state that
 * GameHiddenObjCollect reads from the structure's crafting-queue specialized data. checkValidity
 * requires a Structure whose grid has a crystal recipe and whose stored timer array has at least
 * two ints, and then passes only players below level 3. internalProcess rebuilds the timer with
 * the same parameters as the collect command, reads the array, calls forceSpawn at the command
 * time and writes it back.
 */
using System;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
    public class GameHiddenObjForceSpawn : UnauthenticatedServerCommand
    {
        public const int commandCode = 1801;

        private const System.String LABEL_ISLAND        = "islandId";
        private const System.String LABEL_SPAWNING_ID   = "spawningId";
        
        
        protected int islandId;
        protected int spawningId;


        public GameHiddenObjForceSpawn(ServerTime when, int islandId, int spawningId) : base(when)
        {
            this.islandId = islandId;
            this.spawningId = spawningId;
        }

        public GameHiddenObjForceSpawn()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "hidden_object_spawn";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(LABEL_ISLAND, islandId);
            builder.add(LABEL_SPAWNING_ID, spawningId);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            islandId = json.getInt(LABEL_ISLAND);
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
            // The grid comes from the island the structure reports, not from the islandId field,
            // which is only serialized and logged.
            Grid grid = player.getIslandByID(structure.getIslandDatabaseID()).getGridByID(structure.getGridId());
            RecipeStatic recipe = grid.getStaticData().crystalRecipe;
            if (recipe == null)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }
            
            int[] timerSpecializedData = structure.craftingQueue.internalGetSpecializedData();
            if (timerSpecializedData == null || timerSpecializedData.Length < 2)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            // The level gate is the last check: a level 2 player gets SUCCESS, while a level 3
            // player with an otherwise valid structure gets UNKNOWN_FAILURE.
            if ( player.getLevel() < 3 )
            {
                return ValidationCode.SUCCESS;
            }
			
            return ValidationCode.UNKNOWN_FAILURE;
        }


        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            Structure structure = (Structure)player.findItemInstance(spawningId);
            GameServerState.debugPrintCommand("Spawning Hidden Object: islandID={0} spawningId={1} at time: {2}",
                islandId, spawningId, when.getLong());

            Grid grid = player.getIslandByID(structure.getIslandDatabaseID()).getGridByID(structure.getGridId());
            RecipeStatic recipe = grid.getStaticData().crystalRecipe;

            // Count, tick duration and start time are derived as in GameHiddenObjCollect, so both
            // commands read and write the array with the same timer setup.
            int expectedCount = (recipe != null)? (int)recipe.getRewards()[0].getCount() : 4;
            int tickDuration = recipe != null? recipe.getBaseTime() : 300;
            int startTime = recipe != null? recipe.getBaseTime() : 300;

            LimitedCollectionTimer timer = new LimitedCollectionTimer(expectedCount, tickDuration, startTime, when);

			int[] timerSpecializedData = structure.craftingQueue.internalGetSpecializedData();
			timer.read(timerSpecializedData);
            // The timer is read before forceSpawn and written back afterwards; the write fills the
            // array that is then set on the crafting queue.
            timer.forceSpawn(when);
            timer.write(timerSpecializedData);
            structure.craftingQueue.internalSetSpecializedData(timerSpecializedData);
        }
    }
}
