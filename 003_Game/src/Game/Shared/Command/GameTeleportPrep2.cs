/*
 * Runs a second form of teleport preparation, in which the recipe comes from the destination
 * island's own teleport recipes, chosen by matching the monster's gene count. Validation follows
 * the same chain as GameTeleportPrep, but it requires a monster-type entity, has no last-of-type
 * check and rejects islands with no matching recipe. internalProcess removes the offer-adjusted
 * requirements other than genes and monsters, records the monster and destination on the
 * structure's crafting queue, moves the monster to the limbo island and queues the recipe. The
 * helpers here call the offer without a null check, so the command needs an offer set.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
	
	public class GameTeleportPrep2 : ServerEntityCommand {
		public const int commandCode = 1213;

		/// <summary>
		/// Instance id of the monster to send; the inherited instanceId holds the structure.
		/// </summary>
		protected int monsterId;
		/// <summary>
		/// Database id of the destination island's static data, which is also where the teleport
		/// recipes come from.
		/// </summary>
		protected int islandId;

		public GameTeleportPrep2(ServerTime when, int instanceId, int monsterId, int islandId) : base(when, instanceId) {
			this.monsterId = monsterId;
			this.islandId = islandId;
		}

		public GameTeleportPrep2() : base() {}

		public override int commandType() {
			return commandCode;
		}

		public override String commandName() {
			return "teleport_prep2";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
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

			if ((int) q.internalQueuedItems().Count >= q.getSlotCount()) {
				return ValidationCode.INSUFFICIENT_CRAFTING_SLOTS;
			}

			if (structure.getStaticData().getType() != EntityType.STRUCTURE) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			// Any entity that is not a monster is rejected here, before the island checks.
			if (monster.getObjectType() != EntityType.MONSTER) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			IslandStatic fertilizeToIsland = GameServerState.Instance.getStaticData().island(islandId);

			if (fertilizeToIsland == null) {
				return ValidationCode.INVALID_ISLAND;
			}

			if (!fertilizeToIsland.getMonsterMap().ContainsKey(monster.getEntityDatabaseID())) {
				return ValidationCode.MONSTER_CANT_GO_TO_ISLAND;
			}

			if (fertilizeToIsland == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland()) {
				return ValidationCode.TRYING_TO_GO_TO_CORE_ISLAND;
			}

			if (fertilizeToIsland.teleportLevel > monster.getLevel()) {
				return ValidationCode.REQUIREMENTS_NOT_MET;
			}

			// When no teleport recipe matches the monster's gene count, the code treats it as the
			// monster being unable to go to that island.
			if (teleportRecipe(monster, islandId, this) == null) {
				return ValidationCode.MONSTER_CANT_GO_TO_ISLAND;
			}

			// Any diamond price above zero means some requirement is short, so the player must
			// hold the full filtered cost.
			if (teleportPrepDiamondCost(player, monster, islandId, this) > 0) {
				return ValidationCode.INSUFFICIENT_CURRENCY;
			}

			return ValidationCode.SUCCESS;
		}

		/// <summary>
		/// Reports the chosen recipe's rewards as a cloned list, or null when no recipe matches.
		/// </summary>
		public override IList<InventoryEntity> reward(PlayerState player) {
			WorldEntity monster = (WorldEntity)player.findItemInstance(this.monsterId);
			RecipeStatic r = teleportRecipe(monster, islandId, this);
			if (r == null) {
				return null;
			}
			return GameServerState.CloneInventoryList(r.getRewards());
		}

		/// <summary>
		/// Reports the unmodified requirements without genes and monsters, whereas internalProcess
		/// removes the offer-adjusted counts from costTeleportPrep.
		/// </summary>
		public override List<InventoryEntity> cost(PlayerState player) {
			WorldEntity monster = (WorldEntity)player.findItemInstance(monsterId);
			return rawCost(monster, islandId, this);
		}

        public override int diamondCost(PlayerState player) {
        	WorldEntity monster = (WorldEntity)player.findItemInstance(monsterId);
        	return teleportPrepDiamondCost(player, monster, islandId, this);
        }

		public override List<InventoryEntity> missingItems(PlayerState player) {
			Entity monster = player.findItemInstance(monsterId);
			return missingTeleportPrepItems(player, monster, islandId, this);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameTeleportPrep2 command = this;
			GameServerState.debugPrintCommand("entity #{0} preparing2 to teleport #{1} to:{2} at time: {3}", command.instanceId, command.monsterId, command.islandId, command.when.getLong());

			ServerTime when = command.when;
			Structure ancientSwamp = (Structure) player.findItemInstance(command.instanceId);

			Monster monster = (Monster)  player.findItemInstance(command.monsterId);
			RecipeStatic recipe = teleportRecipe(monster, islandId, command);
			IslandStatic fertilizeToIsland = GameServerState.Instance.getStaticData().island(command.islandId);

			// Genes and monsters named in the recipe are not removed here; only the filtered,
			// offer-adjusted items come off.
			player.removeItems(PlayerStateBase.InventoryType.Default, costTeleportPrep(monster, command.islandId, command));

			// Same three-element record as in GameTeleportPrep: monster entity type id,
			// destination island id and monster instance id.
			ancientSwamp.craftingQueue.internalSetSpecializedData(new int[]{monster.getEntityDatabaseID(), command.islandId, monster.getInstanceId()});
			player.moveItem(monster, GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland().getDatabaseID(), 0, 0, 0, false);

			ancientSwamp.internalQueueRecipe(recipe, when, offer.getModTime());

			additionalMetricsData.add(MONSTER_ID_KEY, monster);
			additionalMetricsData.add("to_island", command.islandId);
		}

		/// <summary>
		/// The shortfall is measured against costTeleportPrep, so genes and monsters never count as
		/// missing.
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

		// ingredients not including genes and monsters
        public static List<InventoryEntity> rawCost(Entity monster, int islandId, ServerCommand this2) {
			// Keeps the recipe's own requirement entries rather than new InventoryEntity objects,
			// and applies no offer modifiers.
			RecipeStatic recipe = teleportRecipe(monster, islandId, this2);
			List<InventoryEntity> cost = recipe.getRequirements();
			List<InventoryEntity> notIncluded = new List<InventoryEntity>();

			for(int i = 0; i < cost.Count; i++) {
				if (!GameServerStateBase.isGene(cost[i]) && cost[i].getStaticData().getType() != EntityType.MONSTER) {
					notIncluded.Add(cost[i]);
				}
			}

			return notIncluded;
		}

		// teleport costs not including genes and monsters
		public static List<InventoryEntity> costTeleportPrep(Entity monster, int islandId, ServerCommand this2) {
			RecipeStatic recipe = teleportRecipe(monster, islandId, this2);
			List<InventoryEntity> cost = recipe.getRequirements();
			List<InventoryEntity> modifiedCost = new List<InventoryEntity>();

			// Modifiers are applied before the filter, so a coin or diamond entry comes out
			// adjusted. For example, requirements of two of one gene, one monster and 1000 coins
			// leave a single coin entry holding applyModGoldDown(1000).
			for(int i = 0; i < cost.Count; i++) {
				int modifiedCount = (int)cost[i].getCount();
				if (cost[i].getDatabaseID() == GameServerStateBase.CoinsID()) {
					modifiedCount = this2.offer.applyModGoldDown((int)cost[i].getCount());
				}
				else if (cost[i].getDatabaseID() == GameServerStateBase.DiamondsID()) {
					modifiedCount = this2.offer.applyModDiamondDown((int)cost[i].getCount());
				}
				if (!GameServerStateBase.isGene(cost[i]) && cost[i].getStaticData().getType() != EntityType.MONSTER) {
					modifiedCost.Add(new InventoryEntity(cost[i].getDatabaseID(), modifiedCount));
				}
			}

			return modifiedCost;
		}

		/// <summary>
		/// Counts the genes on the monster's static data, then returns the first recipe in the
		/// island's teleportRecipes whose gene requirement counts add up to that number, or null if
		/// none does. For example, a monster with 2 genes skips a recipe needing 1 gene and takes
		/// one needing 2 copies of a single gene. A null or non-Monster entity counts as 0 genes
		/// and matches a recipe with no gene requirements.
		/// </summary>
		public static RecipeStatic teleportRecipe(Entity monster, int islandId, ServerCommand this2) {
			IslandStatic fertilizeToIsland = GameServerState.Instance.getStaticData().island(islandId);
			int geneCount = 0;

			if (monster is Monster) {
				geneCount += (monster.getStaticData() as MonsterStatic).getGenes().Count;
			}

			RecipeStatic r = null;
			foreach (RecipeStaticDbRef recipeRef in fertilizeToIsland.teleportRecipes) {
				long genesInRecipeCount = 0;
				foreach (InventoryEntity e in recipeRef.Object.getRequirements()) {
					if (GameServerStateBase.isGene(e)) {
						genesInRecipeCount += e.getCount();
					}
				}
				// The first match in list order wins, so a later recipe with the same gene total
				// is never chosen.
				if (genesInRecipeCount == geneCount) {
					r = recipeRef.Object;
					break;
				}
			}
			return r;
		}

		/// <summary>
		/// Passes the recipe's base time through the offer's time modifier.
		/// </summary>
		public static int teleportTime(Entity monster, int islandId, ServerCommand command) {
			RecipeStatic recipe = teleportRecipe(monster, islandId, command);
			return command.offer.applyModTimeDown(recipe.getBaseTime());
		}

		/// <summary>
		/// Sums the diamond price of each missing item and passes the total through the offer's
		/// diamond modifier.
		/// </summary>
		public static int teleportPrepDiamondCost(PlayerState player, Entity monster, int islandId, ServerCommand this2) {
			int cost = 0;
			foreach (InventoryEntity itemChecked in missingTeleportPrepItems(player, monster, islandId, this2)) {
				cost += GameServerState.Instance.entityDiamondCost(itemChecked.getStaticData(), itemChecked.getCount());
			}
			return this2.offer.applyModDiamondDown(cost);
		}

	}
}
