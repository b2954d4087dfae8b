/*
 * Rolls a player's spinner board, either as a free daily spin (spinType 0) or by spending one
 * spinner spin item. checkValidity gates the daily timer and the item stock. cost, missingItems
 * and diamondCost price the paid spin. reward previews the result through peekSpinValue, while
 * internalProcess takes it from getSpinValue. Both paths share internalReward: step items move the
 * board token, and every other reward goes into inventory. A daily spin also updates the
 * consecutive-day streak and the last spin time.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class GameBonusSpin : UnauthenticatedServerCommand
    {
        public new const int commandCode = 1131;

        /// <summary>
        /// Exposed only through the DiceToRoll property.
        /// </summary>
        private const int DICE_TO_ROLL = 3;

        protected int boardId;
        protected int spinType;

        public GameBonusSpin(ServerTime when, int boardId, int spinType) : base(when)
        {
            this.boardId = boardId;
            this.spinType = spinType;
        }

        public GameBonusSpin() { }

        public static int DiceToRoll
        {
            get { return DICE_TO_ROLL; }
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "bonus_spin";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();

            builder.add(INSTANCE_ID_KEY, boardId);
            builder.add(SPIN_TYPE_KEY, spinType);

            return builder;
        }

        /// <summary>
        /// verify that the command is valid for the current player
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>a response code</returns>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            SpinnerBoardProgress board = player.getBoardProgress(boardId);
            if (board == null)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            // A token already at or past the board length cannot spin again.
            if (board.getPosition() >= board.getStaticData().boardLength)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            if (spinType == 0)
            {
                // A daily spin earlier than the day after the last one is refused with
                // TIMER_DELAYED, unless one of the two quests lets it through.
                if (!when.isEqualOrAfter(player.getLastDailySpin().nextDay()))
                {

                    bool allowEarly = false;
                    // check that we're in the early dailyspin reward quest line 
                    // and that we're spinning in the expected order
                    Quest quest77 = GameServerState.Instance.getQuest(299);
                    Quest quest76 = GameServerState.Instance.getQuest(298);
                    // Because && binds tighter than ||, the position 0 test applies only to the
                    // second quest. An active first quest allows an early spin at any position.
                    if ((quest77 != null && GameServerState.Instance.getQuestManager().isQuestActive(player, quest77)) ||
                        (quest76 != null && GameServerState.Instance.getQuestManager().isQuestActive(player, quest76))
                            && board.getPosition() == 0)
                    {
                        allowEarly = true;
                    }

                    if (!allowEarly)
                    {
                        return ValidationCode.TIMER_DELAYED;
                    }
                }
            }
            else
            {
                // Every spin type other than 0 needs one spin item, matching cost and internalProcess.
                if (player.getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin().getDatabaseID()) < 1)
                {
                    return ValidationCode.INSUFFICIENT_CURRENCY;
                }
            }

            return ValidationCode.SUCCESS;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            boardId = json.getInt(INSTANCE_ID_KEY);
            spinType = json.getInt(SPIN_TYPE_KEY);
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            List<InventoryEntity> loot = new List<InventoryEntity>();
            // Only positive spin types list a cost. spinType 0 and negative types return an empty
            // list.
            if(spinType > 0)
            {
                InventoryEntity cost = new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin().getDatabaseID(), 1);
                loot.Add(cost);
            }
            return loot;
        }

        public override List<InventoryEntity> missingItems(PlayerState player)
        {
            if (spinType == 0)
            {
                return null;
            }

            int spinnerSpinId = GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin().getDatabaseID();
            if (player.getInventory().count(spinnerSpinId) > 0)
            {
                return null;
            }

            // This path runs only when the count is 0, so it always asks for exactly 1 spin item.
            return new List<InventoryEntity>()
            {
                new InventoryEntity(spinnerSpinId, 1 - player.getInventory().count(spinnerSpinId))
            };
        }

        public override int diamondCost(PlayerState player)
        {
            if (spinType == 0)
            {
                // free
                return 0;
            }

            EntityStatic bonusSpin = GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin();
            if (player.getInventory().count(bonusSpin.getDatabaseID()) > 0)
            {
                return 0;
            }

            // The diamond price of one spin item, charged only when the player holds none.
            return GameServerState.Instance.entityDiamondCost(bonusSpin, 1);
        }

        /// <summary>
        /// Previews the spin result without calling getSpinValue, so reward can report the result
        /// before processing takes it.
        /// </summary>
        public List<LootBagItem> peekSpinResults(PlayerState player)
        {
            SpinnerBoardProgress sbp = player.getBoardProgress(boardId);
            List<LootBagItem> spinValue = sbp.peekSpinValue();
            return spinValue;
        }

        /// <summary>
        /// generates the reward for the command
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>the reward</returns>
        public override IList<InventoryEntity> reward(PlayerState player)
        {
            List<LootBagItem> spinValue = peekSpinResults(player);
            return internalReward(player, spinValue);
        }

        /// <summary>
        /// this method determines the reward from the given spin values.
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>generates the reward for the command</returns>
        private IList<InventoryEntity> internalReward(PlayerState player, List<LootBagItem> spinValue)
        {
            IList<InventoryEntity> rv = GameServerState.GetInventoryEntityList();
            
            // All results count double when every die shows the same database id. One mismatch
            // drops the multiplier to 1. Three dice of A with count 1 give three entries of A×2,
            // while A, B, A gives counts of 1.
            int rollCount = 2;
            foreach (LootBagItem bi in spinValue)
            {
                if (bi.getDatabaseID() != spinValue[0].getDatabaseID())
                {
                    rollCount = 1;
                }
            }

            // give the player their loot
            foreach (LootBagItem bi in spinValue)
            {
                rv.Add(new InventoryEntity(bi.getDatabaseID(), bi.getCount() * rollCount));
            }

            // if it's the player's fifth day in a row give them a extra diceroll
            if (spinType == 0 && player.getConsecutiveDays(when) + 1 == 5)
            {
                rv.Add(new InventoryEntity(GameServerState.SpinnerSpinID(), 1));
            }

            return rv;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("bonusSpin for board# {0} at time: {1}", boardId, when.getLong());

            SpinnerBoardProgress sbp = player.getBoardProgress(boardId);
            List<LootBagItem> spinValue = sbp.getSpinValue();
            IList<InventoryEntity> reward = internalReward(player, spinValue);
            int advanceCount = 0;
            foreach (InventoryEntity entity in reward)
            {
                // Spinner step rewards are summed into token movement instead of going into
                // inventory.
                if (entity.getDatabaseID() == GameServerState.SpinnerStepID())
                {
                    advanceCount += (int)entity.getCount();
                }
                else
                {
                    player.addItem(PlayerState.InventoryType.Default, entity.getDatabaseID(), entity.getCount());
                }
            }
            additionalMetricsData.addItemList("reward", reward);

            if (advanceCount > 0)
            {
                sbp.advanceToken(advanceCount);
            }

            // The piggybank is credited with the number of steps moved, so a spin that moves the
            // token 0 steps adds 0.
            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.BONUS_SPIN, (int)advanceCount);

            if (spinType == 0)
            {
                // The streak wraps modulo 5 only for players whose static data version has the
                // fix. A new streak of 6 becomes 1, and 10 becomes 0.
                int consecDays = player.getConsecutiveDays(when) + 1;
                // Only do the cycle if we passed the balance change that enabled this
                if (PlayerState.serverDailyStreak.fixedIn(player.getInfo().getStaticDataVersion()) && consecDays > 5)
                {
                    consecDays %= 5;
                }
                player.setConsecutiveDays(consecDays);
                player.setLastDailySpin(when);
            }
            else
            {
                // Every non-daily spin type, negative ones included, removes one spin item here.
                InventoryEntity cost = new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin().getDatabaseID(), 1);
                player.removeItem(PlayerState.InventoryType.Default, cost);
                additionalMetricsData.add(COST_KEY, cost);
            }
        }
    }
}
