/*
 * Holds a monster's own progress (name, level, xp, costume, favorite flag and a favorite lockout
 * timer). It loads that progress from a JSON object and writes it back on top of the base entity
 * fields. Leveling runs through addXp, which keeps spending xp on the amount nextLevel reads from
 * the static data's XP table. Each spend raises the level by one and fires a quest event, until xp
 * runs short or the server-wide max level is reached. upgradeToLevel drives addXp one level per
 * pass.
 */
namespace Game.Shared
{

	using javax.json;

	// ReSharper disable once ClassNeverInstantiated.Global
	public class MonsterBase : WorldEntity
	{
		protected const string NAME_KEY = "name";
		protected const string LEVEL_KEY = "level";
		protected const string XP_KEY = "xp";
		protected const string COSTUME_KEY = "costume";
		protected const string CAVE_KEY = "cave";
		protected const string FAVORITE_KEY = "favorite";
		protected const string FAVORITE_LOCKOUT = "favorite_lockout";
		protected string name = string.Empty;
		protected byte level = 1;
		protected int xp = 0;
		protected byte costume = 0;
		/// <summary>
		/// Set by the JSON constructor, either from stored data or as a default EventTimer; the
		/// (databaseId, instanceID) constructor leaves it null, which is why serialization checks
		/// for null.
		/// </summary>
		protected EventTimer favoriteLockout;

		protected MonsterBase()
		{}

		public MonsterBase(int dataFormat, JsonObject json, int islandID) : base(dataFormat, json, islandID)
		{
			name = json.getString(NAME_KEY);
			// Cast to byte, so a stored level above 255 wraps around.
			level = (byte)json.getInt(LEVEL_KEY);
			xp = json.getInt(XP_KEY);

			if (json.containsKey(COSTUME_KEY))
			{
				costume = (byte)json.getInt(COSTUME_KEY);
			}

			if (json.containsKey(FAVORITE_KEY))
			{
				setFavorite(json.getBoolean(FAVORITE_KEY));
			}

			if (json.containsKey(FAVORITE_LOCKOUT))
			{
				favoriteLockout = new EventTimer(dataFormat, json.getJsonObject(FAVORITE_LOCKOUT));
			}
			else
			{
				favoriteLockout = new EventTimer();
			}

		}

		public MonsterBase(int databaseId, int instanceID) : base(databaseId, instanceID)
		{}

		protected override JsonObjectBuilder toJsonObjectBuilder()
		{
			JsonObjectBuilder json = base.toJsonObjectBuilder();
			json.add(NAME_KEY, name);
			json.add(LEVEL_KEY, (int)level);
			json.add(XP_KEY, xp);
			// Written with fixed values; the JSON constructor does not read "request" or the cave
			// key back.
			json.add("request", 0);
			json.add(COSTUME_KEY, (int)costume);
			json.add(CAVE_KEY, false);
			json.add(FAVORITE_KEY, getFavorite());
			if (favoriteLockout != null)
			{
				json.add(FAVORITE_LOCKOUT, favoriteLockout.toJson());
			}
			return json;
		}

		public int nextLevel()
		{
			// Xp needed to go from the current level to the next, looked up by level in the
			// monster's static XP table; 0 when the static data is not a MonsterStatic.
			return (getStaticData() is MonsterStatic) ? (getStaticData() as MonsterStatic).getXPTable().tableInt(level) : 0;
		}

		public void addXp(PlayerState player, long addXp)
		{
			if (isMaxLevel())
			{
				return;
			}
			xp += (int)addXp;


			// Example: level 1 with xp 0 gains 150; with table values 100 at level 1 and 200 at
			// level 2, one pass leaves xp 50 at level 2, and 50 < 200 ends the loop.
			while (xp >= nextLevel())
			{
				xp -= nextLevel();
				level++;

				// Fired once per level gained, carrying the monster's static id, the new level and
				// the island's database id.
				GameServerState.Instance.getQuestManager().triggerEvent(player, GameServerState.Instance.getTime(), new QuestEvent[] { new QuestEvent(QuestEventName.MONSTER_STATIC, getStaticData().getDatabaseID()), new QuestEvent(QuestEventName.MONSTER_LEVEL, level), new QuestEvent(QuestEventName.ISLAND_STATIC, getIslandDatabaseID()) });

				if (isMaxLevel())
				{
					// At max level any leftover xp is discarded, and later addXp calls return at
					// once.
					xp = 0;
					break;
				}
			}
		}

		/// <summary>
		/// Only moves upward: a target at or below the current level does nothing, and reaching
		/// max level ends the loop.
		/// </summary>
		public void upgradeToLevel(PlayerState player, int level)
		{
			while (level > this.level && !isMaxLevel())
			{
				// Adding exactly the next level's requirement raises the level by one per pass;
				// resetting xp afterwards drops whatever partial xp the monster already had.
				addXp(player, nextLevel());
				xp = 0;
			}
		}
		
		public void favoriteMonster(bool isFavorite)
		{
			if (isFavorite)
			{
				favoriteMonster();
			}
			else
			{
				unfavoriteMonster();
			}
		}
		
		private void favoriteMonster()
		{
			setFavorite(true);
		}

		private void unfavoriteMonster()
		{
			setFavorite(false);
		}

		/*	GETTERS	*/
		public string getName()
		{
			return name;
		}

		public int getXP()
		{
			return xp;
		}

		public override int getLevel()
		{
			return level;
		}

		public bool isMaxLevel()
		{
			return level >= GameServerState.Instance.maxMonsterLevel();
		}
		
		public EventTimer getFavoriteLockout()
		{
			return favoriteLockout;
		}

		public void setName(string n)
		{
			name = n;
		}

		public override void setLevel(int newLevel)
		{
			// Truncated to a byte, like the value loaded from JSON.
			level = (byte)newLevel;
		}

		public void setCostume(byte newCostume)
		{
			costume = newCostume;
		}

		private void setFavoriteLockout(EventTimer when)
		{
			favoriteLockout = when;
		}

	}
}
