/*
 * Takes a placed entity off the map. Decorations come back as one inventory item and their
 * instance is destroyed, while structures and monsters go to player.placeInStorage. reward builds
 * the decoration payout in a pooled list, which internalProcess returns to the pool once metrics
 * have read it.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class GameEntityStorage : ServerEntityCommand
	{
		public const int commandCode = 1107;
		
		public GameEntityStorage(ServerTime when, int instanceId) : base(when, instanceId) {}

		public GameEntityStorage() {}
		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName ()
		{
			return "entity_storage";
		}

		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			WorldEntity toStore = player.findItemInstance (instanceId);
			if(toStore == null) {
				return ValidationCode.UNKNOWN_FAILURE;
			}
			// Decorations pass without further checks; any type other than decoration, structure
			// or monster gets INCORRECT_OBJECT_TYPE.
			if (toStore.getObjectType () == EntityType.DECORATION) {
				return ServerCommand.ValidationCode.SUCCESS;
			}

			if (toStore.getObjectType () == EntityType.STRUCTURE
			    || toStore.getObjectType () == EntityType.MONSTER) {
				ValidationCode retVal = GameEntityStorage.isStorable (player, toStore);
			    return retVal;
			}

			return ValidationCode.INCORRECT_OBJECT_TYPE;
		}

		public override IList<InventoryEntity> reward (PlayerState player)
		{
			WorldEntity toStore = player.findItemInstance (instanceId);

			IList<InventoryEntity> returnValue = GameServerState.GetInventoryEntityList ();

			// Only decorations produce an item. For structures and monsters the list stays empty
			// but is still logged and returned to the pool.
			if(toStore.getObjectType() == EntityType.DECORATION) {
				returnValue.Add( new InventoryEntity (toStore.getEntityDatabaseID(), 1) );
			}
			return returnValue;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("storing structure #{0} at time: {1}", instanceId, when.getLong());
			WorldEntity toStore = player.findItemInstance (instanceId);
			IList<InventoryEntity> payment = reward (player);

			if(toStore.getObjectType() == EntityType.DECORATION) {
				player.addItems (PlayerStateBase.InventoryType.Default, payment);
				player.destroyInstanceItem (toStore);	
			} else {
				player.placeInStorage(toStore);
			}
			
			additionalMetricsData.add(INSTANCE_ID_KEY, toStore);
			additionalMetricsData.addItemList("payment", payment);
			GameServerState.ReturnInventoryEntityList (payment, true);

		}

		public static ServerCommand.ValidationCode isStorable(PlayerState player, WorldEntity entity)
		{
			// Returns SUCCESS for every input, so any structure or monster that was found
			// validates.
			ValidationCode retVal = ValidationCode.SUCCESS;
			return retVal;
		}
	}
}
