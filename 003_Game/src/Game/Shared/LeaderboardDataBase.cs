/*
 * Serializable leaderboard snapshot with a name, a size limit, scored entries and the viewing
 * player's rank and score, read from and written to JSON with shared key constants. Entries nest
 * player info, and all builders come from one static factory.
 */
using UnityEngine;
using javax.json;
using System.Collections.Generic;

namespace Game.Shared
{
	public abstract class LeaderboardDataBase
	{
		/// <summary>
		/// One factory shared by every leaderboard and its nested entries.
		/// </summary>
		protected static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

		protected const string NAME_KEY = "name";
		protected const string LIMIT_KEY = "limit";
		protected const string ENTRIES_KEY = "entries";
		protected const string PLAYERRANK_KEY = "playerRank";
		/// <summary>
		/// Both reading and writing use this constant, so the stored key round-trips as it stands.
		/// </summary>
		protected const string PLAYERSCORE_KEY = "playerSore";

		protected const string USER_KEY = "user";
		protected const string META_KEY = "meta";
		protected const string SCORE_KEY = "score";
		protected const string PLAYER_KEY = "player";

		public class Entry
		{
			public string userId;
			public string meta;
			public int score;
			public PlayerInfo player;

			public Entry(string userId, string meta, int score)
			{
				this.userId = userId;
				this.meta = meta;
				this.score = score;
			}

			/// <summary>
			/// Requires user, meta, score and player keys; player is rebuilt as a full PlayerInfo.
			/// </summary>
			public Entry(int dataFormat, JsonObject json)
			{
				userId = json.getString(USER_KEY);
				meta = json.getString(META_KEY);
				score = json.getInt(SCORE_KEY);
				player = new PlayerInfo(dataFormat, json.getJsonObject(PLAYER_KEY));
			}

			/// <summary>
			/// player must be set before this is called; the three-argument constructor leaves it
			/// null.
			/// </summary>
			public JsonObject toJson()
			{
				JsonObjectBuilder json = LeaderboardDataBase.GetJsonFactory().createObjectBuilder();

				json.add(USER_KEY, userId);
				json.add(META_KEY, meta);
				json.add(SCORE_KEY, score);
				json.add(PLAYER_KEY, player.toBasicJson());
				return json.build();
			}

			/// <summary>
			/// Score first, then user and meta, for example score 120, user "u1", meta "m" gives
			/// "120(u1-m)".
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0}({1}-{2})", score, userId, meta);
			}
		}

		public int limit;
		public string name;
		public List<Entry> entries = new List<Entry>();
		/// <summary>
		/// Stays -1 unless read from JSON or assigned.
		/// </summary>
		public int playerRank = -1;
		public int playerScore = -1;

		protected LeaderboardDataBase(string name, int limit)
		{
			this.name = name;
			this.limit = limit;
		}

		/// <summary>
		/// Entries keep the order of the JSON array.
		/// </summary>
		public LeaderboardDataBase(int dataFormat, JsonObject json)
		{
			this.name = json.getString(NAME_KEY);
			this.limit = json.getInt(LIMIT_KEY);

			JsonArray entryArray = json.getJsonArray(ENTRIES_KEY);
			for (int i = 0; i < entryArray.size(); i++)
			{
				this.entries.Add(new Entry(dataFormat, entryArray.getJsonObject(i)));
			}
			this.playerRank = json.getInt(PLAYERRANK_KEY);
			this.playerScore = json.getInt(PLAYERSCORE_KEY);
		}

		static public JsonBuilderFactory GetJsonFactory()
		{
			return JsonFactory;
		}

		public JsonObject toJson()
		{
			JsonObjectBuilder json = LeaderboardDataBase.GetJsonFactory().createObjectBuilder();
			json.add(NAME_KEY, name);
			json.add(LIMIT_KEY, limit);
			JsonArrayBuilder array = LeaderboardDataBase.GetJsonFactory().createArrayBuilder();
			for (int i = 0; i < entries.Count; i++)
			{
				array.add(entries[i].toJson());
			}
			json.add(ENTRIES_KEY, array);

			json.add(PLAYERRANK_KEY, playerRank);
			json.add(PLAYERSCORE_KEY, playerScore);

			return json.build();
		}
	}
}
