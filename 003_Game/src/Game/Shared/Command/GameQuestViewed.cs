/*
 * Clears the new flag on a list of the player's quests once the player has seen them. The ids
 * travel as a JSON array under "questIds" and validation always succeeds. Processing looks each id
 * up in the player's own quests and changes only those that exist and are still new.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared.Command
{
	public class GameQuestViewed : UnauthenticatedServerCommand
	{
		protected const string QUESTID_KEY = "questIds";
		public const int commandCode = 1513;

		public List<int> questIds = new List<int>();

		public GameQuestViewed(ServerTime when, List<int> questIds) : base(when)
		{
			// Copies the ids, so later changes to the caller's list do not alter the command.
			for (int i = 0; i < questIds.Count; i++) {
				this.questIds.Add(questIds[i]);
			}
		}

		public GameQuestViewed() : base()
		{
		}

		override public int commandType()
		{
			return commandCode;
		}

		override public string commandName()
		{
			return "quest_viewed";
		}

		override public void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);

			javax.json.JsonArray questJson = json.getJsonArray(QUESTID_KEY);
			for (int i = 0; i < questJson.size(); i++) {
				// Appends to questIds, so any ids already in the list are kept.
				questIds.Add(questJson.getInt(i));
			}
		}

		override public javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder builder = base.buildJson();

			javax.json.JsonArrayBuilder questJson = GameServerStateBase.getJsonFactory().createArrayBuilder();
			for (int i = 0; i < questIds.Count; i++) {
				questJson.add(questIds[i]);
			}
			builder.add(QUESTID_KEY, questJson);
			return builder;
		}

		override protected ValidationCode checkValidity(PlayerState player)
		{
			return ValidationCode.SUCCESS;
		}

		override public void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			for (int i = 0; i < questIds.Count; i++) {
				Quest quest = player.getQuest(questIds[i]);
				if (quest != null && quest.IsNew) {
					GameServerState.debugPrintCommand("Marking quest viewed: {0}:{1}", quest.data.name == null ? string.Empty : quest.data.name, quest.data.getDatabaseID());
					quest.IsNew = false;

				}
			}
		}
	}
}
