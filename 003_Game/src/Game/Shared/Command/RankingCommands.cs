/*
 * Handles quest collection and quest trigger events. GameAchievementCollect pays out a finished,
 * active achievement: rewards other than structures and monsters go to the default inventory, and
 * every reward's sell value is credited to the piggy bank. It then marks the achievement collected
 * and activates the achievements that follow it. GameFreeQuestCollect first fires its trigger
 * event, then grants rewards other than structures, monsters and decorations. It adds only those
 * follow-up quests that are not already active or completed. GameFreeQuestEvent fires one of a few
 * allowed trigger events without collecting anything, and all three commands cost nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using javax.json;

namespace Game.Shared.Command {
	public class GameAchievementCollect : ServerEntityCommand {
		public const int commandCode = 1504;

		public GameAchievementCollect(ServerTime when, int instanceId) : base(when, instanceId) {
		}

		public GameAchievementCollect() : base() {
		}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "achievement_collect";
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			Quest quest = GameServerState.Instance.getAchievement(instanceId);

			if (null != quest) {
				// The timer is checked before completion, so an expired achievement reports
				// QUEST_INACTIVE even when it is done.
				if (!quest.timer.isActiveAt(when)) {
					return ValidationCode.QUEST_INACTIVE;
				}
				if (quest.IsDone) {
					return ValidationCode.SUCCESS;
				} else {
					return ValidationCode.QUEST_INCOMPLETE;
				}
			} else {
				return ValidationCode.QUEST_INVALID;
			}
		}

		/// <summary>
		/// Returns the result of CloneInventoryList on the static rewards, or null when the
		/// achievement id is unknown.
		/// </summary>
		public override IList<InventoryEntity> reward(PlayerState player) {
			Quest quest = GameServerState.Instance.getAchievement(instanceId);
			if (null != quest) {
				return GameServerState.CloneInventoryList(quest.getStaticQuest().rewards);
			} else {
				return null;
			}
		}

		public override List<InventoryEntity> cost(PlayerState player) {
			return null;
		}

		public override int diamondCost(PlayerState player) {
			return 0;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("achievement #{0} being collected at time: {1}", instanceId, when.getLong());

			Quest quest = GameServerState.Instance.getAchievement(instanceId);
			if (null != quest) {
				List<InventoryEntity> rewards = quest.getStaticQuest().rewards;
				// Each reward gets two steps: an inventory grant that depends on its category,
				// then a piggy bank credit of sellPrice for its count, which structures and
				// monsters receive too.
				foreach (InventoryEntity item in rewards) {
					// structures and monsters are not added to the inventory here
					if (item.getItemCategory() != EntityType.STRUCTURE && item.getItemCategory() != EntityType.MONSTER) {
						player.addItem(PlayerStateBase.InventoryType.Default, item);
					}
					// add all inventory rewards in cash value to piggy bank
					player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.QUEST_ACHIEVEMENT, item.getStaticData().sellPrice((int) item.getCount()));
				}
				// update quest manager
				GameServerState.Instance.getQuestManager().collectAchievement(player, quest);

				// add any new achievements
				foreach (QuestStatic nextQ in quest.getStaticQuest().next) {
					// Follow-ups go straight into the active achievement list; unlike
					// GameFreeQuestCollect, this loop makes no isQuestActiveOrCompleted check.
					Quest nextQuest = Quest.Create(nextQ);
					// When the finished achievement has a positive EndTime, the follow-up is given
					// the same timer; otherwise it keeps the timer from Quest.Create.
					if (quest.getStaticQuest().EndTime > 0) {
						nextQuest.timer = quest.timer;
					}
					player.getActiveAchievements().Add(nextQuest);
				}

				additionalMetricsData.add("achievement", quest);
				additionalMetricsData.addItemList("rewards", rewards);
			}
		}
	}

	public class GameFreeQuestCollect : ServerEntityCommand {
		public const int commandCode = 1505;
		/// <summary>
		/// Event id sent by the client; it must match an allowed QuestEventName value and is cast
		/// back to QuestEventName when fired.
		/// </summary>
		protected int triggerId;

		public GameFreeQuestCollect(){}

		public GameFreeQuestCollect(ServerTime when, int instanceId, int triggerId) : base(when, instanceId) {
			this.triggerId = triggerId;
		}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "free_quest_collect";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(FREE_QUEST_TRIGGER_ID, triggerId);
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			triggerId = json.getInt(FREE_QUEST_TRIGGER_ID);
		}

		protected override ValidationCode checkValidity(PlayerState player){
			// Only these three events may accompany a free quest collect; any other triggerId
			// gives REQUIREMENTS_NOT_MET even when the quest exists.
			QuestEventName[] possibles = {QuestEventName.TUTORIAL_COMPLETE, QuestEventName.VIEW_CREDITS, QuestEventName.VIEW_MODE};

			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (null != quest) {
				bool valid = false;
				for (int i=0; i<possibles.Length; i++) {
					if ((int) possibles[i] == triggerId) {
						valid = true;
					}
				}
				if (valid) {
					return ValidationCode.SUCCESS;
				} else {
					return ValidationCode.REQUIREMENTS_NOT_MET;
				}
			} else {
				return ValidationCode.QUEST_INVALID;
			}
		}

		public override IList<InventoryEntity> reward(PlayerState player) {
			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (null != quest) {
				return GameServerState.CloneInventoryList(quest.getStaticQuest().rewards);
			} else {
				return null;
			}
		}

		public override List<InventoryEntity> cost(PlayerState player) {
			return null;
		}

		public override int diamondCost(PlayerState player) {
			return 0;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("free quest #{0} being collected at time: {1}", instanceId, when.getLong());

			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (null != quest) {
				// The event is fired first, before rewards are granted and collectQuest runs.
				GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent((QuestEventName) triggerId, 0));

				List<InventoryEntity> rewards = quest.getStaticQuest().rewards;
				// Structures, monsters and decorations are skipped, only other categories reach
				// the default inventory, and this command makes no piggy bank credit.
				foreach (InventoryEntity item in rewards) {
					//Collection of monsters and structures should now be by Inventory
					if (item.getItemCategory() == EntityType.STRUCTURE) {
						continue;
					} else if (item.getItemCategory() == EntityType.MONSTER) {
						continue;
					} else if (item.getItemCategory() == EntityType.DECORATION) {
						continue;
					} else {
						player.addItem(PlayerStateBase.InventoryType.Default, item);
					}
				}
				// update quest manager
				GameServerState.Instance.getQuestManager().collectQuest(player, quest);

				// Tutorial completion is set only when this quest has no follow-ups and the
				// trigger id is 12.
				if (quest.getStaticQuest().next.Length == 0 && triggerId == 12) {
					player.getInfo().setTutorialComplete(true);
				}

				// Create/Add new active quests
				foreach (QuestStatic nextQ in quest.getStaticQuest().next) {
					Quest nextQuest = Quest.Create(nextQ);
					// Follow-ups already active or completed for the player are skipped, so
					// collecting does not add them a second time.
					if (!GameServerState.Instance.getQuestManager().isQuestActiveOrCompleted(player, nextQuest)) {
						if (quest.getStaticQuest().EndTime > 0) {
							nextQuest.timer = quest.timer;
						}
						GameServerState.Instance.getQuestManager().addQuest(player, nextQuest, false);

						// Owned-structure progress is refreshed only when the static data version
						// is at least 10506, once for each STRUCTURE_OWNED goal of the new quest.
						if (GameServerState.Instance.getStaticDataVersion() >= 10506){
							for (int i=0; i<nextQuest.getStaticQuest().goals.Count; i++) {
								if (nextQuest.getStaticQuest().goals.get(i).eventName == QuestEventName.STRUCTURE_OWNED) {
									GameServerState.Instance.getQuestManager().updateOwnedStructures(player, nextQuest, when);
								}
							}
						}
					}
				}

				additionalMetricsData.add(QUEST_ID_KEY, quest);
				additionalMetricsData.addItemList("rewards", rewards);
			}
		}
	}

	public class GameFreeQuestEvent : ServerEntityCommand {
		public const int commandCode = 1506;
		protected int triggerId;

		public GameFreeQuestEvent(){}

		/// <summary>
		/// Passes instanceId 0, since this command targets no quest; validity depends only on
		/// triggerId.
		/// </summary>
		public GameFreeQuestEvent(ServerTime when, int triggerId) : base(when, 0){
			this.triggerId = triggerId;
		}

		public override int commandType() {
			return commandCode;
		}

		public override string commandName() {
			return "free_quest_event";
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder json = base.buildJson();
			json.add(FREE_QUEST_EVENT_TRIGGER_ID, triggerId);
			return json;
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			triggerId = json.getInt(FREE_QUEST_EVENT_TRIGGER_ID);
		}

		protected override ValidationCode checkValidity(PlayerState player){
			// The allowed set differs from GameFreeQuestCollect: TUTORIAL_COMPLETE is not accepted
			// here, while USE_BULLETIN_BOARD is.
			QuestEventName[] possibles = {QuestEventName.VIEW_CREDITS, QuestEventName.VIEW_MODE, QuestEventName.USE_BULLETIN_BOARD};
			for (int i=0; i<possibles.Length; i++) {
				if ((int) possibles[i] == triggerId) {
					return ValidationCode.SUCCESS;
				}
			}
			return ValidationCode.REQUIREMENTS_NOT_MET;
		}

		public override List<InventoryEntity> cost(PlayerState player) {
			return null;
		}

		public override int diamondCost(PlayerState player) {
			return 0;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			GameServerState.debugPrintCommand("free trigger event #{0} sent at time {1}", triggerId, when.getLong());
			GameServerState.Instance.getQuestManager().triggerEvent(player, when, new QuestEvent((QuestEventName) triggerId, 0));
			//Not actively tracking metrics for these currently, only the quests reward metrics when they trigger
		}
	}
}
