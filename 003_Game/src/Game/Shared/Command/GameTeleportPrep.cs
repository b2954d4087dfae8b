/*
 * Validates and runs a teleport-preparation request in which a structure takes a monster off its
 * island and queues a recipe to send it to another island. checkValidity checks the structure, its
 * crafting queue, the monster and the target island, then rejects the request unless every
 * teleport cost item is already held. internalProcess removes that cost, records the monster and
 * destination on the queue, parks the monster on the limbo island and queues the recipe. The
 * static helpers derive cost, shortfall, recipe, time and diamond price, and
 * GameTeleportPrepBuyMissing calls them too.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
	
	[Obsolete]
	public class GameTeleportPrep : ServerEntityCommand {
		public const int commandCode = 1210;

		/// <summary>
		/// Instance id of the monster to send, resolved with findItemInstance; the inherited
		/// instanceId holds the structure.
		/// </summary>
		protected int monsterId;
		/// <summary>
		/// Database id of the destination island's static data.
		/// </summary>
		protected int islandId;

		public GameTeleportPrep(ServerTime when, int instanceId, int monsterId, int islandId) : base(when, instanceId) {
			this.monsterId = monsterId;
			this.islandId = islandId;
		}

		/// <summary>
		/// Leaves both ids at zero until fromJson fills them.
		/// </summary>
		public GameTeleportPrep() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override String commandName() {
			return "teleport_prep";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			// Both ids go under their own keys next to the base fields, and fromJson reads back
			// the same keys, so the two methods must change together.
			json.add(MONSTER_ID_KEY, monsterId);
			json.add(ISLAND_ID_KEY, islandId);
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			monsterId = json.getInt(MONSTER_ID_KEY);
			islandId = json.getInt(ISLAND_ID_KEY);
		
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			Entity ancientSwamp = player.findItemInstance(instanceId);
			Entity monster = player.findItemInstance(monsterId);

			// A structure or monster that cannot be found is reported as INCORRECT_OBJECT_TYPE,
			// not as a separate not-found code.
			if (ancientSwamp == null || monster == null) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			if (ancientSwamp.getObjectType() != EntityType.STRUCTURE) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			var structure = (Structure) ancientSwamp;

			CraftingQueue q = structure.craftingQueue;
			if (q == null) {
				return ValidationCode.NO_CRAFTING_QUEUE;
			}

			// A full queue rejects the request: with 2 slots and 2 queued items, 2 >= 2 fails.
			if ((int) q.internalQueuedItems().Count >= q.getSlotCount()) {
				return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
			}

			if (structure.getStaticData().getType() != EntityType.STRUCTURE) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			// For a monster-type entity only, this scans its island for another entity of the same
			// object type. If there is none, the monster is the last one there and may not leave.
			if (monster.getObjectType() == EntityType.MONSTER) {
				IEnumerable<WorldEntity> islandItems = player.getIslandItems(monster.getIslandDatabaseID());
				bool lastOfType = true;
				foreach (WorldEntity other in islandItems) {
					if (other.getObjectType() == monster.getObjectType() && !object.ReferenceEquals(other, monster)) {
						lastOfType = false;
					}
				}
				if (lastOfType) {
					return ValidationCode.LAST_ENTITY_OF_TYPE;
				}
			}

			IslandStatic fertilizeToIsland = GameServerState.Instance.getStaticData().island(islandId);

			if (fertilizeToIsland == null) {
				return ValidationCode.INVALID_ISLAND;
			}

			// The monster's entity type must appear in the destination island's monster map.
			if (!fertilizeToIsland.getMonsterMap().ContainsKey(monster.getEntityDatabaseID())) {
				return ValidationCode.MONSTER_CANT_GO_TO_ISLAND;
			}

			if (fertilizeToIsland == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland()) {
				return ValidationCode.TRYING_TO_GO_TO_CORE_ISLAND;
			}

			// teleportLevel is a minimum, so a level 4 monster fails for an island with
			// teleportLevel 5.
			if (fertilizeToIsland.teleportLevel > monster.getLevel()) {
				return ValidationCode.REQUIREMENTS_NOT_MET;
			}

			// A positive diamond price means at least one cost item is short, so this command only
			// passes once the player holds the full cost.
			if (teleportPrepDiamondCost(player, monster, islandId, this) > 0) {
				return ValidationCode.INSUFFICIENT_CURRENCY;
			}

			return ValidationCode.SUCCESS;
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			return null;
		}

		/// <summary>
		/// Returns the island's teleport cost after offer modifiers, which is the same list
		/// internalProcess removes.
		/// </summary>
		public override List<InventoryEntity> cost(PlayerState player) {
			WorldEntity monster = (WorldEntity)player.findItemInstance(monsterId);
			return costTeleportPrep(monster, islandId, this);
		}

        public override int diamondCost(PlayerState player) {
        	WorldEntity monster = (WorldEntity)player.findItemInstance(monsterId);
        	return teleportPrepDiamondCost(player, monster, islandId, this);
        }

		public override List<InventoryEntity> missingItems(PlayerState player) {
			Entity monster = player.findItemInstance(monsterId);
			return missingTeleportPrepItems(player, monster, islandId, this);
		}

		/// <summary>
		/// Relies on checkValidity having passed, because the lookups and casts here are not
		/// checked again.
		/// </summary>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameTeleportPrep command = this;
			GameServerState.debugPrintCommand("entity #{0} preparing to teleport #{1} to:{2} at time: {3}", command.instanceId, command.monsterId, command.islandId, command.when.getLong());

			ServerTime when = command.when;
			Structure ancientSwamp = (Structure) player.findItemInstance(command.instanceId);

			Monster monster = (Monster)  player.findItemInstance(command.monsterId);
			RecipeStatic recipe = teleportRecipe(monster, islandId, command);
			IslandStatic fertilizeToIsland = GameServerState.Instance.getStaticData().island(command.islandId);

			// The cost comes off first, then the queue data is set, the monster moves to limbo and
			// the recipe is queued, in that order.
			player.removeItems(PlayerStateBase.InventoryType.Default, costTeleportPrep(monster, command.islandId, command));

			// Stores the monster's entity type id, the destination island id and the monster's
			// instance id on the structure's queue as a three-element array.
			ancientSwamp.craftingQueue.internalSetSpecializedData(new int[]{monster.getEntityDatabaseID(), command.islandId, monster.getInstanceId()});
			// Moves the monster to the limbo island with zero coordinates, which takes it off its
			// home island while the recipe runs.
			player.moveItem(monster, GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland().getDatabaseID(), 0, 0, 0, false);

			ancientSwamp.internalQueueRecipe(recipe, when, offer.getModTime());

			additionalMetricsData.add(MONSTER_ID_KEY, monster);
			additionalMetricsData.add("to_island", command.islandId);
		}

		/// <summary>
		/// Gives the shortfall per cost item: a cost of 500 coins with 320 held gives an entry of
		/// 180 coins, and items held in full are left out.
		/// </summary>
		public static List<InventoryEntity> missingTeleportPrepItems(PlayerState player, Entity monster, int islandId, ServerCommand this2) {
			List<InventoryEntity> missing = new List<InventoryEntity>();
			foreach (InventoryEntity e in costTeleportPrep(monster, islandId, this2)) {
				if (player.getInventory().count(e.getDatabaseID()) < e.getCount()) {
					long count = e.getCount() - player.getInventory().count(e.getDatabaseID());
					missing.Add(new InventoryEntity(e.getDatabaseID(), count));
				}
			}
			return missing;
		}

		/// <summary>
		/// Builds new entries from the island's teleportCost, so the static list is not changed.
		/// With an offer, coin counts go through applyModGoldDown and diamond counts through
		/// applyModDiamondDown, and other items keep their count. The result depends only on
		/// islandId and the offer, so callers may pass null for the monster.
		/// </summary>
		public static List<InventoryEntity> costTeleportPrep(Entity monster, int islandId, ServerCommand this2) {
			IslandStatic fertilizeToIsland = GameServerState.Instance.getStaticData().island(islandId);
			List<InventoryEntity> cost = fertilizeToIsland.teleportCost;
			List<InventoryEntity> modifiedCost = new List<InventoryEntity>();

			for(int i = 0; i < cost.Count; i++) {
				int modifiedCount = (int)cost[i].getCount();
				if (this2.offer != null) {
					if (cost[i].getDatabaseID() == GameServerStateBase.CoinsID()) {
						modifiedCount = this2.offer.applyModGoldDown((int)cost[i].getCount());
					}
					else if (cost[i].getDatabaseID() == GameServerStateBase.DiamondsID()) {
						modifiedCount = this2.offer.applyModDiamondDown((int)cost[i].getCount());
					}
				}
				modifiedCost.Add(new InventoryEntity(fertilizeToIsland.teleportCost[i].getDatabaseID(), modifiedCount));
			}

			return modifiedCost;
		}

		/// <summary>
		/// Looks up the fertilize recipe for the monster's entity type in the breeding ground's
		/// recipe book. islandId and the command do not affect the result.
		/// </summary>
		public static RecipeStatic teleportRecipe(Entity monster, int islandId, ServerCommand this2) {
			RecipeBookStatic recipeBook = (RecipeBookStatic)GameServerState.Instance.getStaticData().getPlayerStaticState().getBreedingGround().getRecipeBook();
			RecipeStatic r = GameServerState.Instance.findFertilizeRecipe(recipeBook, monster.getEntityDatabaseID());
			return r;
		}

		/// <summary>
		/// Returns the recipe's base time, reduced by the offer's time modifier when an offer is
		/// set.
		/// </summary>
		public static int teleportTime(Entity monster, int islandId, ServerCommand command) {
			RecipeStatic recipe = teleportRecipe(monster, islandId, command);
			int time = (int)recipe.getBaseTime();
			if (command.offer != null) {
				time = command.offer.applyModTimeDown(time);
			}
			return time;
		}

		/// <summary>
		/// Sums entityDiamondCost over each missing item, then applies the offer's diamond modifier
		/// if there is an offer. The result is zero when nothing is missing.
		/// </summary>
		public static int teleportPrepDiamondCost(PlayerState player, Entity monster, int islandId, ServerCommand this2) {
			int cost = 0;
			foreach (InventoryEntity itemChecked in missingTeleportPrepItems(player, monster, islandId, this2)) {
				cost += GameServerState.Instance.entityDiamondCost(itemChecked.getStaticData(), itemChecked.getCount());
			}
			if (this2.offer != null) {
				cost = this2.offer.applyModDiamondDown(cost);
			}
			return cost;
		}

	}
}
