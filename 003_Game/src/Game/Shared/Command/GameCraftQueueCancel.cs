/*
 * Cancels one queued crafting item on a structure, chosen by its slot index, which is serialized
 * under SLOT_KEY with the base fields. checkValidity confirms the structure has a queue that holds
 * that slot. internalProcess then passes the slot and the command time to the queue's
 * internalCancelItem.
 */
using javax.json;
using System;

namespace Game.Shared.Command
{
    public class GameCraftQueueCancel : ServerEntityCommand
    {
        public const int commandCode = 1606;

        /// <summary>
        /// Index into the structure's queued items, counted from 0.
        /// </summary>
        protected int slotId;

        public GameCraftQueueCancel(ServerTime when, int instanceId, int slotId)
            : base(when, instanceId)
        {
            this.slotId = slotId;
        }

        public GameCraftQueueCancel()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }
        public override string commandName()
        {
            return "craft_cancel";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder json = base.buildJson();
            json.add(SLOT_KEY, slotId);
            return json;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            slotId = json.getInt(SLOT_KEY);
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            var entity = player.findItemInstance(instanceId);
            if (entity == null || entity.getObjectType() != EntityType.STRUCTURE)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            var structure = (Structure)entity;
            var queue = structure.craftingQueue;
            if (queue == null)
            {
                return ValidationCode.NO_CRAFTING_QUEUE;
            }

            // A slot must be below the item count: with 2 queued items, slot 1 passes and slot 2
            // fails with NO_ITEMS_FOUND.
            if (queue.internalQueuedItems().Count <= slotId)
            {
                return ValidationCode.NO_ITEMS_FOUND;
            }

            return ValidationCode.SUCCESS;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("structure #{0} canceling item in slot #{1} at time: {2}", instanceId, slotId, when.getLong());
            ServerTime modTime = when;
            // The cast relies on checkValidity having already confirmed that the instance is a
            // structure.
            var structure = (Structure)player.findItemInstance(instanceId);
            structure.craftingQueue.internalCancelItem(slotId, modTime);

			// we don't refund anything, the player failed to collect his reward in time.  that's how timers work.

            additionalMetricsData.add("structure", structure);
        }
    }

}
