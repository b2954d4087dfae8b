/*
 * Carries one new daily quest as JSON under "data". Processing adds it to the player only when it
 * is present and the player's daily quest count is below the static maxDailyQuests.
 */
namespace Game.Shared.Command
{
	public class ResponseReplaceDailyQuest : ServerCommandResponse
	{
		public const int commandCode = 1511;

		public ResponseReplaceDailyQuest(ServerTime when, Quest newDailyQuest) : base(when)
		{
			this.newDailyQuest = newDailyQuest;
		}

		public ResponseReplaceDailyQuest() : base()
		{
			newDailyQuest = null;
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "replace_daily_quest_response";
		}

		public Quest newDailyQuest { get; set; }


		override public javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder builder = base.buildJson();

			// Needs newDailyQuest to be set; the default constructor leaves it null.
			builder.add(DATA_KEY, newDailyQuest.toJson());

			return builder;
		}

		override public void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			newDailyQuest = Quest.Create(json.getInt(DATA_FORMAT_KEY), json.getJsonObject(DATA_KEY), false);
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			// For example, with maxDailyQuests at 3 and 3 dailies already held, the quest is
			// dropped.
			if (newDailyQuest != null && GameServerState.Instance.getQuestManager().getNumDailyQuests(player) < GameServerState.Instance.getStaticData().getDailyQuestStaticState().maxDailyQuests) {
				GameServerState.Instance.getQuestManager().addQuest(player, newDailyQuest, false);
			}
		}

	}
}
