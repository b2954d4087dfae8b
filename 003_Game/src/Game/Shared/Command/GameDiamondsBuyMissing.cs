using System.Collections.Generic;

namespace Game.Shared.Command
{
	/// <summary>
	/// Command that represents the client buying a missing item missing diamonds.  This isn't ideal
	/// because this command encapsulates other commands, but we might have to do it this way
	/// since the value is calculated dynamically.
	/// </summary>
	public class GameDiamondsBuyMissing : WrappedServerCommand
	{
		/// <summary>
		/// Command code used on the wire to recreate this class; it must stay unique among
		/// commands.
		/// </summary>
		public const int commandCode = 101;
		protected int databaseId;
		protected int price;
		protected List<InventoryEntity> purchasedItems;

		/// <summary>
		/// price 0 and null purchasedItems mean "not fixed yet"; validation or processing fill them
		/// from the current state.
		/// </summary>
		public GameDiamondsBuyMissing(ServerTime when, ServerCommand childCommand)
			: base(when, childCommand)
		{
			this.price = 0;
			this.purchasedItems = null;
		}

		public GameDiamondsBuyMissing()
		{
		}

		public override int commandType()
		{
			return GameDiamondsBuyMissing.commandCode;
		}

		public override string commandName()
		{
			// Use the client-side command name if possible
			if (this.childCommand != null)
			{
				// The wrapped command's name is reported so metrics group it with that action.
				return this.childCommand.commandName();
			}

			return "diamond_buy_missing";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();
			objectBuilder.add(STATIC_ID_KEY, this.databaseId);
			objectBuilder.add(COST_KEY, price);
			if (purchasedItems != null)
			{
				objectBuilder.add(PURCHASED_ITEMS_KEY, InventoryEntityBase.listToJsonArrayFormat0(this.purchasedItems));
			}
			return objectBuilder;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);

			// id and cost are required keys; purchased items are optional.
			this.databaseId = json.getInt(STATIC_ID_KEY);
			this.price = json.getInt(COST_KEY);
			if (json.containsKey(PURCHASED_ITEMS_KEY))
			{
				this.purchasedItems = InventoryEntityBase.jsonArrayToList(0, json.getJsonArray(PURCHASED_ITEMS_KEY));
			}
			else
			{
				// Calculate this dynamically later
				this.purchasedItems = null;
			}
		}

		/// <summary>
		/// Get just the cost associated with this command.  This is not necessarily
		/// the total diamond cost of this purchase, which may also include the
		/// cost of the missing items.. the combinedCost() method below will return that
		/// cost instead.
		/// </summary>
		public override List<InventoryEntity> cost(PlayerState player)
		{
			int diamondCost = this.offerDiamondCost(player);
			InventoryEntity ie = new InventoryEntity(GameServerStateBase.DiamondsID(), (long)diamondCost);
			return new List<InventoryEntity>(new[] { ie });
		}

		/// <summary>
		/// Get the cost of the diamonds and the missing items
		/// </summary>
		public List<InventoryEntity> combinedCost(PlayerState player)
		{
			int diamondCost = this.offerDiamondCost(player);
			InventoryEntity diamondIe = new InventoryEntity(GameServerStateBase.DiamondsID(), (long)diamondCost);
			List<InventoryEntity> returnCost = new List<InventoryEntity>();
			List<InventoryEntity> subCost = this.childCommand.cost(player);
			returnCost.Add(diamondIe);
			for (int i = 0; i < subCost.Count; ++i)
			{
				returnCost.Add(new InventoryEntity(subCost[i].getDatabaseID(), subCost[i].getCount()));
			}

			// Calculate discount.. we can't use missingItems since the changes to
			// the player state have already been made at this point.
			List<InventoryEntity> missingItems = this.purchasedItems;
			if (missingItems == null)
			{
				missingItems = this.childCommand.missingItems(player);
			}

			for (int i = 0; i < missingItems.Count; ++i)
			{
				for (int j = 0; j < returnCost.Count; ++j)
				{
					// Each missing item is taken from the first cost entry with the same id only.
					// A cost of 5 wood with 3 missing leaves 2 wood.
					if (returnCost[j].getDatabaseID() == missingItems[i].getDatabaseID())
					{
						returnCost[j].internalSetCount(returnCost[j].getCount() - missingItems[i].getCount());
						break;
					}
				}
			}

			return returnCost;
		}

		/// <summary>
		/// Return the reward for this command, which is the reward of the
		/// wrapped command.
		/// </summary>
		public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player)
		{
			return this.childCommand.reward(player);
		}

		private int offerDiamondCost(PlayerState player)
		{
			return offer.applyModDiamondDown(this.childCommand.diamondCost(player));
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			// Check the diamond cost!
			int diamondCost = this.offerDiamondCost(player);
			// A zero diamond cost means nothing is missing, so there is nothing to buy.
			if (diamondCost == 0)
			{
				return ServerCommand.ValidationCode.INVALID_COST_LIST;
			}

			if (diamondCost > player.getInventory().count(GameServerStateBase.DiamondsID()))
			{
				return ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY;
			}

			// Then see if the missing items are what they should be and no
			// other commands failed
			List<InventoryEntity> missingItems = this.childCommand.missingItems(player);
			if (missingItems == null)
			{
				return ServerCommand.ValidationCode.INVALID_COST_LIST;
			}

			ServerCommand.ValidationCode childValidate = this.childCommand.valid(player);
			// The child must fail on its own; if it already passes, there is nothing missing to
			// buy.
			if (childValidate == ServerCommand.ValidationCode.SUCCESS)
			{
				return ServerCommand.ValidationCode.INVALID_COST_LIST;
			}

			// Fail any errors that show us the player doesn't have the resources
			// for this command
			if (childValidate != ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET
				&& childValidate != ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY)
			{
				return childValidate;
			}

			// Verify that the missing items match what we're expecting
			if ((this.price != 0 && this.price != diamondCost)
				|| (this.purchasedItems != null && !InventoryEntityBase.sameContents(missingItems, this.purchasedItems)))
			{
				GameServerState.debugPrintErrorCommand("cost mismatch: command: {0} -> {1}", this.price, 
					InventoryEntityBase.listToString(this.purchasedItems));
				GameServerState.debugPrintErrorCommand("cost mismatch: logic:   {0} -> {1}", diamondCost, 
					InventoryEntityBase.listToString(missingItems));
				return ServerCommand.ValidationCode.COST_MISMATCH;
			}
			else
			{
				// The checked values are stored so internalProcess and combinedCost use them after
				// state changes.
				this.price = diamondCost;
				this.purchasedItems = missingItems;
			}

			return ServerCommand.ValidationCode.SUCCESS;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("diamond buy missing: cost={0} at time: {1}", this.offerDiamondCost(player), when.getLong());

			int cachedDiamondCost = this.price;
			List<InventoryEntity> cachedItems = this.purchasedItems;
			// Falls back to recomputing when validation did not store a price.
			if (this.price == 0)
			{
				cachedDiamondCost = this.offerDiamondCost(player);
			}

			if (cachedItems == null)
			{
				cachedItems = this.childCommand.missingItems(player);
			}

			InventoryEntity diamondIe = new InventoryEntity(GameServerStateBase.DiamondsID(), (long)cachedDiamondCost);

			// Add the missing items
			player.addItems(PlayerStateBase.InventoryType.Default, cachedItems);

			// Remove the diamonds
			player.removeItem(PlayerStateBase.InventoryType.Default, diamondIe);
			// The piggy bank gains the same number of diamonds as were spent.
			player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.DIAMOND_BUY_MISSING, diamondIe.getCount());

			// Internal process the buy missing
			this.childCommand.internalProcessBuyMissing(player, additionalMetricsData, cachedDiamondCost, cachedItems);

			additionalMetricsData.add("missing_items_diamond_cost", cachedDiamondCost);
			additionalMetricsData.addItemList("missing_items", cachedItems);
		}

		/// <summary>
		/// Always 0 whatever the player or entity.
		/// </summary>
		public static int dumbDiamondCost(PlayerState player, EntityStatic entity)
		{
			return 0;
		}

		/// <summary>
		/// Return the diamond cost of the offer given by the command.
		/// </summary>
		public static int offerDiamondCost(ServerCommand command, PlayerState player, RecipeStatic recipe, Offer offer)
		{
			// Calls the private three-argument overload below, not the public two-argument one.
			return offer.applyModDiamondDown(GameDiamondsBuyMissing.dumbDiamondCost(command, player, recipe));
		}

		/// <summary>
		/// Helper method for determining the diamond cost of the recipe requirements
		/// missing from the player.  Monsters, structures and decorations cost 99999;
		/// everything else is priced by the server state.
		/// </summary>
		private static int dumbDiamondCost(ServerCommand command, PlayerState player, RecipeStatic recipe)
		{
			int cost = 0;

			foreach (InventoryEntity ie in recipe.getRequirements())
			{
				// Only requirements the player is short of add to the cost.
				if (player.getInventory().count(ie.getDatabaseID()) < ie.getCount())
				{
					EntityStatic subEntity = ie.getStaticData();
					if (subEntity.getType() == EntityType.MONSTER)
					{
						// For monsters, a shortfall always costs 99999 once the count is above
						// zero.
						if (ie.getCount() != 0 && (ie.getCount() > 1 || player.getInventory().count(ie.getDatabaseID()) < ie.getCount()))
						{
							// 99999 per monster, structure or decoration requirement still needed.
							cost += 99999;
						}
					}
					else if (subEntity.getType() == EntityType.STRUCTURE)
					{
						cost += 99999;
					}
					else if (subEntity.getType() == EntityType.DECORATION)
					{
						cost += 99999;
					}
					else
					{
						// Only the shortfall is priced. Needing 10 while holding 4 prices 6.
						long toBuy = ie.getCount() - player.getInventory().count(ie.getDatabaseID());
						cost += GameServerState.Instance.entityDiamondCost(subEntity, toBuy);
					}
				}
			}

			return cost;
		}
	}
}
