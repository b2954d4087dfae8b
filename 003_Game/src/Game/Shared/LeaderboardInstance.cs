/*
 * Holds a leaderboard page: a list of players, an optional list of their global ranks, and the
 * requesting player's rank and score. It converts to and from JSON; the ranks list is written only
 * when non-empty and read only when present.
 */
using UnityEngine;
using System.Collections.Generic;
using javax.json;
using Localization;

namespace Game.Shared
{
	public class LeaderboardInstance
	{
		protected const string LEADERBOARD_ITEMS_KEY = "leaderboardItems";
		protected const string LEADERBOARD_ITEMS_GLOBAL_RANKS_KEY = "leaderboardItemsGlobalRanks";
		protected const string PLAYER_RANK_KEY = "playerRank";
		protected const string PLAYER_SCORE_KEY = "playerScore";

		public List<PlayerInfo> leaderboardItems;
		/// <summary>
		/// Null after JSON loading when the ranks key is absent; toJson treats null and empty the
		/// same.
		/// </summary>
		public List<int> leaderboardItemsGlobalRanks;
		public int playerRank;
		public int playerScore;

		public LeaderboardInstance()
		{
			leaderboardItems = new List<PlayerInfo>();
			leaderboardItemsGlobalRanks = new List<int>();
			playerRank = 0;
			playerScore = 0;
		}

		public LeaderboardInstance(List<PlayerInfo> leaderboardItems, List<int> leaderboardItemsGlobalRanks, int playerRank, int playerScore)
		{
			this.leaderboardItems = leaderboardItems;
			this.leaderboardItemsGlobalRanks = leaderboardItemsGlobalRanks;
			this.playerRank = playerRank;
			this.playerScore = playerScore;
		}

		/// <summary>
		/// Rank and score keys and the items array are required; only the global ranks are
		/// optional.
		/// </summary>
		public LeaderboardInstance(int dataFormat, JsonObject json)
		{
			this.playerRank = json.getInt(PLAYER_RANK_KEY);
			this.playerScore = json.getInt(PLAYER_SCORE_KEY);

			leaderboardItems = new List<PlayerInfo>();
			JsonArray topPlayersList = json.getJsonArray(LEADERBOARD_ITEMS_KEY);
			for(int i = 0; i < topPlayersList.size(); i++)
			{
				leaderboardItems.Add(new PlayerInfo(dataFormat, topPlayersList.getJsonObject(i)));
			}

			if(json.containsKey(LEADERBOARD_ITEMS_GLOBAL_RANKS_KEY))
			{
				leaderboardItemsGlobalRanks = new List<int>();
				topPlayersList = json.getJsonArray(LEADERBOARD_ITEMS_GLOBAL_RANKS_KEY);
				for(int i = 0; i < topPlayersList.size(); i++)
				{
					leaderboardItemsGlobalRanks.Add(topPlayersList.getInt(i));
				}
			}
		}

		/// <summary>
		/// Players are written in basic form, which the JSON constructor reads back through the
		/// PlayerInfo constructor.
		/// </summary>
		public JsonObject toJson()
		{			
			JsonObjectBuilder json = PlayerInfoBase.GetJsonFactory().createObjectBuilder();
			json.add(PLAYER_RANK_KEY, playerRank);
			json.add(PLAYER_SCORE_KEY, playerScore);
			
			JsonArrayBuilder array = PlayerInfoBase.GetJsonFactory().createArrayBuilder();
			for(int i = 0; i < leaderboardItems.Count; i++)
			{
				array.add(leaderboardItems[i].toBasicJson());
			}
			json.add(LEADERBOARD_ITEMS_KEY, array.build());

			// Skipping an empty list means a round trip turns it into null rather than an empty
			// list.
			if(leaderboardItemsGlobalRanks != null && leaderboardItemsGlobalRanks.Count > 0)
			{
				array = PlayerInfoBase.GetJsonFactory().createArrayBuilder();
				for(int i = 0; i < leaderboardItemsGlobalRanks.Count; i++)
				{
					array.add(leaderboardItemsGlobalRanks[i]);
				}
				json.add(LEADERBOARD_ITEMS_GLOBAL_RANKS_KEY, array.build());
			}
			
			return json.build();
		}
	}
}
