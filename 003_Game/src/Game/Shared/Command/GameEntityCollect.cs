/*
 * Collects the coins a monster has accrued through its order timer. Validation accepts only a
 * monster instance, not in limbo, whose order started more than an hour before the command time.
 * reward turns the elapsed time into coins. internalProcess credits them, adds piggybank XP and
 * restarts the timers of every instance of that monster on the island.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command {
	public class GameEntityCollect : ServerEntityCommand {
		public const int commandCode = 1113;

		public GameEntityCollect(ServerTime when, int instanceId) : base(when, instanceId) {
		}

		public GameEntityCollect() {
		}

		public override int commandType() {
			return (GameEntityCollect.commandCode);
		}

		public override string commandName() {
			return ("entity_collect");
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			var entity = player.findItemInstance(instanceId);
			if (entity == null) {
				return (ValidationCode.INCORRECT_OBJECT_TYPE);
			}

			if (entity.inLimbo()) {
				return (ValidationCode.INCORRECT_OBJECT_TYPE);
			}

			if (entity.getStaticData().getType() == EntityType.MONSTER) {
				var order = GameServerState.Instance.getOrder(entity);
				if (order != null) {
					// More than 3600 seconds must have passed; a monster with no order or a
					// shorter wait gets NO_ITEMS_FOUND.
					var duration = order.timer.startTime().elapsedSeconds(when);
					if (duration > 3600) {
						return (ValidationCode.SUCCESS);
					}
				}

				return (ValidationCode.NO_ITEMS_FOUND);
			}

			return (ValidationCode.INCORRECT_OBJECT_TYPE);
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			var entity = player.findItemInstance(instanceId);
			// The list comes from GetInventoryEntityList; internalProcess hands it back with
			// ReturnInventoryEntityList once it is done.
			var result = GameServerState.GetInventoryEntityList();
			var order = GameServerState.Instance.getOrder(entity);
			if (order != null) {
				long coins = 0;
				long duration = order.timer.startTime().elapsedSeconds(when);
				// Elapsed time is clamped to 0..86400 seconds, so the payout caps at one day's
				// worth.
				if (duration < 0) {
					duration = 0;
				}
				else if (duration > 86400) {
					duration = 86400;
				}
				

				var island = GameServerState.Instance.getStaticData().island(entity.getIslandDatabaseID());
				var genesMult = 1;
				if (entity.getStaticData() is MonsterStatic) {
					genesMult = (entity.getStaticData() as MonsterStatic).getGenes().Count;
				}
				double eff = GameServerState.Instance.getStaticData().getPlayerStaticState().getMonsterCoinsTable().tableValue(island.teleportLevel);
				// Coins are the daily rate from the coin table at the island's teleportLevel,
				// times the gene count, times the fraction of a day. Example: rate 1200, 2 genes
				// and 43200 seconds give 1200 coins.
				coins = (int) (eff * genesMult * duration / 86400d);

				result.Add(new InventoryEntity(GameServerStateBase.CoinsID(), coins));
			}

			return (result);
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameEntityCollect command = this;
			GameServerState.debugPrintCommand("collecting coins from #{0} at time: {1}", command.instanceId, 
					command.when.getLong());
			var entity = player.findItemInstance(command.instanceId);
			var rewards = reward(player);
			int xpGain = 0;
			foreach (var item in rewards) {
				// The piggybank amount is the summed sellPrice of the rewards.
				xpGain += item.getStaticData().sellPrice((int) item.getCount());
			}

			player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.ENTITY_COLLECT, xpGain);

			player.addItems(PlayerStateBase.InventoryType.Default, rewards);
			var islandItems = player.getIslandItems(entity.getIslandDatabaseID());
			// Every instance on the island with the same static id has its timer restarted at the
			// command time, not just the collected one.
			foreach (var item in islandItems) {
				if (item.getEntityDatabaseID() == entity.getEntityDatabaseID()) {
					var order = GameServerState.Instance.getOrder(item);
					if (order != null) {
						order.timer.internalSetStartTime(command.when);
					}
				}
			}

			additionalMetricsData.add(INSTANCE_ID_KEY, entity);
			additionalMetricsData.addItemList("payment", rewards);

			GameServerState.ReturnInventoryEntityList(rewards, true);
		}
	}
}
