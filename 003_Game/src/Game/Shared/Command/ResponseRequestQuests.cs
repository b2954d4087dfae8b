/*
 * Delivers a list of quests as a JSON array under "data", with dataFormat written as 0 and used
 * when each quest is rebuilt. Processing first removes every active quest whose static database ID
 * matches an incoming quest. It then adds incoming quests in order while the player's daily count
 * stays below the static maxDailyQuests.
 */
using System.Collections.Generic;

namespace Game.Shared.Command
{
	public class ResponseRequestQuests : ServerCommandResponse
	{
		public const int commandCode = 1509;

		public ResponseRequestQuests(List<Quest> quests, ServerTime when) : base(when)
		{
			this.quests = quests;
		}

		public ResponseRequestQuests() : base()
		{
			quests = new List<Quest>();
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "request_quest_response";
		}

		public List<Quest> quests { get; set; }

		override public javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder builder = base.buildJson();
			builder.add(DATA_FORMAT_KEY, 0);
			javax.json.JsonArrayBuilder questsJson = GameServerStateBase.getJsonFactory().createArrayBuilder();

			for (int i = 0; i < quests.Count; i++) {
				questsJson.add(quests[i].toJson());
			}
			builder.add(DATA_KEY, questsJson.build());

			return builder;
		}

		override public void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			javax.json.JsonArray questsJson = json.getJsonArray(DATA_KEY);

			if (quests == null) {
				quests = new List<Quest>();
			}
			for (int i = 0; i < questsJson.size(); i++) {
				quests.Add(Quest.Create(json.getInt(DATA_FORMAT_KEY), questsJson.getJsonObject(i), false));
			}
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			if (quests != null) {
				// Do a removal of old daily quests
				List<Quest> removedQuests = new List<Quest>();
				// Matches by static ID against every incoming quest, whether or not the active
				// quest is a daily. Matches are gathered first and removed afterwards, so
				// removeQuest never changes the active list while it is being indexed here.
				for (int i = player.getActiveQuests().Count - 1; i >= 0; i--) {
					for (int j = 0; j < quests.Count; j++) {
						if (player.getActiveQuests()[i].getStaticQuest().getDatabaseID() == quests[j].getStaticQuest().getDatabaseID()) {
							 removedQuests.Add(player.getActiveQuests()[i]);
						}
					}
				}
				foreach (Quest q in removedQuests) {
					GameServerState.Instance.getQuestManager().removeQuest(player, q);
				}

				// Do an addition of new daily quests
				for (int i = 0; i < quests.Count && GameServerState.Instance.getQuestManager().getNumDailyQuests(player) < GameServerState.Instance.getStaticData().getDailyQuestStaticState().maxDailyQuests; i++)
				{
					// The loop condition rechecks the limit before each add, so the loop stops the
					// first time the count reaches the maximum and later quests are left out. If
					// the count is already at the maximum, nothing is added.
					GameServerState.Instance.getQuestManager().addQuest(player, quests[i], false);
				}
			}
		}

	}
}
