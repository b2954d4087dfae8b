/*
 * Sells a placed entity for coins. checkValidity rejects missing, limbo and decoration entities
 * and leaves the rest to isSellable. reward prices the sale. internalProcess pays it, credits the
 * piggybank, destroys the instance, fires quest events by entity type and records metrics, then
 * returns the pooled payment list.
 */
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class GameEntitySell : ServerEntityCommand
	{
		public const int commandCode = 1102;
		
		public GameEntitySell(ServerTime when, int instanceId) : base(when, instanceId) {}

		public GameEntitySell() {}
		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName ()
		{
			return "entity_sell";
		}

		public static ServerCommand.ValidationCode isSellable(PlayerState player, Entity entity)
		{
			// A monster is sellable if its island holds any other monster, or if it is not on the
			// core island. Because of the reference comparison, the entity itself counts only off
			// the core island. So the last monster on the core island yields LAST_ENTITY_OF_TYPE,
			// and an island list with no monsters fails on any island.
			if (entity.getObjectType () == EntityType.MONSTER) {
				var coreIsland = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
				var islandMonsters = player.getIslandItems (entity.getIslandDatabaseID ());
				foreach (var islandMonster in islandMonsters) {
					if (islandMonster.getObjectType () == entity.getObjectType ()) {
						if ((object)islandMonster != (object)entity || entity.getIslandDatabaseID () != coreIsland.getDatabaseID()) {
							return ValidationCode.SUCCESS;
						}
					}
				}
				return ValidationCode.LAST_ENTITY_OF_TYPE;
			} else if(entity.getObjectType() == EntityType.STRUCTURE && entity.getEntityDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getHotel().getDatabaseID()) {
				// The hotel structure is matched by its database id and is blocked while any
				// storage beds on its island are in use.
				if(GameServerState.Instance.usedStorageBeds(entity.getIslandDatabaseID()) > 0) {	// Can't sell if any monsters
					return ValidationCode.STRUCTURE_NOT_EMPTY;
				}
				return ValidationCode.SUCCESS;
			}
			else if (entity.getStaticData().getStoreVisible()) {
				return ValidationCode.SUCCESS;
			} 
			else {
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}
		}

		protected override ServerCommand.ValidationCode checkValidity (PlayerState player)
		{
			WorldEntity toSell = player.findItemInstance (instanceId);
			if(toSell == null) return ValidationCode.INCORRECT_OBJECT_TYPE;

			if(toSell.inLimbo()) return ValidationCode.INCORRECT_OBJECT_TYPE;
			if(toSell.getStaticData().getType() == EntityType.DECORATION) return ValidationCode.INCORRECT_OBJECT_TYPE;
			return isSellable(player, toSell);
		}

		public override IList<InventoryEntity> reward (PlayerState player)
		{
			WorldEntity toSell = player.findItemInstance (instanceId);

			IList<InventoryEntity> returnValue = GameServerState.GetInventoryEntityList ();
			

			long sellPrice = 0;
			// Example: a static sell price of 101 gives 101/2 = 50 coins, because long division
			// truncates.
			sellPrice = toSell.getStaticData().sellPrice(1);
			
			returnValue.Add( new InventoryEntity (GameServerStateBase.CoinsID(), sellPrice/2) );
			return returnValue;
		}

		public override void internalProcess (PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("selling structure #{0} at time: {1}", instanceId, when.getLong());
			WorldEntity toSell = player.findItemInstance (instanceId);
			// Computed before destroyInstanceItem, because reward looks the instance up again by
			// id.
			IList<InventoryEntity> payment = reward (player);

			int piggybankValue = 0;

			foreach(InventoryEntity entity in payment) {
				// The piggybank gets the coin item's own sell price for the paid count, not the
				// coin count itself.
				piggybankValue += entity.getStaticData().sellPrice((int)entity.getCount());
			}

			player.addPiggybank (PlayerStateStaticBase.CommandXPEnum.ENTITY_SELL, piggybankValue);

			player.addItems (PlayerStateBase.InventoryType.Default, payment);
			player.destroyInstanceItem (toSell);

			if(toSell.getObjectType() == EntityType.STRUCTURE) {
				GameServerState.Instance.getQuestManager().triggerEvent(player, when,
				                                               new QuestEvent(QuestEventName.ENTITY_SELL, 0),
				                                               new QuestEvent(QuestEventName.STRUCTURE_STATIC, toSell.getEntityDatabaseID()));
			} else if(toSell.getObjectType() == EntityType.MONSTER) {
				GameServerState.Instance.getQuestManager().triggerEvent(player, when,
				                                               new QuestEvent(QuestEventName.ENTITY_SELL, 0),
				                                               new QuestEvent(QuestEventName.MONSTER_STATIC, toSell.getEntityDatabaseID()));
			}
			else {
				GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent(QuestEventName.ENTITY_SELL, 0));
			}
			additionalMetricsData.add(INSTANCE_ID_KEY, toSell);
			additionalMetricsData.addItemList("payment", payment);
			// The pooled list is returned last, after addItems and the metrics have read it.
			GameServerState.ReturnInventoryEntityList(payment, true);
		}
	}
}
