/*
 * Buys one extra crafting-queue slot on a player's structure and pays for it in diamonds.
 * checkValidity confirms the target is a structure with a crafting queue, checks that its slot
 * count is below the static maximum, and checks that the inventory covers every entry returned by
 * cost. internalProcess recomputes the same cost, credits its sell value to the piggy bank,
 * removes the diamonds and adds exactly one slot, then records the cost and the structure in the
 * metrics.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    public class GameStructureAddSlot : ServerEntityCommand
    {
        public const int commandCode = 1105;

        public GameStructureAddSlot(ServerTime when, int instanceId)
            : base(when, instanceId)
        {
        }

        public GameStructureAddSlot()
            : base()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "structure_add_slot";
        }

        protected override ValidationCode checkValidity(PlayerState player)
        {
            Entity item = player.findItemInstance(instanceId);
            if (item == null || (item.getObjectType() != EntityType.STRUCTURE))
                return ValidationCode.INCORRECT_OBJECT_TYPE;

            Structure structure = (Structure)item;
            if (structure.craftingQueue == null)
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            StructureStatic structureSD = GameServerState.Instance.getStaticData().structure(structure.getEntityDatabaseID());
            // Reaching the cap is reported as INSUFFICIENT_LEVEL, not as a separate code, so a
            // structure at 3 of 3 slots is refused here.
            if (structure.craftingQueue.getSlotCount() >= structureSD.maxSlotCount)
                return ValidationCode.INSUFFICIENT_LEVEL;

            // The cost depends on the current slot count, so validation and processing price the
            // same purchase as long as nothing changes the queue between them.
            List<InventoryEntity> buildCost = cost(player);
            foreach (InventoryEntity req in buildCost)
            {
                if (player.getInventory().count(req.getDatabaseID()) < req.getCount())
                    return ValidationCode.INSUFFICIENT_CURRENCY;
            }
            return ValidationCode.SUCCESS;
        }

        public override IList<InventoryEntity> reward(PlayerState player)
        {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            Structure structure = (Structure)player.findItemInstance(instanceId);

            List<InventoryEntity> cost = new List<InventoryEntity>();
            // The table key is the slot count plus 0.23 per structure level, and the looked-up
            // value is truncated to int; for 2 slots on a level 5 structure the key is 2 + 1.15 =
            // 3.15.
            int diamondCost = (int)GameServerState.Instance.getStaticData().getPlayerStaticState().getQueueSlotCost().tableDouble((double)structure.craftingQueue.getSlotCount() + (double)structure.getStaticData().getLevel() * 0.23);
            cost.Add(new InventoryEntity(GameServerStateBase.DiamondsID(), diamondCost));
            return cost;
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        /// <summary>
        /// This method does no null or type checks of its own, so it depends on the target having
        /// passed checkValidity.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("upgrading structure #{0} at time:{1}", this.instanceId, this.when.getLong());
            Structure structure = (Structure)player.findItemInstance(this.instanceId);

            List<InventoryEntity> diamonds = cost(player);
            int piggyBank = 0;
            foreach (InventoryEntity diamond in diamonds)
            {
                piggyBank += diamond.getStaticData().sellPrice((int)diamond.getCount());
            }
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.STRUCTURE_ADD_SLOT, piggyBank);
            player.removeItems(PlayerStateBase.InventoryType.Default,diamonds);
            // Each command adds one slot, so the next cost lookup uses a key one higher.
            structure.craftingQueue.internalAddSlotCount(1);

            additionalMetricsData.addItemList(COST_KEY, diamonds);
            additionalMetricsData.add("structure", structure);
        }
    }
}
