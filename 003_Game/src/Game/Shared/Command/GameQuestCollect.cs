/*
 * Collects a finished quest for the player. Validation requires the quest to exist, to be active
 * at the command time and to be done. Processing then grants the static rewards, adds their sell
 * value to the piggybank, marks the quest collected through the quest manager, adds follow-up
 * quests the player does not already have and replays the parent's stored events. Each method
 * looks the quest up again through GameServerState by instanceId.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared.Command
{
	public class GameQuestCollect : ServerEntityCommand
	{
		public const int commandCode = 1503;

		public GameQuestCollect(ServerTime when, int instanceId) : base(when, instanceId)
		{
		}

		public GameQuestCollect() : base()
		{
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "quest_collect";
		}

		override protected ValidationCode checkValidity(PlayerState player)
		{
			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null) {
				// The timer is checked before IsDone, so a finished quest whose timer is not
				// active at when returns QUEST_INACTIVE, not SUCCESS.
				if (!quest.timer.isActiveAt(when)) {
					return ValidationCode.QUEST_INACTIVE;
				}
				else if (quest.IsDone) {
					return ValidationCode.SUCCESS;
				}
				else {
					return ValidationCode.QUEST_INCOMPLETE;
				}
			}
			return ValidationCode.QUEST_INVALID;
		}

		override public IList<InventoryEntity> reward(PlayerState player)
		{
			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null) {
				// Returns a clone, so callers can change the result without touching the static
				// quest data; internalProcess grants from the static list itself.
				return GameServerState.CloneInventoryList(quest.getStaticQuest().rewards);
			}
			return null;
		}

		override public List<InventoryEntity> cost(PlayerState player)
		{
			return null;
		}

		override public int diamondCost(PlayerState player)
		{
			return 0;
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("quest #{0} being collected at time: {1}", instanceId, when.getLong());

			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null) {

				//grant the quest rewards
				List<InventoryEntity> rewardz = quest.getStaticQuest().rewards;

				foreach (InventoryEntity reward in rewardz) {
					if (reward.getItemCategory() == EntityType.STRUCTURE) {
					}
					else if (reward.getItemCategory() == EntityType.MONSTER) {
					}
					else if (reward.getItemCategory() == EntityType.DECORATION) {
						player.addItem(PlayerStateBase.InventoryType.Default, reward);
					}
					else {
						player.addItem(PlayerStateBase.InventoryType.Default, reward);
					}

                    // Runs for every reward whatever its category: the sell price for the reward's
                    // count goes to the piggybank under QUEST_STANDARD.
                    player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.QUEST_STANDARD, reward.getStaticData().sellPrice((int)reward.getCount()));
                }



				//complete the quest
				GameServerState.Instance.getQuestManager().collectQuest(player, quest);

				//time to add in new quests.
				bool nextAdded = false;
				foreach (QuestStatic next in quest.getStaticQuest().next) {
					Quest q = Quest.Create(next);
					// Each follow-up is a fresh Quest built from static data, so this check is
					// what stops a quest the player already has or has finished from being added
					// again.
					if (!GameServerState.Instance.getQuestManager().isQuestActiveOrCompleted(player, q)) {
						if (quest.getStaticQuest().EndTime > 0) {
							// When the parent has an end time, the follow-up takes the parent's
							// timer and so is active in the same window.
							q.timer = quest.timer;
						}
						GameServerState.Instance.getQuestManager().addQuest(player, q, false);

						if (GameServerState.Instance.getStaticDataVersion() >= 10506) {
							// One updateOwnedStructures call is made per STRUCTURE_OWNED goal, so
							// a quest with two such goals gets two calls; below static data
							// version 10506 none are made.
							for (int i = 0; i < q.getStaticQuest().goals.Count; i++) {
								if (q.getStaticQuest().goals.get(i).eventName == QuestEventName.STRUCTURE_OWNED) {
									GameServerState.Instance.getQuestManager().updateOwnedStructures(player, q, when); 
								}
							}
						}

                        // Set only when a follow-up is actually added; if all are skipped, the
                        // stored events below are not replayed.
                        nextAdded = true;
					}
				}

				// Events stored on the parent are replayed into the quest manager once, after
				// the follow-ups are added.
				if (nextAdded && quest.data.hasProperty(QuestPropertyEnum.PASS_EVENT_TO_NEXT_QUESTS) && quest.passedEvents != null) {
					for (int i = 0; i < quest.passedEvents.Count; i++) {
						GameServerState.Instance.getQuestManager().triggerEvent(player, when, quest.passedEvents[i]);
					}
				}
				additionalMetricsData.add(QUEST_ID_KEY, quest);
                additionalMetricsData.addItemList("rewards", rewardz);
			}
		}
	}
}
