/*
 * Stores the monster a teleport turns a given monster into; the island's monster map adds the
 * source monsterId beside targetMonsterId in JSON.
 */
using javax.json;
using UnityEngine;
using Sirenix.OdinInspector;
using Game.Shared;
using OdinExtensions;

namespace Game.Shared
{
	public class MonsterTeleportData
	{
		public int targetMonsterId;

		public MonsterTeleportData() { }

		public MonsterTeleportData(JsonObject obj)
		{
			targetMonsterId = obj.getInt("targetMonsterId");
		}

		public JsonObjectBuilder toJsonObjectBuilder()
		{
			JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
			json.add("targetMonsterId", targetMonsterId);

			return json;
		}
	}
}
