/*
 * Moves a count of one item from the player's escrow inventory into the default inventory. The
 * item id and count are written to JSON and read back. checkValidity rejects counts below one or
 * above what escrow holds, and internalProcess then does the transfer and records it in the
 * metrics.
 */
namespace Game.Shared.Command
{
	/// <summary>
	/// Collect the entity with the given database id from our escrow
	/// </summary>
	public class GameEscrowCollect : UnauthenticatedServerCommand
	{
		public const int commandCode = 1123;
		protected int databaseId;
		protected int count;

		public GameEscrowCollect(ServerTime when, int databaseId, int count)
			: base(when)
		{
			this.databaseId = databaseId;
			this.count = count;
		}

		public GameEscrowCollect()
			: base()
		{
		}

		public override int commandType()
		{
			return GameEscrowCollect.commandCode;
		}

		public override string commandName()
		{
			return "escrow_collect";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();
			objectBuilder.add(STATIC_ID_KEY, this.databaseId);
			objectBuilder.add(COUNT_KEY, this.count);
			return objectBuilder;
		}

		/// <summary>
		/// A count of zero or less is refused before the escrow lookup, so the transfer below never
		/// moves a negative amount.
		/// </summary>
		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			if (this.count < 1)
			{
				return ServerCommand.ValidationCode.INV_SELL_INVALID_COUNT;
			}

			if (this.count > player.getEscrow().count(this.databaseId))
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
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
            GameServerState.debugPrintCommand("escrowCollect {0} instances of {1} at time: {2}", this.count, this.databaseId, this.when.getLong());
			additionalMetricsData.add(STATIC_ID_KEY, new InventoryEntity(this.databaseId, this.count));
			// Removal from escrow comes before the add, and both use the same id and count that
			// validation checked against escrow.
			player.removeItem(PlayerStateBase.InventoryType.Escrow, new InventoryEntity(this.databaseId, this.count));
			player.addItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(this.databaseId, this.count));
		}
	}
}
