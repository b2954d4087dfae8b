/*
 * Collects one mail attachment and turns it into something the player owns. checkValidity confirms
 * that the mail and attachment exist, that the item is known in static data and still collectable,
 * that the player's level is high enough, and that the island, beds, placement or inventory room
 * allow it. reward predicts the grant without changing state, and specialProcess performs it.
 * GENERIC and RECIPE items go into the default inventory, capped by free space. Monsters,
 * structures, decorations and boats become a new world entity at the command's island, grid, x, y
 * and flip. Every path marks the attachment collected on the mail and writes the result into the
 * metrics data.
 */
namespace Game.Shared.Command
{
	/// <summary>
	/// Command from the player to collect an attachment from a mail.
	/// </summary>
	public class GameMailCollect : global::Game.Shared.Command.ServerLocationCommand
	{
		/// <summary>
		/// Value returned by commandType to identify this command.
		/// </summary>
		public const int commandCode = 315;

		protected string attachmentId;
		/// <summary>
		/// Placement orientation handed to canPlaceItem and internalSetPosition; inventory items
		/// ignore it.
		/// </summary>
		protected bool flip;
		protected string mailId;

		/// <summary>
		/// The island, grid and x, y position go to the base command, but only placeable entities
		/// use them; inventory items ignore the position.
		/// </summary>
		public GameMailCollect(global::Game.Shared.ServerTime when, string mailId, string attachmentId, int islandId, int gridId, int x, int y, bool flip)
			: base(when, islandId, gridId, x, y)
		{
			this.mailId = mailId;
			this.attachmentId = attachmentId;
			this.flip = flip;
		}

		/// <summary>
		/// Leaves every field unset so that fromJson can fill them.
		/// </summary>
		public GameMailCollect()
			: base()
		{
		}

		public override int commandType()
		{
			return commandCode;
		}

		public override string commandName()
		{
			return "mail_collect";
		}

		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder json = base.buildJson();
			// The mail id is written under the literal "mail" key, and fromJson reads it back
			// under the same key.
			json.add("mail", mailId);
			json.add(ATTACHMENT_KEY, attachmentId);
			json.add(FLIP_KEY, flip);
			return json;
		}

		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			// With javax.json, a missing or mistyped key makes these getters throw rather than
			// fall back to a default.
			mailId = json.getString("mail");
			attachmentId = json.getString(ATTACHMENT_KEY);
			// The position is read back explicitly here under the island, grid, "x" and "y" keys
			// after the base fields.
			islandId = json.getInt(ISLAND_ID_KEY);
			gridId = json.getInt(GRID_ID_KEY);
			x = json.getInt("x");
			y = json.getInt("y");
			flip = json.getBoolean(FLIP_KEY);
		}

		protected override ValidationCode checkValidity(global::Game.PlayerState player)
		{
			// This must come before the mailbox indexer below, so an unknown mail id returns
			// NO_ITEMS_FOUND instead of failing the lookup.
			if (!player.mailbox.containsMailWithID(mailId))
				return ValidationCode.NO_ITEMS_FOUND;

			MailSystem.Mail mail = player.mailbox[mailId];
			if (!mail.attachmentExist(attachmentId))
				return ValidationCode.NO_ITEMS_FOUND;

			MailSystem.Attachment attachment = mail.getAttachment(attachmentId);
			// The attachment's dbId is resolved against static data; a null result means the item
			// is unknown and yields UNKNOWN_FAILURE.
			EntityStatic entity = global::Game.GameServerState.Instance.getStaticData().getItemByID(attachment.dbId);

			if (entity == null)
				return ValidationCode.UNKNOWN_FAILURE;
			if (mail.canCollectAttachment(attachmentId) == false)
				return ValidationCode.ALREADY_COLLECTED;
			if (player.getLevel() < entity.getLevel())
				return ValidationCode.INSUFFICIENT_LEVEL;
			// An attachment islandId of 0 accepts any island; otherwise it must match, e.g.
			// attachment island 3 with command island 5 gives INVALID_ISLAND.
			if (attachment.islandId != 0 && islandId != attachment.islandId)
				return ValidationCode.INVALID_ISLAND;
			
			if (entity.getType() == EntityType.MONSTER)
			{
				// Bed limits are enforced only when the target is the core island.
				if (islandId == global::Game.GameServerState.coreIsland().getDatabaseID())
				{
					// Free beds are the island's bed count minus used beds. For example, 10 beds
					// with 8 used leaves 2, so a monster needing 3 gets INSUFFICIENT_BEDS.
					long totalFreeBeds = global::Game.GameServerState.Instance.bedCount(islandId) - global::Game.GameServerState.Instance.usedBeds(islandId);
					if (totalFreeBeds < ((MonsterStatic)entity).getBeds())
						return ValidationCode.INSUFFICIENT_BEDS;

					totalFreeBeds = global::Game.GameServerState.Instance.storageBedCount(islandId) - global::Game.GameServerState.Instance.usedStorageBeds(islandId);
					// This compares against zero, not against the monster's beds: 5 storage beds
					// with 6 used gives -1 and INSUFFICIENT_STORAGE, while 5 with 5 used passes.
					if (totalFreeBeds < 0)
						return ValidationCode.INSUFFICIENT_STORAGE;
				}

				// Whatever canPlaceItem returns, SUCCESS included, is the final answer for
				// monsters.
				return global::Game.GameServerState.Instance.canPlaceItem(entity, islandId, gridId, x, y, flip);
			}
			else if (entity.getType() == EntityType.STRUCTURE || entity.getType() == EntityType.DECORATION)
			{
				return global::Game.GameServerState.Instance.canPlaceItem(entity, islandId, gridId, x, y, flip);
			}
			else if (entity.getType() == EntityType.GENERIC || entity.getType() == EntityType.RECIPE)
			{
				// Only store-visible items are checked. Any positive remaining space passes even
				// if the attachment holds more, because processing caps the count later.
				if (entity.getStoreVisible())
				{
					int inventoryLimit = GameServerStateBase.getPlayerInventoryLimit(player);
					int itemsRequired = player.getInventory().calcRemainingTotalSpace(entity, inventoryLimit);
					if (itemsRequired <= 0)
						return ValidationCode.INSUFFICIENT_INVENTORY_SPACE;
				}
			}
			else
			{
				// Any entity type not handled above cannot be collected from mail.
				return ValidationCode.INCORRECT_OBJECT_TYPE;
			}

			return ValidationCode.SUCCESS;
		}

		/// <summary>
		/// Mirrors the count logic of specialProcess without changing state. It returns null once
		/// nothing is left, 1 for placeable types, and otherwise the uncollected count capped by
		/// free space, e.g. 5 uncollected with 3 free gives 3.
		/// </summary>
		public override System.Collections.Generic.IList<InventoryEntity> reward(global::Game.PlayerState player)
		{
			// a convenience function to show the player what they just received!
			MailSystem.Mail commandMail = player.mailbox[mailId];
			if (commandMail.canCollectAttachment(attachmentId) == false)
				return null;

			System.Collections.Generic.List<InventoryEntity> items = new System.Collections.Generic.List<InventoryEntity>();
			MailSystem.Attachment attachment = commandMail.getAttachment(attachmentId);
			int itemsToCollect = 1;
			EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(attachment.dbId);
			if (entity.getType() == EntityType.GENERIC || entity.getType() == EntityType.RECIPE)
			{
				itemsToCollect = commandMail.uncollectedAttachments(attachmentId);

				// Only place items that will fit in the inventory with everything
				// else we have. If we don't have enough room, just place what we can.
				if (entity.getStoreVisible())
				{
					int inventoryLimit = GameServerStateBase.getPlayerInventoryLimit(player);
					int freeSpace = player.getInventory().calcRemainingTotalSpace(entity, inventoryLimit);
					itemsToCollect = System.Math.Min(itemsToCollect, freeSpace);
				}
			}

			InventoryEntity item = new InventoryEntity(attachment.dbId, itemsToCollect);
			items.Add(item);
			return items;
		}

		/// <summary>
		/// Collecting from mail has no price: buyCost and cost return null and diamondCost returns
		/// 0.
		/// </summary>
		public static System.Collections.Generic.List<InventoryEntity> buyCost(PlayerState player, EntityStatic entity)
		{
			return null;
		}

		public override System.Collections.Generic.List<InventoryEntity> cost(PlayerState player)
		{
			return null;
		}

		public override int diamondCost(PlayerState player)
		{
			return 0;
		}

		public override void internalProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
		{
			// The entity returned by specialProcess is discarded here.
			this.specialProcess(player, additionalMetricsData);
		}

		/// <summary>
		/// Returns the created instance, or null when the attachment can no longer be collected, in
		/// which case nothing is granted.
		/// </summary>
		public global::Game.WorldEntity specialProcess(global::Game.PlayerState player, MetricsData additionalMetricsData)
		{
			MailSystem.Mail commandMail = player.mailbox[mailId];
			if (commandMail.canCollectAttachment(attachmentId) == false)
				return null;

			MailSystem.Attachment attachment = commandMail.getAttachment(attachmentId);
			int itemsToCollect = 1;

			global::Game.GameServerState.debugPrintCommand("collecting an instance of id: {0} at time: {1}", attachment.dbId, when.getLong());

			EntityStatic entity = global::Game.GameServerState.Instance.getStaticData().getItemByID(attachment.dbId);
			if (entity.getType() == EntityType.MONSTER)
			{
				// Quest events fire before anything is granted, keyed by the entity's database id
				// and the target island.
				global::Game.GameServerState.Instance.getQuestManager().triggerEvent(player, when,
					new QuestEvent(QuestEventName.MONSTER_HATCH, entity.getDatabaseID()),
					new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
			}
			else if (entity.getType() == EntityType.STRUCTURE)
			{
				global::Game.GameServerState.Instance.getQuestManager().triggerEvent(player, when,
					new QuestEvent(QuestEventName.STRUCTURE_BUY, entity.getDatabaseID()),
					new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
			}
			else if(entity.getType() == EntityType.DECORATION)
			{
				// Decorations report ENTITY_BUY with 0 plus a separate DECORATION_STATIC event
				// that carries the decoration id.
				global::Game.GameServerState.Instance.getQuestManager().triggerEvent(player, when,
					new QuestEvent(QuestEventName.ENTITY_BUY, 0),
					new QuestEvent(QuestEventName.DECORATION_STATIC, entity.getDatabaseID()),
					new QuestEvent(QuestEventName.ISLAND_STATIC, islandId));
			}

			// An instance is built for every type, inventory items included, using the player's
			// RNG and a fresh instance id; the final lines below add it to metrics and return it
			// for all types.
			WorldEntity instance = global::Game.Shared.GameServerStateBase.createEntityInstanceFromStatic<WorldEntity>(
				entity, player.getMyGlobalRNG(), player.generateInstanceId());

			if (entity.getType() == EntityType.GENERIC || entity.getType() == EntityType.RECIPE)
			{
				itemsToCollect = commandMail.uncollectedAttachments(attachmentId);

				// Only place items that will fit in the inventory with everything
				// else we have. If we don't have enough room, just place what we can.
				if (entity.getStoreVisible())
				{
					int inventoryLimit = GameServerStateBase.getPlayerInventoryLimit(player);
					int freeSpace = player.getInventory().calcRemainingTotalSpace(entity, inventoryLimit);
					itemsToCollect = System.Math.Min(itemsToCollect, freeSpace);
				}

				// The capped count goes both to the mail and to the inventory grant, so the two
				// stay in step; e.g. with 5 uncollected and 3 free, both receive 3.
				commandMail.collectAttachment(attachmentId, itemsToCollect);
				global::Game.GameServerState.debugPrintCommand("Giving player solvedex_id = {0} {1} instances of {2} at time: {3}", player.getUserId(), itemsToCollect, attachment.dbId, when.getLong());
				InventoryEntity item = new InventoryEntity(attachment.dbId, itemsToCollect);
				player.addItem(PlayerStateBase.InventoryType.Default, item);
				additionalMetricsData.add(STATIC_ID_KEY, item);
				// Collecting the XP item triggers a level check only after the XP has been added.
				if (attachment.dbId == GameServerState.XPID())
					GameServerState.Instance.checkPlayerLevel();
			}
			else
			{
				if (entity.getType() == EntityType.MONSTER)
				{
					// The monster inherits the attachment's flags and level, gets quests generated
					// for it on this island, and unlocks recipes tied to its entity id.
					Monster monsterInstance = instance as Monster;
					monsterInstance.setFlags(attachment.flags);
					monsterInstance.setLevel(attachment.level);
					//add monster quest
					System.Collections.Generic.SortedDictionary<int, Quest> newQuests = GameServerState.Instance.getQuestManager().createQuestOrder(player, monsterInstance, islandId);
					GameServerState.Instance.registerDynamicQuests(player, newQuests);
					player.updateRecipeList(monsterInstance.getEntityDatabaseID());
					commandMail.collectAttachment(attachmentId, itemsToCollect);
					additionalMetricsData.add(MONSTER_ID_KEY, monsterInstance);
				}
				else if (entity.getType() == EntityType.STRUCTURE)
				{
					Structure structureInstance = instance as Structure;
					structureInstance.setFlags(attachment.flags);
					structureInstance.setLevel(attachment.level);
					//add structure quest
					System.Collections.Generic.SortedDictionary<int, Quest> newQuests = GameServerState.Instance.getQuestManager().createQuestOrder(player, structureInstance, islandId);
					GameServerState.Instance.registerDynamicQuests(player, newQuests);
					// The structure's crafting queue takes its slot count from the attachment.
					structureInstance.craftingQueue.internalSetSlotCount(attachment.slots);
					commandMail.collectAttachment(attachmentId, itemsToCollect);
					additionalMetricsData.add("structure", structureInstance);
				}
				else if (entity.getType() == EntityType.DECORATION)
				{
					commandMail.collectAttachment(attachmentId, itemsToCollect);
					// Decorations get no flags or level, and the metrics record the static entity
					// rather than the instance.
					additionalMetricsData.add("decoration", entity);
				}
				else if (GameServerStateBase.isBoat(instance))
				{
					// Boats can hold flags
					Structure structureInstance = instance as Structure;
					structureInstance.setFlags(attachment.flags);
					structureInstance.setLevel(attachment.level);
					commandMail.collectAttachment(attachmentId, itemsToCollect);
				}

				// Put the entity on the map
                instance.internalSetPosition(islandId, gridId, x, y, flip);
				// Every non-inventory entity is positioned at the command's location and then
				// added to the player's instances.
				player.addInstanceItem(instance);
				// For structures, and only when the static data version is at least 10506,
				// STRUCTURE_OWNED fires with the entity count taken after the new instance was
				// added.
				if (instance.getStaticData().getType() == EntityType.STRUCTURE && GameServerState.Instance.getStaticDataVersion() >= 10506)
				{
					GameServerState.Instance.getQuestManager().triggerEvent(player, When, new QuestEvent(QuestEventName.STRUCTURE_OWNED, instance.getEntityDatabaseID()), new QuestEvent(QuestEventName.COUNT, GameServerState.Instance.countEntities(instance.getStaticData())));
				}
			}


			additionalMetricsData.add(INSTANCE_ID_KEY, (Entity)instance);
			return instance;

		}
	}
}
