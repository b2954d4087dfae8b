/*
 * Handles buying a new entity from static data and placing it. The command carries the static item
 * id, island, grid, coordinates and flip, and round-trips them through JSON. checkValidity runs a
 * chain of rejections: type, island, level, visibility, lock, beds or per-island limit, currency,
 * and finally the server's placement check. buyCost derives the raw price, and cost and
 * costWithStorage apply the offer's coin and diamond reductions. specialProcess spends that cost,
 * grants XP, creates and positions the instance, and fires quest events.
 */
using System.Collections.Generic;
using System.Linq;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command {
	/// <summary>
	/// Builds on ServerLocationCommand, whose islandId, gridId, x and y fields supply the placement
	/// values read throughout this class.
	/// </summary>
	public class GameEntityBuy : ServerLocationCommand {
		public const int commandCode = 1100;
		/// <summary>
		/// Whether the placed instance is mirrored; it is passed to the placement check and to the
		/// instance's position.
		/// </summary>
		protected bool flip;
		/// <summary>
		/// Static data id of the item being bought, not an instance id; it is also reported as the
		/// single target entity.
		/// </summary>
		public int databaseId;

		public GameEntityBuy(ServerTime when, int databaseId, int islandId, int gridId, int x, int y, bool flip) : 
				base(when, islandId, gridId, x, y) {
			this.databaseId = databaseId;
			this.flip = flip;
		}

		/// <summary>
		/// Parameterless constructor for an empty command that fromJson then fills.
		/// </summary>
		public GameEntityBuy() {
		}

		public override int commandType() {
			return (GameEntityBuy.commandCode);
		}

		public override string commandName() {
			return ("entity_buy");
		}

		/// <summary>
		/// Adds the static id and flip to the base fields; fromJson reads the same two keys, so the
		/// two methods must stay in step.
		/// </summary>
		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder builder = base.buildJson();
			builder.add(ServerEntityCommand.STATIC_ID_KEY, databaseId);
			builder.add(ServerEntityCommand.FLIP_KEY, flip);
			return (builder);
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			databaseId = json.getInt(ServerEntityCommand.STATIC_ID_KEY);
			flip = json.getBoolean(ServerEntityCommand.FLIP_KEY);
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			var staticState = GameServerState.Instance.getStaticData();
			var entity = staticState.getItemByID(databaseId);
			// A null cost list rejects the command with INVALID_COST_LIST before any other rule is
			// checked.
			var cost = this.cost(player);
			if (cost == null) {
				return (ValidationCode.INVALID_COST_LIST);
			}

			EntityStatic entityStatic = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			// Only monsters, decorations and structures can be bought; every later branch assumes
			// one of these three types.
			if (entityStatic.getType() != EntityType.MONSTER && entityStatic.getType() != EntityType.DECORATION &&
			    entityStatic.getType() != EntityType.STRUCTURE) {
				return (ValidationCode.PLACING_INVALID_ITEM_TYPE);
			}
			
			// A structure outside the core island and the zodiac island (when one exists) is
			// rejected unless the island id is 0 or x and y are both -1; monsters and decorations
			// skip this rule.
			if (islandId != GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId()) {
				if (GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland() == null ||
				    islandId != GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID()) {
					if (entityStatic.getType() != EntityType.DECORATION && entityStatic.getType() != EntityType.MONSTER &&
					    islandId != 0) {
						// The condition is false only when x and y are both -1, so (-1,-1) passes
						// while (-1,3) is rejected.
						if (x != y || x != -1) {
							return (ValidationCode.INVALID_ISLAND);
						}
					}
				}
			}

			// Island-restricted items must list this island id among their allowed islands.
			if (entityStatic.getIslandRestricted() && !entityStatic.getRestrictedToIslands().Contains(islandId)) {
				return (ValidationCode.INVALID_ISLAND);
			}

			if (player.getLevel() < entityStatic.getLevel()) {
				return (ValidationCode.INSUFFICIENT_LEVEL);
			}

			if (!entityStatic.getStoreVisible()) {
				return (ValidationCode.PLACING_INVALID_ITEM_TYPE);
			}

			// The lock state is judged against the offer attached to the command.
			if (entityStatic.getIsLocked(offer)) {
				return ValidationCode.ENTITY_LOCKED;
			}

			if (entity.getType() == EntityType.MONSTER) {
				// Bed and storage limits are enforced only on the core island. Example: 10 beds
				// with 8 used leave 2 free, so a monster needing 3 beds is rejected.
				if (islandId == GameServerStateBase.coreIsland().getDatabaseID()) {
					var freeBeds = GameServerState.Instance.bedCount(islandId) -
					               GameServerState.Instance.usedBeds(islandId);
					if (freeBeds < ((MonsterStatic)entity).getBeds()) {
						return ValidationCode.INSUFFICIENT_BEDS;
					}

					var freeStorageBeds = GameServerState.Instance.storageBedCount(islandId) -
					                      GameServerState.Instance.usedStorageBeds(islandId);
					if (freeStorageBeds < 0) {
						return ValidationCode.INSUFFICIENT_STORAGE;
					}
				}
			}
			else if (entity.getType() == EntityType.STRUCTURE) {
				var instances = GameServerState.Instance.findEntities(entity, islandId);
				// A maxPerIsland of 0 or less means no cap; with a cap of 2 and 2 instances
				// already on the island, a third purchase is refused.
				if ((entity as StructureStatic).maxPerIsland > 0 &&
				    instances.Count >= (entity as StructureStatic).maxPerIsland) {
					return ValidationCode.LIMIT_EXCEEDED;
				}
			}

			// Each entry of the offer-adjusted cost must be covered by the inventory; when the
			// item is placed from inventory, the single entry is one copy of the item itself.
			foreach (var item in cost) {
				if (player.getInventory().count(item.getDatabaseID()) < item.getCount()) {
					return ValidationCode.INSUFFICIENT_CURRENCY;
				}
			}

			// The final result is whatever the server's placement check returns, SUCCESS included.
			return GameServerState.Instance.canPlaceItem(entity, islandId, gridId, x, y, flip);
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			return null;
		}

		/// <summary>
		/// Returns the undiscounted price. A null entity gives null. A structure or decoration
		/// already held gives one copy of itself, when includeInventory is set. Extra structures
		/// get an escalating diamond price, and everything else gets the entity's island-specific
		/// cost.
		/// </summary>
		public static List<InventoryEntity> buyCost(PlayerState player, EntityStatic entity, int islandId,
				bool includeInventory) {
			if (entity == null) {
				return null;
			}

			if (entity.getType() == EntityType.STRUCTURE || entity.getType() == EntityType.DECORATION) {
				if (includeInventory && player.getInventory().count(entity.getDatabaseID()) > 0) {
					return new List<InventoryEntity>() {new InventoryEntity(entity.getDatabaseID(), 1)};
				}
			}

			if (entity.getType() == EntityType.STRUCTURE) {
				var staticStructure = entity as StructureStatic;
				var foundInstances = GameServerState.Instance.findEntities(entity, islandId);
				// Special-acquisition instances are not counted, so only regular purchases drive
				// the escalation.
				var realInstanceCount = 0;
				foreach (var instance in foundInstances) {
					if (!instance.isSpecialAcquisition()) {
						realInstanceCount++;
					}
				}

				if (realInstanceCount > 0 && staticStructure.getDiamondMultiplesCost() != null) {
					int cost = (int) staticStructure.getDiamondMultiplesCost()
							.tableDouble(1 + realInstanceCount + staticStructure.getLevel() * 0.03);
					cost = (cost / 10) * 10;
					if (cost > 0) {
						return new List<InventoryEntity>() {new InventoryEntity(GameServerStateBase.DiamondsID(), cost)};
					}
				}
			}

			return entity.getCost(islandId);
		}

		/// <summary>
		/// With a non-default offer, builds a new list in which coin and diamond amounts pass
		/// through the offer's reductions and other items are copied unchanged. Otherwise it
		/// returns buyCost's list itself. A held copy of the item counts as the price here.
		/// </summary>
		public override List<InventoryEntity> cost(PlayerState player) {
			var entity = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			var costs = buyCost(player, entity, islandId, true);
			List<InventoryEntity> adjCosts = new List<InventoryEntity>();
			if (offer != null && !offer.isDefaultOffer()) {
				//multiple cost, with multiple adjustments.
				for (int i = 0; i < costs.Count; i++) {
					if (costs[i].getDatabaseID() == GameServerStateBase.CoinsID()) {
						adjCosts.Add(new InventoryEntity(costs[i].getDatabaseID(),
							offer.applyModGoldDown((int) costs[i].getCount())));
					}
					else if (costs[i].getDatabaseID() == GameServerStateBase.DiamondsID()) {
						adjCosts.Add(new InventoryEntity(costs[i].getDatabaseID(),
							offer.applyModDiamondDown((int) costs[i].getCount())));
					}
					else {
						adjCosts.Add(new InventoryEntity(costs[i].getDatabaseID(), costs[i].getCount()));
					}
				}
			}
			else {
				adjCosts = costs;
			}

			return adjCosts;
		}

		/// <summary>
		/// Same adjustment as cost, but includeInventory defaults to false, so the price reflects
		/// buying fresh rather than placing a held copy.
		/// </summary>
		public List<InventoryEntity> costWithStorage(PlayerState player, bool includeInventory = false) {
			var entity = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			var costs = buyCost(player, entity, islandId, includeInventory);
			List<InventoryEntity> adjCosts = new List<InventoryEntity>();
			if (offer != null && !offer.isDefaultOffer()) {
				//multiple cost, with multiple adjustments.
				for (int i = 0; i < costs.Count; i++) {
					if (costs[i].getDatabaseID() == GameServerStateBase.CoinsID()) {
						adjCosts.Add(new InventoryEntity(costs[i].getDatabaseID(),
							offer.applyModGoldDown((int) costs[i].getCount())));
					}
					else if (costs[i].getDatabaseID() == GameServerStateBase.DiamondsID()) {
						adjCosts.Add(new InventoryEntity(costs[i].getDatabaseID(),
							offer.applyModDiamondDown((int) costs[i].getCount())));
					}
					else {
						adjCosts.Add(new InventoryEntity(costs[i].getDatabaseID(), costs[i].getCount()));
					}
				}
			}
			else {
				adjCosts = costs;
			}

			return adjCosts;
		}

		public override int diamondCost(PlayerState player) {
			var entity = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			// The diamond price comes from GameDiamondsBuyMissing.dumbDiamondCost for the static
			// entity, without any offer adjustment here.
			return GameDiamondsBuyMissing.dumbDiamondCost(player, entity);
		}

		public override List<InventoryEntity> missingItems(PlayerState player) {
			return WrappedServerCommand.dumbMissingItems(this, player, databaseId, islandId);
		}

		/// <summary>
		/// Runs the purchase through specialProcess and discards the created instance it returns.
		/// </summary>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			specialProcess(player, additionalMetricsData);
		}

		/// <summary>
		/// Steps run in order: structure quest trigger, payment, XP grant, instance creation,
		/// per-type setup, positioning and registration, post-placement quests, then metrics. The
		/// cost is recomputed here, so it must match what checkValidity approved.
		/// </summary>
		public WorldEntity specialProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameEntityBuy command = this;
			GameServerState.debugPrintCommand("buying an instance of id:{0} at time: {1}", command.databaseId,
				command.when.getLong());
			var entity = GameServerState.Instance.getStaticData().getItemByID(command.databaseId);
			if (entity.getType() == EntityType.MONSTER) {
			}
			else if (entity.getType() == EntityType.STRUCTURE) {
				GameServerState.Instance.getQuestManager().triggerEvent(player, command.when, 
						new QuestEvent(QuestEventName.STRUCTURE_BUY, entity.getDatabaseID()),
						new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
			}

			var cost = this.cost(player);
			// Payment is removed before XP is derived from the same list.
			player.removeItems(PlayerStateBase.InventoryType.Default, cost);
			bool paidInDiamonds = false;
			// Any diamond entry, whatever its amount, marks the purchase as paid in diamonds for
			// the quest event.
			foreach (var item in cost) {
				if (GameServerStateBase.isDiamonds(item)) {
					paidInDiamonds = true;
				}
			}

			if (paidInDiamonds) {
				GameServerState.Instance.getQuestManager().triggerEvent(player, command.when,
						new QuestEvent(QuestEventName.STRUCTURE_BUY_DIAMONDS, entity.getDatabaseID()));
			}

			long xpGain = 0;
			// A cost of exactly one copy of the bought item means it came from inventory. In that
			// case xpGain stays 0, and no XP, no decoration quest and only zero piggybank amounts
			// follow.
			if (cost.Count == 1 && cost[0].getDatabaseID() == command.databaseId) {
			}
			else {
				foreach (var item in cost) {
					// The XP base is the summed coin value of the price, floored at 10 and then
					// raised by the offer; the player gets a tenth. Example: 250 units of an item
					// with coin value 1 give 250, so 25 XP; a cost worth 4 is lifted to 10 and
					// yields 1 XP.
					var qty = (int) (item.getCount() * item.getStaticData().getCalculatedCoinValue());
					xpGain += qty;
				}

				if (xpGain < 10) {
					xpGain = 10;
				}

				// Without an offer, no XP bonus is applied.
				if (offer != null) {
					xpGain = offer.applyModXpUp(xpGain);
				}
				player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(GameServerStateBase.XPID(), xpGain / 10));
				if (entity.getType() == EntityType.DECORATION) {
					GameServerState.Instance.getQuestManager().triggerEvent(player, command.when,
							new QuestEvent(QuestEventName.ENTITY_BUY, 0),
							new QuestEvent(QuestEventName.DECORATION_STATIC, entity.getDatabaseID()),
							new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
				}
			}
			
			// Instance creation draws on the player's global RNG and a fresh instance id from the
			// player.
			var instance = GameServerStateBase.createEntityInstanceFromStatic<WorldEntity>(entity,
					player.getMyGlobalRNG(), player.generateInstanceId());
			// These two blocks both run. A monster is credited under both the monster and the
			// standard category, and a castle is credited as a castle and again as structure or
			// standard.
			if (entity.getType() == EntityType.MONSTER) {
				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.BUY_ENTITY_MONSTER, xpGain);
			}
			else if (GameServerStateBase.isCastle(instance)) {
				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.BUY_ENTITY_CASTLE, xpGain);
			}

			if (entity.getType() == EntityType.STRUCTURE) {
				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.BUY_ENTITY_STRUCTURE, xpGain);
			}
			else {
				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.BUY_ENTITY_STANDARD, xpGain);
			}

			if (entity.getType() == EntityType.MONSTER) {
				var monster = instance as Monster;
				// New monsters start at level 1 before quest orders are generated for them.
				monster.setLevel(1);
				var orders = GameServerState.Instance.getQuestManager().createQuestOrder(player, monster,
					islandId);
				GameServerState.Instance.registerDynamicQuests(player, orders);

				player.updateRecipeList(monster.getEntityDatabaseID());
				var genes = (monster.getStaticData() as MonsterStatic).getGenes();
				// The array has two fixed slots plus one per gene: index 0 is the hatch event,
				// index 1 the island, then the genes. A monster with 2 genes sends 4 events.
				QuestEvent[] questEvent = new QuestEvent[genes.Count + 2];
				questEvent[0] = new QuestEvent(QuestEventName.MONSTER_HATCH, entity.getDatabaseID());
				questEvent[1] = new QuestEvent(QuestEventName.ISLAND_STATIC, islandId);
				for (int i = 0; i < genes.Count; i++) {
					questEvent[2 + i] = new QuestEvent(QuestEventName.HATCH_ELEMENT, genes[i].getDatabaseID());
				}

				GameServerState.Instance.getQuestManager().triggerEvent(player, command.when, questEvent);
			}
			else if (GameServerStateBase.isBoat(instance)) {
				var boat = instance as Structure;
				boat.setLevel(1);
			}
			else if (entity.getType() == EntityType.STRUCTURE) {
				var structure = instance as Structure;
				structure.setLevel(1);
				// Quest orders for upgradeable structures are created only on static data version
				// 11425 or later.
				if (GameServerState.Instance.getStaticDataVersion() >= 11425 &&
				    structure.getStaticData() as StructureStatic is StructureStatic staticStruct &&
				    staticStruct.canUpgrade()) {
					var orders = GameServerState.Instance.getQuestManager().createQuestOrder(player, structure,
						islandId);
					GameServerState.Instance.registerDynamicQuests(player, orders);
				}
			}

			// The position is set before the instance is added to the player, so it enters the
			// player's items already placed.
			instance.internalSetPosition(islandId, gridId, x, y, flip);
			player.addInstanceItem(instance);

			if (instance.getStaticData().getType() == EntityType.STRUCTURE) {
				// The owned-structure event carries the total count of entities of this static
				// type, which includes the one just added.
				if (GameServerState.Instance.getStaticDataVersion() >= 10506) {
					GameServerState.Instance.getQuestManager().triggerEvent(player, command.When,
							new QuestEvent(QuestEventName.STRUCTURE_OWNED, instance.getEntityDatabaseID()),
							new QuestEvent(QuestEventName.COUNT,
									GameServerState.Instance.countEntities(instance.getStaticData())));
				}
			}
			else if (instance.getStaticData().getType() == EntityType.MONSTER) {
				var monster = instance as Monster;
				// Monsters bought off the core island are raised to that island's teleportLevel
				// and fire teleport quest events.
				if (islandId != GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIslandId()) {
					var monsterStatic = monster.getStaticData() as MonsterStatic;
					var island = GameServerState.Instance.getStaticData().island(islandId);
					monster.upgradeToLevel(player, island.teleportLevel);

					GameServerState.Instance.getQuestManager().triggerEvent(player, command.When,
							new QuestEvent(QuestEventName.TELEPORT_MONSTER_STATIC, instance.getEntityDatabaseID()),
							new QuestEvent(QuestEventName.TELEPORT_ISLAND_STATIC,
									instance.getIslandDatabaseID()));
				}
			}

			// Metrics record the same XP amount added to the inventory, the new instance and the
			// paid cost.
			additionalMetricsData.add("xp", xpGain / 10);
			additionalMetricsData.add(INSTANCE_ID_KEY, instance);
			additionalMetricsData.addItemList(COST_KEY, cost);
			return instance;
		}

		public override List<int> getTargetEntityIDs() {
			return new List<int>() {databaseId};
		}

		public override int getTargetIslandId() {
			return islandId;
		}
	}
}
