/*
 * Client island that, when built from a user and id, looks up its static data through
 * GameServerState; the JSON constructor does no lookup of its own.
 */
using UnityEngine;
using Game.Shared;
using javax.json;


namespace Game
{
	public class Island : Game.Shared.IslandBase
    {
		public Island(string userId, int databaseId) : base(userId, databaseId)
		{
			staticData = GameServerState.Instance.getStaticData().island(databaseId);
		}
		public Island(string userId, int dataFormat, JsonObject json) : base(userId, dataFormat, json)
		{
		}
	}
}
