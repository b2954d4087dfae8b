/*
 * Moves an owned instance to new grid coordinates within its current island. The target island,
 * grid, position and flip are serialized. Validation checks ownership, island, movability and the
 * server's move check, and processing hands the move to the player state.
 */
using UnityEngine;
using javax.json;

namespace Game.Shared.Command {
	public class GameEntityMove : ServerEntityCommand {
		public const int commandCode = 1101;
		protected int islandId;
		protected int gridId;
		protected int x;
		protected int y;
		protected bool flip;

		public GameEntityMove(ServerTime when, int instanceId, int islandId, int gridId, int x, int y, bool flip) : 
				base(when, instanceId) {
			this.islandId = islandId;
			this.gridId = gridId;
			this.x = x;
			this.y = y;
			this.flip = flip;
		}

		public GameEntityMove() {
		}

		public override int commandType() {
			return (GameEntityMove.commandCode);
		}

		public override string commandName() {
			return ("entity_move");
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder builder = base.buildJson();
			builder.add(ServerEntityCommand.ISLAND_ID_KEY, this.islandId);
			builder.add(ServerEntityCommand.GRID_ID_KEY, this.gridId);
			// x and y use literal key names, which fromJson must match.
			builder.add("x", this.x);
			builder.add("y", this.y);
			builder.add(ServerEntityCommand.FLIP_KEY, this.flip);
			return (builder);
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			this.islandId = json.getInt(ServerEntityCommand.ISLAND_ID_KEY);
			this.gridId = json.getInt(ServerEntityCommand.GRID_ID_KEY);
			this.x = json.getInt("x");
			this.y = json.getInt("y");
			this.flip = json.getBoolean(ServerEntityCommand.FLIP_KEY);
		}

		/// <summary>
		/// Store-visible items are always movable. Hidden structures are movable only if they are
		/// the breeding ground, hatchery or vault, and hidden non-structures are movable.
		/// </summary>
		public static ValidationCode isMovable(Entity item) {
			if (item.getStaticData().getStoreVisible()) {
				return ValidationCode.SUCCESS;
			}

			if (item.getStaticData().getType() == EntityType.STRUCTURE &&
			    item.getStaticData() != GameServerState.Instance.getStaticData().getPlayerStaticState()
				    .getBreedingGround() &&
			    item.getStaticData() != GameServerState.Instance.getStaticData().getPlayerStaticState().getHatchery() &&
			    item.getStaticData() != GameServerState.Instance.getStaticData().getPlayerStaticState().getVault()) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			return ValidationCode.SUCCESS;
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			var entity = player.findItemInstance(instanceId);
			if (entity == null) {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			// The island id must equal the instance's current one, so this command never transfers
			// an instance between islands.
			if (entity.getIslandDatabaseID() != islandId) {
				return ValidationCode.INVALID_ISLAND;
			}

			ValidationCode movable = isMovable(entity);
			if (movable != ValidationCode.SUCCESS) {
				return movable;
			}

			// The result of the server's move check is returned as is, SUCCESS included.
			return GameServerState.Instance.canMoveItem(entity, islandId, gridId, x, y, flip);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameEntityMove command = this;
			GameServerState.debugPrintCommand("entity #{0} moving to: {1} grid: {2} @{3},{4} at time:{5}",
					command.instanceId, command.islandId, command.gridId, command.x, command.y, command.when.getLong());
			var instance = player.findItemInstance(command.instanceId);
			player.moveItem(instance, command.islandId, command.gridId, command.x, command.y, command.flip);
			additionalMetricsData.add(INSTANCE_ID_KEY, instance);
		}
	}
}
