/*
 * Provides a base for commands that carry another command inside them, plus static helpers that
 * price entities and list missing items. buildJson first copies the after-state level, XP and RNG
 * onto the child, then nests the child's JSON under CHILD_COMMAND_KEY. fromJson rebuilds the child
 * through ServerCommandQueue.internalCreateCommand. The command name comes from the child whenever
 * one is set.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{

	public abstract class WrappedServerCommand : UnauthenticatedServerCommand {
		protected ServerCommand childCommand;

		public WrappedServerCommand() : base() {}

		public WrappedServerCommand(ServerTime when, ServerCommand childCommand) : base(when) {
			this.childCommand = childCommand;
		}

		/// <summary>
		/// Falls back to buy_missing only when no child is set, as after the parameterless
		/// constructor.
		/// </summary>
		public override String commandName() {
			if (childCommand != null) {
				return childCommand.commandName();
			}
			return "buy_missing";
		}

		public ServerCommand ChildCommand {
			get {
				return this.childCommand;
			}
		}

		public override JsonObjectBuilder buildJson() {
			// Needs a child. These copies make the nested JSON carry the same after-state as the
			// wrapper.
			childCommand.playerLevelAfter = playerLevelAfter;
			childCommand.playerXpAfter = playerXpAfter;
			if (rngAfter != null) {
				// The child gets its own RNG built from rngAfter rather than sharing the same
				// reference.
				childCommand.rngAfter = new RNG(rngAfter);
			}

			JsonObjectBuilder json = base.buildJson();
			json.add(CHILD_COMMAND_KEY, childCommand.toJson());

			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
					childCommand = ServerCommandQueue.internalCreateCommand(json.getJsonObject(CHILD_COMMAND_KEY));
		
		}

		/// <summary>
		/// Rules apply in this order: a null entity gives null; a structure or decoration already
		/// in the inventory costs one of itself; a placed structure with a diamond table costs
		/// diamonds; otherwise the entity's own cost for the island applies.
		/// </summary>
		public static List<InventoryEntity> buyCost(PlayerState player, EntityStatic entity, int islandId) {
			if (entity == null) {
				return null;
			}
			if (entity.getType() == EntityType.STRUCTURE || entity.getType() == EntityType.DECORATION) {
				if (player.getInventory().count(entity.getDatabaseID()) > 0) {
					return new List<InventoryEntity> {new InventoryEntity(entity.getDatabaseID(), 1)};
				}
			}
			if (entity.getType() == EntityType.STRUCTURE) {
				StructureStatic structureStatic = entity as StructureStatic;
				int placedCount = GameServerState.Instance.countEntities(entity);
				if (placedCount > 0 && structureStatic.getDiamondMultiplesCost() != null) {
					// The table input is 1 + placed count + level × 0.03. For example, 2 placed at
					// level 1 reads the table at 3.03, and a result of 137.6 becomes 137 and then
					// 130. A result under 10 rounds to 0 and falls through to getCost.
					int cost = (int)structureStatic.getDiamondMultiplesCost().tableDouble(1 + placedCount + structureStatic.getLevel() * 0.03);
					cost = cost / 10 * 10;// round down to nearest 10s
					if (cost > 0) {
						return new List<InventoryEntity> {new InventoryEntity(GameServerStateBase.DiamondsID(), cost)};
					}
				}
			}

			return entity.getCost(islandId);
		}

		/// <summary>
		/// Returns the shortfall against buyCost for the item with this database id; for example, a
		/// cost of 130 diamonds with 100 held yields 30 diamonds.
		/// </summary>
		public static List<InventoryEntity> dumbMissingItems(ServerCommand command, PlayerState player, int databaseId, int islandId) {
			EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(databaseId);
			List<InventoryEntity> cost = buyCost(player, entity, islandId);
			List<InventoryEntity> missing = new List<InventoryEntity>();
			// Monsters, structures and decorations are never counted as missing, because diamonds
			// do not buy them here; a null cost from buyCost leaves nothing missing.
			foreach (InventoryEntity e in cost ?? new List<InventoryEntity>()) {
				if (player.getInventory().count(e.getDatabaseID()) < e.getCount()) {
					EntityType type = e.getStaticData().getType();
					if (type != EntityType.MONSTER && type != EntityType.STRUCTURE && type != EntityType.DECORATION) {
						long count = e.getCount() - player.getInventory().count(e.getDatabaseID());
						missing.Add(new InventoryEntity(e.getDatabaseID(), count));
					}
				}
			}
			return missing;
		}

		/// <summary>
		/// Applies the same shortfall rule directly to a recipe's requirements, skipping monsters,
		/// structures and decorations.
		/// </summary>
		public static List<InventoryEntity> dumbMissingItems(PlayerState player, RecipeStatic recipe) {
			List<InventoryEntity> missing = new List<InventoryEntity>();
			foreach (InventoryEntity e in recipe.getRequirements()) {
				if (player.getInventory().count(e.getDatabaseID()) < e.getCount()) {
					EntityType type = e.getStaticData().getType();
					if (type != EntityType.MONSTER && type != EntityType.STRUCTURE && type != EntityType.DECORATION) {
						long count = e.getCount() - player.getInventory().count(e.getDatabaseID());
						missing.Add(new InventoryEntity(e.getDatabaseID(), count));
					}
				}
			}
			return missing;
		}

	}
}
