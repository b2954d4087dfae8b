/*
 * Records that a player gave up a count of one inventory item, tagged with a source string. The
 * id, count and source travel in JSON. checkValidity requires a count of at least one and no more
 * than the default inventory holds, and internalProcess removes that many items and adds the
 * removed entity to the metrics.
 */
namespace Game.Shared.Command
{
	/// <summary>
	/// Player lottos an inventory item. This command exists for metrics tracking.
	/// </summary>
	public class GameInventoryLotto : UnauthenticatedServerCommand
	{
		public const int commandCode = 1124;
		protected int databaseId;
		protected int count;
		protected string source;
		protected const string SOURCE_KEY = "source";

		public GameInventoryLotto(ServerTime when, string source, int databaseId, int count)
			: base(when)
		{
			this.databaseId = databaseId;
			this.count = count;
			this.source = source;
		}

		public GameInventoryLotto()
			: base()
		{
		}

		public override int commandType()
		{
			return GameInventoryLotto.commandCode;
		}

		public override string commandName()
		{
			return "inventory_lotto";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();
			objectBuilder.add(STATIC_ID_KEY, this.databaseId);
			objectBuilder.add(COUNT_KEY, this.count);
			objectBuilder.add(SOURCE_KEY, this.source);
			return objectBuilder;
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			if (this.count < 1)
			{
				return ServerCommand.ValidationCode.INV_SELL_INVALID_COUNT;
			}

			if (this.count > player.getInventory().count(this.databaseId))
			{
				return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
			}

			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			this.databaseId = json.getInt(STATIC_ID_KEY);
			this.count = json.getInt(COUNT_KEY);
			// Source is optional on read: a missing key leaves the field as it was, which is null
			// for a command built with the parameterless constructor.
			if (json.containsKey(SOURCE_KEY))
			{
				this.source = json.getString(SOURCE_KEY);
			}
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("inventoryLotto {0} instances of {1} at time: {2}", this.count, this.databaseId, when.getLong());
			InventoryEntity itemToPull = new InventoryEntity(this.databaseId, this.count);
			additionalMetricsData.add(STATIC_ID_KEY, itemToPull);
			// Only removal happens here; nothing is credited in return for the items taken, unlike
			// the sell command.
			player.removeItem(PlayerStateBase.InventoryType.Default, itemToPull);
		}
	}
}
