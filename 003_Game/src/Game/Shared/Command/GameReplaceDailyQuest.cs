/*
 * Drops an unfinished generated quest from the player in exchange for the daily-quest replacement
 * requirements in the static data. Validation checks that the quest exists, is generated and is
 * not done, and that the player holds every requirement. Processing removes the quest and then
 * removes each requirement item from the default inventory. No replacement quest is added here.
 */
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class GameReplaceDailyQuest : ServerEntityCommand
	{
		public const int commandCode = 1510;

		public GameReplaceDailyQuest(ServerTime when, int instanceId) : base(when, instanceId)
		{
		}

		public GameReplaceDailyQuest() : base()
		{
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "daily_quest_replace";
		}

		override protected ValidationCode checkValidity(PlayerState player)
		{
			// The base result is discarded, and only the checks below decide the code.
			base.checkValidity(player);

			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null) {
				if (quest.isGenerated()) {
					if (quest.IsDone) {
						return ValidationCode.DAILY_QUEST_ALREADY_COMPLETED;
					}
					else {
						for (int i = 0; i < GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements.Count; i++) {
							InventoryEntity entity = GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements[i];
							// Compares the count held under the requirement's database ID with the
							// required count. For example, a requirement of 5 with 3 held returns
							// INSUFFICIENT_CURRENCY. An empty requirement list lets any unfinished
							// generated quest pass.
							if (player.getInventory().count(entity.getDatabaseID()) < entity.getCount()) {
								return ValidationCode.INSUFFICIENT_CURRENCY;
							}
						}
						return ValidationCode.SUCCESS;
					}
				}
				else {
					return ValidationCode.QUEST_IS_NOT_GENERATED;
				}
			}
			return ValidationCode.QUEST_INVALID;
		}

		override public List<InventoryEntity> cost(PlayerState player)
		{
			// Builds a new list, so callers can change it without altering the static requirement
			// list.
			List<InventoryEntity> costz = new List<InventoryEntity>();
			for (int i = 0; i < GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements.Count; i++) {
				costz.Add(GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements[i]);
			}
			return costz;
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null && quest.isGenerated()) {
				GameServerState.Instance.getQuestManager().removeQuest(player, quest);

				for (int i = 0; i < GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements.Count; i++) {
					InventoryEntity entity = GameServerState.Instance.getStaticData().getDailyQuestStaticState().replacementRequirements[i];
					player.removeItem(PlayerStateBase.InventoryType.Default, entity);
				}
			}
		}
	}
}
