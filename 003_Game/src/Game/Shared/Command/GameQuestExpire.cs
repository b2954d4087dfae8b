/*
 * Removes a quest from the player once its timer has expired. Validation returns SUCCESS only when
 * the quest exists and its timer reports expired at the command's time; any other case is
 * QUEST_INVALID. Processing then passes the quest to the quest manager's removeQuest. The command
 * carries no reward, cost or diamond cost.
 */
namespace Game.Shared.Command
{
	public class GameQuestExpire : ServerEntityCommand
	{
		public const int commandCode = 1507;

		public GameQuestExpire(ServerTime when, int instanceId) : base(when, instanceId)
		{
		}

		public GameQuestExpire() : base()
		{
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "quest_expire";
		}

		override protected ValidationCode checkValidity(PlayerState player)
		{
			GameServerState.debugPrintCommand("checking validity on quest #{0}", instanceId);
			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null && quest.timer.hasExpired(when)) {
				return ValidationCode.SUCCESS;
			}
			else {
				return ValidationCode.QUEST_INVALID;
			}
		}

		override public System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player)
		{
			return null;
		}

		override public System.Collections.Generic.List<InventoryEntity> cost(PlayerState player)
		{
			return null;
		}

		override public int diamondCost(PlayerState player)
		{
			return 0;
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			GameServerState.debugPrintCommand("quest #{0} expiring at time: {1}", instanceId, when.getLong());

			Quest quest = GameServerState.Instance.getQuest(instanceId);
			if (quest != null) {
				// The quest is looked up again here instead of reusing the lookup from validation,
				// so it is checked for null again.
				GameServerState.Instance.getQuestManager().removeQuest(player, quest);
			}
		}
	}
}
