/*
 * Client leaderboard with no members of its own; it forwards its name-and-limit or JSON arguments
 * to the base.
 */
using UnityEngine;
using UnityCommon;
using Game.Shared;
using javax.json;



namespace Game
{
	public class LeaderboardData : LeaderboardDataBase
    {
		public LeaderboardData(string name, int limit) : base(name, limit)
		{
		}
		public LeaderboardData(int dataFormat, JsonObject json) : base(dataFormat, json)
		{
		}



	}

}
