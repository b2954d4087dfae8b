/*
 * Moves an entity out of storage onto a chosen island, grid cell and orientation. checkValidity
 * needs both the world instance and its storage record. It then checks island, restriction list,
 * level, beds, movability and finally placement, returning the first failure. cost charges one
 * unit of the entity's own database id, reward gives nothing, and internalProcess passes the
 * position to player.removeFromStorage.
 */
using System;
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class GameEntityRestore : ServerLocationCommand
	{
		public const int commandCode = 1112;
		
		protected int instanceId;
		protected bool flip;
		
		public GameEntityRestore (ServerTime when, int instanceId, int islandId, int gridId, int x, int y, bool flip) : base(when, islandId, gridId, x, y)
		{
			this.instanceId = instanceId;
			this.flip = flip;
		}

		public GameEntityRestore () {}

		public override int commandType ()
		{
			return GameEntityRestore.commandCode;
		}
		
		public override string commandName ()
		{
			return "entity_restore";
		}
		
		public override JsonObjectBuilder buildJson ()
		{
			JsonObjectBuilder builder = base.buildJson ();
			builder.add (INSTANCE_ID_KEY, instanceId);
			builder.add (FLIP_KEY, flip);
			return builder;
		}
		
		public override void fromJson (JsonObject json)
		{
			base.fromJson (json);
			instanceId = json.getInt (INSTANCE_ID_KEY);
			flip = json.getBoolean (FLIP_KEY);
		}
		
		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			WorldEntity toMove = player.findItemInstance (instanceId);
			var storageItem = player.getStorageItem (instanceId);
			if (toMove == null) {
				return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
			}
			if (storageItem == null) {
				return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
			}
			// Restoring to a different island from the stored one fails unless the entity is a
			// decoration, the target island id is 0, or both x and y are -1. Example: x=-1, y=-1
			// passes; x=-1, y=4 returns INVALID_ISLAND.
			if (islandId != storageItem.getIslandId () 
				&& toMove.getStaticData ().getType () != EntityType.DECORATION 
				&& islandId != 0) { // we are allowing this situation if we are restoring decor. Not great, but it never puts you in a game breaking spot
				if(x != y || x != -1)	// for restoration from limbo
					return ValidationCode.INVALID_ISLAND;
			}
			if (toMove.getStaticData().getIslandRestricted() && !toMove.getStaticData().getRestrictedToIslands().Contains(islandId)) {
				return ValidationCode.INVALID_ISLAND;
			}
			if (player.getLevel () < toMove.getStaticData().getLevel()) {
				return ServerCommand.ValidationCode.INSUFFICIENT_LEVEL;
			}
			if(toMove.getStaticData().getType() == EntityType.MONSTER) {
				// Free beds are counted on the target island. With 10 beds and 8 used, 2 are free,
				// so a monster needing 3 gets INSUFFICIENT_BEDS.
				int freebeds = GameServerState.Instance.bedCount(islandId) - GameServerState.Instance.usedBeds(islandId);
				if(freebeds < (toMove.getStaticData() as MonsterStatic).getBeds()) {
					return ValidationCode.INSUFFICIENT_BEDS;
				}
			}
			
			// Runs after the cheaper rule checks; canPlaceItem's code, SUCCESS or a failure, is
			// returned as the final answer.
			ValidationCode moveValidation = GameEntityMove.isMovable(toMove);
			if(moveValidation != ValidationCode.SUCCESS) return moveValidation;

			return GameServerState.Instance.canPlaceItem(toMove.getStaticData(), islandId, gridId, x, y, flip);
		}

		/// <summary>
		/// Looks the instance up again on each call, so it relies on validation having found it; a
		/// null result here would throw.
		/// </summary>
		public override List<InventoryEntity> cost(PlayerState player) {
			return new List<InventoryEntity>() {
				new InventoryEntity(player.findItemInstance(instanceId).getEntityDatabaseID(), 1)
			};
		}
		public override IList<InventoryEntity> reward(PlayerState player) {
			return null;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand ("entity #{0} restoring to: {1} grid: {2} @{3},{4} at time:{5}", instanceId, islandId, gridId, x, y, when.getLong ());
			WorldEntity toMove = player.findItemInstance (instanceId);
			
			player.removeFromStorage(toMove, islandId, gridId, x, y, flip);

			additionalMetricsData.add (INSTANCE_ID_KEY, toMove);
		}
		
	}
}
