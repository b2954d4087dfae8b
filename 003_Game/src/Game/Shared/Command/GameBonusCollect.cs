/*
 * Handles collecting a prize from a chosen slot of a player's spinner board and placing or storing
 * that prize. checkValidity, reward and specialProcess all read the prize through reward(), which
 * fills a pooled list that each caller returns with ReturnInventoryEntityList. When the target
 * slot is ahead of the board token, the missing distance is paid in spinner step items.
 * missingItems and diamondCost price the steps still needed to reach the final slot, but only
 * after a valid board expiry is no longer after the command time. The two private static helpers
 * keep the placement rules and the creation steps next to each other, so the same item types pass
 * both.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    /// <summary>
    /// Command to collect a reward from a spinner board 
    /// </summary>
    public class GameBonusCollect : ServerLocationCommand
    {
        /// <summary>
        /// Hides the base command code; commandType returns this value.
        /// </summary>
        public new const int commandCode = 1132;

        /// <summary>
        /// Together with the island, grid, position and flip from the base class, these fields are
        /// written by buildJson and read back by fromJson under the same keys.
        /// </summary>
        protected int boardId;
        protected int slotId;
        protected bool flip;

        public GameBonusCollect(ServerTime when, int boardId, int slotId, int islandId, int gridId, int x, int y, 
                bool flip) : base(when, islandId, gridId, x, y)
        {
            this.boardId = boardId;
            this.slotId = slotId;
            this.flip = flip;
        }

        public GameBonusCollect() { }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "bonus_collect";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();

            builder.add(INSTANCE_ID_KEY, boardId);
            builder.add(SLOT_KEY, slotId);
            builder.add(FLIP_KEY, flip);

            return builder;
        }

        /// <summary>
        /// verify that the command is valid for the current player
        /// </summary>
        /// <param name="player">player</param>
        /// <returns>a response code</returns>
        protected override ValidationCode checkValidity(PlayerState player)
        {
            // A board id the player does not own gives INCORRECT_OBJECT_TYPE, before any slot
            // checks.
            SpinnerBoardProgress board = player.getBoardProgress(boardId);
            if (board == null)
            {
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            // The slot must lie in [0, boardLength); for a board of length 10, slots 0 to 9 pass.
            if (slotId < 0 || slotId >= board.getStaticData().boardLength)
            {
                return ValidationCode.NO_ITEMS_FOUND;
            }

            // The first prize is taken before the pooled list goes back. A slot with no prize, or
            // a slot at or below the last collected one, gives NO_ITEMS_FOUND. This means each
            // slot can be collected only once, and only in rising order.
            IList<InventoryEntity> rewardList = reward(player);
            InventoryEntity entity = rewardList != null && rewardList.Count > 0 ? rewardList[0] : null;
            GameServerState.ReturnInventoryEntityList(rewardList, true);
            if(entity == null || slotId <= board.getLastCollected())
            {
                return ValidationCode.NO_ITEMS_FOUND;
            }

            // INVALID_LOCATION does not stop validation here. It is returned at the end only if
            // the spin check below also passes; a step shortfall replaces it with
            // INSUFFICIENT_CURRENCY.
            ValidationCode rv = GameBonusCollect.canCreateAndPlaceItem(player, entity, 
                islandId, gridId, x, y, flip);
            if (rv != ValidationCode.SUCCESS && rv != ValidationCode.INVALID_LOCATION)
            {
                return rv;
            }

            // we have to ensure that the board has enough spins to create this level
            if(board.getPosition() + player.getInventory().count(GameServerStateBase.SpinnerStepID()) < slotId)
            {
                // Position plus step items held must reach the slot. With position 2 and 3 steps
                // held, slot 5 passes and slot 6 fails.
                return ValidationCode.INSUFFICIENT_CURRENCY;
            }

            return rv;
        }

        /// <summary>
        /// The shortfall is always counted toward the last slot (boardLength - 1), not toward
        /// slotId. With length 10, position 3 and 2 steps held, it returns 4 step items.
        /// </summary>
        public override List<InventoryEntity> missingItems(PlayerState player)
        {
            SpinnerBoardProgress board = player.getBoardProgress(boardId);
            if(board == null)
            {
                return null;
            }
            // Because of isAfter, a shortfall is reported only when the expiry is valid and the
            // command time is not before it.
            if (board.getBoardExpiry().isValid() == false || board.getBoardExpiry().isAfter(this.when))
            {
                // The board has expired or hasn't reached the final step, so don't allow diamond purchase
                return null;
            }

            if (slotId < 0 || slotId >= board.getStaticData().boardLength)
            {
                return null;
            }

            InventoryEntity staticEntity = board.getStaticData().locationPrize(this.slotId);
            if (staticEntity == null || slotId <= board.getLastCollected())
            {
                return null;
            }

            int spinsNeeded = (board.getStaticData().boardLength - 1) - board.getPosition() -
                (int)player.getInventory().count(GameServerState.SpinnerStepID());

            // A zero result still returns a list with a count of 0; only a negative result gives
            // null.
            if (spinsNeeded < 0)
            {
                return null;
            }

            return new List<InventoryEntity>()
            {
                new InventoryEntity(GameServerState.SpinnerStepID(), (long)spinsNeeded)
            };
        }

        /// <summary>
        /// Uses the same guards as missingItems. It also charges only when slotId is the final slot
        /// and at least one step is missing. The cost is the diamond price of that many spinner
        /// step entities.
        /// </summary>
        public override int diamondCost(PlayerState player)
        {
            SpinnerBoardProgress board = player.getBoardProgress(boardId);
            if (board == null)
            {
                return 0;
            }
            if (board.getBoardExpiry().isValid() == false || board.getBoardExpiry().isAfter(this.when))
            {
                // The board has expired or hasn't reached the final step, so don't allow diamond purchase
                return 0;
            }

            if (slotId < 0 || slotId >= board.getStaticData().boardLength)
            {
                return 0;
            }

            InventoryEntity staticEntity = board.getStaticData().locationPrize(this.slotId);
            if (staticEntity == null || slotId <= board.getLastCollected())
            {
                return 0;
            }

            // Only allow purchase if the board is at or beyond the last step, otherwise the server allows the player
            // full time to progress through the board before reaching the required step
            if (this.slotId + 1 < board.getStaticData().boardLength)
            {
                return 0;
            }

            int spinsNeeded = (board.getStaticData().boardLength - 1) - board.getPosition() -
                (int)player.getInventory().count(GameServerStateBase.SpinnerStepID());
            if (spinsNeeded <= 0)
            {
                return 0;
            }

            EntityStatic bonusStep = GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerStep();
            return GameServerState.Instance.entityDiamondCost(bonusStep, spinsNeeded);
        }

        /// <summary>
        /// The base fields island, grid, x and y are read again here with explicit keys after
        /// base.fromJson.
        /// </summary>
        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            boardId = json.getInt(INSTANCE_ID_KEY);
            slotId = json.getInt(SLOT_KEY);

            islandId = json.getInt(ISLAND_ID_KEY);
            gridId = json.getInt(GRID_ID_KEY);
            x = json.getInt("x");
            y = json.getInt("y");
            flip = json.getBoolean(FLIP_KEY);
        }

        /// <summary>
        /// The list comes from the shared pool and holds at most one prize. The board is not
        /// null-checked, so callers rely on checkValidity having found it.
        /// </summary>
        public override IList<InventoryEntity> reward(PlayerState player)
        {
            IList<InventoryEntity> rv = GameServerState.GetInventoryEntityList();
            SpinnerBoardProgress board = player.getBoardProgress(boardId);
            InventoryEntity entity = board.getStaticData().locationPrize(slotId);
            if (entity != null)
            {
                rv.Add(entity);
            }
            return rv;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            specialProcess(player, additionalMetricsData);
        }

        /// <summary>
        /// Runs only after validation, so the prize list is expected to have one entry. The entity
        /// is kept after its pooled list is returned.
        /// </summary>
        public WorldEntity specialProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("bonusCollect for board# {0} at time: {1}", boardId, when.getLong());

            SpinnerBoardProgress board = player.getBoardProgress(boardId);
            IList<InventoryEntity> rewardList = reward(player);
            InventoryEntity entity = rewardList[0];
            GameServerState.ReturnInventoryEntityList(rewardList, true);

            // Create item after the reward is generated (extension creates the same item instance as reward)
            WorldEntity returnEntity = GameBonusCollect.createAndPlaceItem(player, this, entity,
                    islandId, gridId, x, y, flip);
            // The token moves to the slot by spending step items. From position 2 to slot 5, 3
            // steps are removed and the token advances 3.
            if (board.getPosition() < slotId)
            {
                int advanceAmount = slotId - board.getPosition();
                player.removeItem(PlayerState.InventoryType.Default, new InventoryEntity(
                    GameServerState.SpinnerStepID(), advanceAmount));
                board.advanceToken(advanceAmount);
            }
            // Recording the slot blocks this slot and every lower one from being collected again.
            board.setLastCollected(slotId);

            // On collecting the final slot with a valid expiry still after the command time,
            // progress restarts from this command's time.
            if(board.getStaticData().boardLength == (slotId + 1))
            {
                if(board.getBoardExpiry().isValid())
                {
                    if(board.getBoardExpiry().isAfter(this.when))
                    {
                        // Restart time with the current collection time
                        board.resetProgress(this.when);
                    }
                }
            }

            additionalMetricsData.add(STATIC_ID_KEY, entity);
            return returnEntity;
        }

        /// <summary>
        /// Placement rules by prize type. Monsters on the core island need enough free beds and
        /// non-negative free storage before the grid check. Structures and decorations need only
        /// the grid check. Generic and recipe items need inventory space only when store-visible.
        /// Any other type gives INCORRECT_OBJECT_TYPE.
        /// </summary>
        private static ServerCommand.ValidationCode canCreateAndPlaceItem(PlayerState player, 
            InventoryEntity item, int islandId, int gridId, int x, int y, bool flip)
        {
            EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(item.getDatabaseID());
            if (entity.getType() == EntityType.MONSTER)
            {
                // if this is the core island verify that we have enough bedding
                if (islandId == GameServerState.coreIsland().getDatabaseID())
                {
                    MonsterStatic monster = (MonsterStatic)entity;
                    int openBeds = GameServerState.Instance.bedCount(islandId) - GameServerState.Instance.usedBeds(islandId);
                    if (openBeds < monster.getBeds())
                    {
                        return ValidationCode.INSUFFICIENT_BEDS;
                    }

                    int openStorage = GameServerState.Instance.storageBedCount(islandId) -
                        GameServerState.Instance.usedStorageBeds(islandId);
                    if (openStorage < 0)
                    {
                        return ValidationCode.INSUFFICIENT_STORAGE;
                    }
                }

                return GameServerState.Instance.canPlaceItem(entity, islandId, gridId, x, y, flip);
            }

            if (entity.getType() == EntityType.STRUCTURE || entity.getType() == EntityType.DECORATION)
            {
                return GameServerState.Instance.canPlaceItem(entity, islandId, gridId, x, y, flip);
            }

            if (entity.getType() == EntityType.GENERIC || entity.getType() == EntityType.RECIPE)
            {
                // only gets added to inventory if it's storeVisible
                if (entity.getStoreVisible() &&
                    (player.getInventory().getRequiredSpaces() + player.getInventory().calcInventoryRequired(item))
                    > GameServerState.getPlayerInventoryLimit(player))
                {
                    return ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
                }
            }
            else
            {
                // unknown type?!?
                return ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            return ValidationCode.SUCCESS;
        }

        /// <summary>
        /// Fires the quest events for the prize type, then credits the piggybank with the prize's
        /// sell price for its count. Generic and recipe prizes go into inventory, and the method
        /// returns null for them. Every other type becomes a placed world instance, which is
        /// returned.
        /// </summary>
        private static WorldEntity createAndPlaceItem(PlayerState player, ServerCommand command, 
            InventoryEntity item, int islandId, int gridId, int x, int y, bool flip)
        {
            WorldEntity entity = null;

            if (item.getStaticData().getType() == EntityType.MONSTER)
            {
                GameServerState.Instance.getQuestManager().triggerEvent(player, command.When,
                        new QuestEvent(QuestEventName.MONSTER_HATCH, item.getDatabaseID()),
                        new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
            }
            else if (item.getStaticData().getType() == EntityType.STRUCTURE)
            {
                GameServerState.Instance.getQuestManager().triggerEvent(player, command.When,
                        new QuestEvent(QuestEventName.STRUCTURE_BUY, item.getDatabaseID()),
                        new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
            }
            else if (item.getStaticData().getType() == EntityType.DECORATION)
            {
                GameServerState.Instance.getQuestManager().triggerEvent(player, command.When,
                        new QuestEvent(QuestEventName.ENTITY_BUY, 0L),
                        new QuestEvent(QuestEventName.DECORATION_STATIC, item.getDatabaseID()),
                        new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
            }

            player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.BONUS_COLLECT, item.getStaticData().sellPrice((int)item.getCount()));

            if (item.getStaticData().getType() == EntityType.GENERIC || item.getStaticData().getType() == EntityType.RECIPE)
            {
                // if it is a generic entity add it to the players inventory
                InventoryEntity entity2 = item;
                player.addItem(PlayerState.InventoryType.Default, entity2);
                // Adding XP can move the player across a level, so the level is checked right
                // after.
                if (entity2.getDatabaseID() == GameServerState.XPID())
                {
                    GameServerState.Instance.checkPlayerLevel();
                }
            }
            else
            {
                // The instance must get its position before addInstanceItem, so it is registered
                // already placed on the requested grid.
                entity = GameServerState.improvedCreateEntityInstanceFromStatic<WorldEntity>(player, item.getStaticData(), 0, 1, 1);

                // and place the entity to the world grid
                entity.internalSetPosition(islandId, gridId, x, y, flip);

                player.addInstanceItem(entity);

                // New completion quest per structure type
                if(item.getStaticData().getType() == EntityType.STRUCTURE &&
                        GameServerState.Instance.getStaticDataVersion() >= 10506)
                {
                    GameServerState.Instance.getQuestManager().triggerEvent(player,
                            command.When,
                            new QuestEvent(QuestEventName.STRUCTURE_OWNED, item.getDatabaseID()),
                            new QuestEvent(QuestEventName.COUNT, GameServerState.Instance.countEntities(item.getStaticData())));
                }
            }

            return entity;
        }
    }
}
