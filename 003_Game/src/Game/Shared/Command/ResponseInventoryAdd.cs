/*
 * Grants a count of one item to the player's default inventory as a server response. The id and
 * count are written to JSON and read back, and internalProcess records the entity in the metrics
 * and then adds it to the inventory.
 */
namespace Game.Shared.Command
{
	/// <summary>
	/// Command used on login to indicate that this user received items
	/// from a special source,  Primarily used by the airdrop system
	/// </summary>
	public class ResponseInventoryAdd : ServerCommandResponse
	{
		public const int commandCode = 1122;
		protected int databaseId;
		protected int count;

		public ResponseInventoryAdd(ServerTime when, int databaseId, int count)
			: base(when)
		{
			this.databaseId = databaseId;
			this.count = count;
		}

		public ResponseInventoryAdd()
			: base()
		{
		}

		public override int commandType()
		{
			return ResponseInventoryAdd.commandCode;
		}

		public override string commandName()
		{
			return "inventory_add";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();
			objectBuilder.add(STATIC_ID_KEY, this.databaseId);
			objectBuilder.add(COUNT_KEY, this.count);
			return objectBuilder;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			this.databaseId = json.getInt(STATIC_ID_KEY);
			this.count = json.getInt(COUNT_KEY);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("inventoryAdd {0} instances of {1} at time: {2}", this.count, this.databaseId, when.getLong());
			additionalMetricsData.add(STATIC_ID_KEY, new InventoryEntity(this.databaseId, this.count));
			// This class defines no checkValidity, so the id and count are applied exactly as
			// deserialized, with no bound placed on the count here.
			player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(this.databaseId, this.count));
		}
	}
}
