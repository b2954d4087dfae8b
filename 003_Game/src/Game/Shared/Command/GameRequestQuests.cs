/*
 * Asks for the player's daily quests, with a flag for requesting all of them. The flag is written
 * under request_all_daily_quests and is read back as false when the key is absent. Validation
 * checks only the player's level, and processing changes no state.
 */
namespace Game.Shared.Command
{
	public class GameRequestQuests : UnauthenticatedServerCommand
	{
		public const int commandCode = 1508;

		protected bool requestAllDailies;

		public GameRequestQuests(ServerTime when, bool requestAllDailies) : base(when)
		{
			this.requestAllDailies = requestAllDailies;
		}

		public GameRequestQuests() : base()
		{
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "request_quest";
		}

		override public javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder data = base.buildJson();

			data.add(REQUEST_ALL_DAILY_QUESTS_KEY, requestAllDailies);

			return data;
		}

		override public void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			if (json.containsKey(REQUEST_ALL_DAILY_QUESTS_KEY)) {
				requestAllDailies = json.getBoolean(REQUEST_ALL_DAILY_QUESTS_KEY);
			}
			else {
				requestAllDailies = false;
			}
		}

		override protected ValidationCode checkValidity(PlayerState player)
		{
			// A player exactly at dailyUnlockLevel passes: with an unlock level of 10, level 9
			// fails and level 10 succeeds.
			if (player.getLevel() < GameServerState.Instance.getStaticData().getDailyQuestStaticState().dailyUnlockLevel) {
				return ValidationCode.INSUFFICIENT_LEVEL;
			}

			return ValidationCode.SUCCESS;
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
		}
	}
}
