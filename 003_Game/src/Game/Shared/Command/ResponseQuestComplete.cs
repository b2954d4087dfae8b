/*
 * Tells the player which quests are complete, as a list of static quest database IDs written as a
 * JSON array under "data". Processing calls recursivelyComplete on every active quest whose static
 * ID is in that list.
 */
using System.Collections.Generic;

namespace Game.Shared.Command
{
	class ResponseQuestComplete : ServerCommandResponse
	{
		public const int commandCode = 1512;

		public ResponseQuestComplete(List<int> quests, ServerTime when) : base(when)
		{
			// Keeps the caller's list itself rather than a copy.
			questIds = quests;
		}

		public ResponseQuestComplete() : base()
		{
			questIds = new List<int>();
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "quest_complete_response";
		}

		public List<int> questIds { get; set; }

		override public javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder builder = base.buildJson();

			javax.json.JsonArrayBuilder questsJson = GameServerStateBase.getJsonFactory().createArrayBuilder();

			for (int i = 0; i < questIds.Count; i++) {
				questsJson.add(questIds[i]);
			}
			builder.add(DATA_KEY, questsJson.build());

			return builder;
		}

		override public void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);
			javax.json.JsonArray questsJson = json.getJsonArray(DATA_KEY);

			if (questIds == null) {
				questIds = new List<int>();
			}
			for (int i = 0; i < questsJson.size(); i++) {
				// Appends to questIds, creating the list first if it is null.
				questIds.Add(questsJson.getInt(i));
			}
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			if (questIds != null) {
				// Reads getActiveQuests() again on each step; walking from the end keeps the
				// unvisited indices valid if the list shrinks.
				for (int i = player.getActiveQuests().Count - 1; i >= 0; i--) {
					Quest quest = player.getActiveQuests()[i];
					if (questIds.Contains(quest.getStaticQuest().getDatabaseID())) {
						quest.recursivelyComplete();
					}
				}
			}

		}
	}
}
