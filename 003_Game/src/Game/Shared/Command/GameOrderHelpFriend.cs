/*
 * Hands goods to a friend's order slot. The player gives up count units of item and is rewarded
 * with price in both coins and XP. The target user, slot, item, count and price all travel in the
 * command's JSON instead of being looked up from an order, so validation checks only the player's
 * own stock. missingItems and the diamond formula mirror GameOrderComplete's pricing for the part
 * the player lacks.
 */
namespace Game.Shared.Command
{
    using Game.Shared;
    using javax.json;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class GameOrderHelpFriend : UnauthenticatedServerCommand
    {
        public const int commandCode = 0x57e;
        /// <summary>
        /// These fields are written under the shared keys in buildJson and read back by fromJson;
        /// price uses COST_KEY.
        /// </summary>
        protected int slot;
        protected int item;
        protected int count;
        protected int price;
        protected string user;

        public GameOrderHelpFriend(ServerTime when, string user, int slot, int item, int count, int price) : base(when)
        {
            this.user = user;
            this.slot = slot;
            this.item = item;
            this.count = count;
            this.price = price;
        }

        public GameOrderHelpFriend()
        {
        }

        public override int commandType() => 
            0x57e;

        public override string commandName() => 
            "order_help_friend";

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(USER_KEY, this.user);
            builder.add(SLOT_KEY, this.slot);
            builder.add(STATIC_ID_KEY, this.item);
            builder.add(COUNT_KEY, this.count);
            builder.add(COST_KEY, this.price);
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            this.user = json.getString(USER_KEY);
            this.slot = json.getInt(SLOT_KEY);
            this.item = json.getInt(STATIC_ID_KEY);
            this.count = json.getInt(COUNT_KEY);
            this.price = json.getInt(COST_KEY);
        }

        protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            if (player.getInventory().count(this.item) < this.count)
            {
                return ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET;
            }
            // A negative count is rejected with INVALID_COST_LIST.
            if (this.count < 0)
            {
                return ServerCommand.ValidationCode.INVALID_COST_LIST;
            }
            return ServerCommand.ValidationCode.SUCCESS;
        }

        public static IList<InventoryEntity> rewardList(int price, ServerCommand command)
        {
            // The list comes from GameServerState.GetInventoryEntityList. Coins and XP both equal
            // price; for example, a price of 25 gives 25 coins and 25 XP.
            IList<InventoryEntity> inventoryEntityList = GameServerState.GetInventoryEntityList();
            InventoryEntity coins = new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins().getDatabaseID(), (long) price);
            InventoryEntity xp = new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getXp().getDatabaseID(), (long) price);
            inventoryEntityList.Add(coins);
            inventoryEntityList.Add(xp);
            return inventoryEntityList;
        }

        public override IList<InventoryEntity> reward(PlayerState player) => 
            rewardList(this.price, this);

        /// <summary>
        /// The cost is the full count of the item, regardless of stock.
        /// </summary>
        public override List<InventoryEntity> cost(PlayerState player) => 
            new List<InventoryEntity> { new InventoryEntity(this.item, (long) this.count) };

        public override int diamondCost(PlayerState player) => 
            this.offerDiamondCost(player, this.offer);

        public int offerDiamondCost(PlayerState player, Offer offer) => 
            offer.applyModDiamondDown(this.dumbDiamondCost(player));

        /// <summary>
        /// Uses the same ceil(sqrt(count - 1) / 2 + value * count) formula as GameOrderComplete,
        /// but over this command's shortfall only. With enough stock the list is empty and the
        /// price is 0.
        /// </summary>
        protected int dumbDiamondCost(PlayerState player)
        {
            int total = 0;
            foreach (InventoryEntity entity in this.missingItems(player))
            {
                long count = entity.getCount();
                double calculatedDiamondValue = entity.getStaticData().getCalculatedDiamondValue();
                total += (int) Math.Ceiling((double) ((Math.Sqrt((double) (count - 1L)) / 2.0) + ((float) (calculatedDiamondValue * count))));
            }
            return total;
        }

        public override List<InventoryEntity> missingItems(PlayerState player)
        {
            List<InventoryEntity> list = new List<InventoryEntity>();
            // Example: a count of 10 with 7 owned leaves 3 missing; owning 10 or more adds
            // nothing.
            int missing = this.count - ((int) player.getInventory().count(this.item));
            if (missing > 0)
            {
                list.Add(new InventoryEntity(this.item, (long) missing));
            }
            return list;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("boat help for player:{0} slot#{1} buying {2} of {3} for ${4} at time: {5}", new object[] { this.user, this.slot, this.count, this.item, this.price, this.when.getLong() });
            InventoryEntity item = new InventoryEntity(this.item, (long) this.count);
            // Processing removes the goods and credits the piggybank with their sell price; the
            // coin and XP reward is not added here.
            player.removeItem(PlayerState.InventoryType.Default, item);
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.HELP_FRIEND, item.getStaticData().sellPrice((int) item.getCount()));
            additionalMetricsData.add(COST_KEY, item);
        }
    }
}
