/*
 * Keeps the game state that commands run against: the active and UI players, static game data, the
 * saved snapshot and its two command queues, coupons, cached social and leaderboard views, and the
 * clock. Time comes from a server sync point plus the elapsed boot clock, and updateFrameTime
 * turns that into the internal and frame times. fromJson builds a snapshot, hands a deep copy to
 * setPlayer, then replays the saved queue and then the current queue through processCommandQueue,
 * processGameCommand and the subclass's processGameCommandInternal. Most static helpers compare
 * database IDs against GameServerState.Instance static data, so that instance and its staticData
 * must be loaded first. The validation and new-player routines swap the active player in and then
 * back out again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Game.Shared;
using Game.Shared.Command;
using Game.Shared.QUANERO;
using javax.json;
using MailSystem;
using Market;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Shared
{
	public abstract class GameServerStateBase
	{
		/// <summary>
		/// This constant is not read in this class; the value written under dataFormatVersion comes
		/// from the abstract getDataFormatVersion.
		/// </summary>
		public const int DATA_FORMAT_VERSION = -1;

        /// <summary>
        /// Never null after construction, because internalSetDefaultAttributes replaces a null
        /// argument with a fresh instance.
        /// </summary>
        protected CommandAttributes currentDefaultAttributes;

		public const string REQUEST_KEY = "request";
    	public const string REQUEST_DATA_KEY = "data";
    	public const string REQUEST_SUBMIT_COMMANDS = "submitCommand";
    	public const string REQUEST_PLAYER_UPDATE = "playerUpdate";
    	public const string REQUEST_PLAYER_SYNC = "playerSync";
    	public const string REQUEST_DAILY_QUEST = "dailyQuest";
    	public const string REQUEST_SESSION_DATA = "session";

    	/// <summary>
    	/// These keys name the session and queue fields that toJsonBuilder writes and fromJson
    	/// reads back, so renaming one makes earlier saves unreadable.
    	/// </summary>
    	protected const string CURRENT_SESSION_ID_KEY = "sessionId";
    	protected const string CURRENT_SESSION_INDEX_KEY = "sessionIndex";
    	protected const string CURRENT_SEQUENCE_INDEX_KEY = "sequenceIndex";
    	protected const string CURRENT_QUEUE_KEY = "currentQueue";
    	protected const string SAVED_QUEUE_KEY = "savedQueue";
    	protected const string PLAYER_DATA_KEY = "playerData";
    	protected const string STATIC_DATA_VERSION_KEY = "staticDataVersion";
    	protected const string DATA_FORMAT_VERSION_KEY = "dataFormatVersion";
    	protected const string CLIENT_VERSION_KEY = "clientVersion";
    	protected const string AUTH_CREDENTIALS_KEY = "authCredentials";

        /// <summary>
        /// Session identity plus a sequence counter; startNextSession resets the sequence to 0.
        /// </summary>
        protected string currentSessionId;
        protected int currentSessionIndex;
        protected int currentSequenceIndex;

    	/// <summary>
    	/// These caches are whatever the internalSetLastViewed* setters last received; they are
    	/// stored by reference and never refreshed here.
    	/// </summary>
    	protected PlayerMarket lastViewedMarket;
    	protected NewsPaper lastViewedPaper;
    	protected Mailbox lastViewedMailList;
    	protected SortedDictionary<string, Friend> lastViewedFriendsList;
    	protected LeaderboardData lastViewedShippingLeaderboard;
        protected LeaderboardData lastViewedAssistLeaderboard;
        protected LeaderboardData lastViewedMonthlyShippingLeaderboard;
        protected LeaderboardData lastViewedMonthlyAssistLeaderboard;
		/// <summary>
		/// Commands and most queries act on activePlayer, while the *UI* helpers read uiPlayer;
		/// isVisiting compares the two by reference.
		/// </summary>
		private PlayerState activePlayer;
		private PlayerState uiPlayer;
		protected GameStaticState staticData;
		protected QuestManager questManager = new QuestManager();
		/// <summary>
		/// lastSaveSnapshot is the baseline state; the live active player is a deep copy of it with
		/// lastSavedQueue and currentQueue replayed on top.
		/// </summary>
		protected PlayerState lastSaveSnapshot;
		protected ServerCommandQueue lastSavedQueue;
		protected ServerCommandQueue currentQueue = new ServerCommandQueue();
        /// <summary>
        /// currentInternalTime is the plain time; currentFrameTime is the same moment shifted by
        /// the active player's cheatTime.
        /// </summary>
        private ServerTime currentFrameTime = new ServerTime();
        private ServerTime currentInternalTime = new ServerTime();
		/// <summary>
		/// The sync pair: a server time and the boot-clock reading taken when it arrived, which
		/// internalNowServerTime uses for extrapolation.
		/// </summary>
		private ServerTime lastSyncedServerTime = new ServerTime();
		private ServerTime lastSyncedClientTime = new ServerTime();
		/// <summary>
		/// Starts as ServerTime.InvalidTime() and stays that way until
		/// internalSetLastLeaderboardRefresh is called.
		/// </summary>
		protected ServerTime lastLeaderboardRefresh = ServerTime.InvalidTime();
		/// <summary>
		/// The coupon getters return null or 0 while this is null, but setCoupons, addCoupon and
		/// removeCoupon dereference it directly and need it set first.
		/// </summary>
		protected CouponList couponList;
		protected SOLVEDEXServerMasterText serverQUANERO;

		/// <summary>
		/// The sync has to happen first: internalNowServerTime extrapolates from
		/// lastSyncedServerTime. activePlayer is still null at this point, so the first frame time
		/// carries no cheat offset.
		/// </summary>
		protected GameServerStateBase()
		{
		    currentDefaultAttributes = new CommandAttributes();
            internalupdateServerSync(internalNowCalanderTime());
			updateFrameTime(internalNowServerTime());
		}


        /// <summary>
        /// Both getters return the same reference, so changes made through one are seen through the
        /// other.
        /// </summary>
        public CommandAttributes getCurrentDefaultAttributes()
        {
			return currentDefaultAttributes;
        }

        public CommandAttributes getDefaultAttributes()
        {
            return currentDefaultAttributes;
        }

        /// <summary>
        /// Passing null resets the defaults to a fresh CommandAttributes instead of storing null.
        /// </summary>
        public virtual void internalSetDefaultAttributes(CommandAttributes attributes)
        {
            if (attributes != null)
            {
                currentDefaultAttributes = attributes;
            }
            else
            {
                currentDefaultAttributes = new CommandAttributes();
            }
        }

        public void internalSetCommandAttributes(int commandId, CommandAttributes attributes)
        {
        }

        /// <summary>
        /// One factory is shared by every instance and by the static JSON builders of derived
        /// types.
        /// </summary>
        protected static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

	    public static JsonBuilderFactory getJsonFactory() { return JsonFactory; }

        public virtual void update()
        {
	    }

        /// <summary>
        /// Serializes the object with toString and hands the text to the virtual string overload,
        /// so the result depends entirely on that override.
        /// </summary>
        public string md5(JsonObject json)
		{
			return md5(json.toString());
		}

        /// <summary>
        /// The base version returns String.Empty; a real digest exists only where a subclass
        /// overrides this.
        /// </summary>
        public virtual string md5(string json)
		{
			return String.Empty;
		}

	    //general methods
		protected ServerTime now()
		{
			return internalNow();
		}

		/// <summary>
		/// Returns a copy, so callers can shift the returned time without moving the stored
		/// internal time.
		/// </summary>
		public ServerTime internalNow()
		{
			return new ServerTime(currentInternalTime);
		}

		/// <summary>
		/// Each field gets its own copy so that the cheat offset only reaches the frame time.
		/// Example: with newTime T and cheatTime 3600, getTime() gives T plus 3600 seconds and
		/// internalNow() still gives T.
		/// </summary>
		public void updateFrameTime(ServerTime newTime)
		{
            currentInternalTime = new ServerTime( newTime );
			currentFrameTime = new ServerTime( newTime );

			if (activePlayer != null)
			{
				currentFrameTime.addSeconds(activePlayer.cheatTime);
			}
		}

		/// <summary>
		/// Copies the last synced server time and adds the boot-clock time elapsed since that sync.
		/// Example: a sync taken at boot reading 50,000 and a current reading of 53,000 adds 3,000
		/// to the synced value.
		/// </summary>
		public ServerTime internalNowServerTime()
		{
			ServerTime nowTime = new ServerTime(lastSyncedServerTime);
			nowTime.addTime( SystemTime.GetTimeSinceBoot() - lastSyncedClientTime.getLong());

			return nowTime;
		}

		/// <summary>
		/// Wall-clock time from SystemTime.GetTimeInMs, unlike internalNowServerTime, which is
		/// anchored to the last server sync.
		/// </summary>
		public ServerTime internalNowCalanderTime()
		{
		    ServerTime nowTime = new ServerTime( SystemTime.GetTimeInMs() );
		    return nowTime;
		}

	    /// <summary>
	    /// Stores the passed object itself, not a copy, but internalNowServerTime copies it before
	    /// adding, so reads leave it unchanged.
	    /// </summary>
	    public void internalupdateServerSync( ServerTime serverTime )
	    {
	        lastSyncedServerTime = serverTime;
	        lastSyncedClientTime = new ServerTime(SystemTime.GetTimeSinceBoot());
	    }

		/// <summary>
		/// The is* helpers compare an entity's database ID with one reference entity in the player
		/// static state. They read GameServerState.Instance, not this instance, and only isGene
		/// accepts a null entity.
		/// </summary>
		public static bool isBoat(Entity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getBoat().getDatabaseID() == entity.getEntityDatabaseID();
		}

		public static bool isCastle(Entity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getCastle().getDatabaseID() == entity.getEntityDatabaseID();
		}

		public static bool isCave(Entity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getCave().getDatabaseID() == entity.getEntityDatabaseID();
		}

		public static bool isTeleporter(Entity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getTeleporter().getDatabaseID() == entity.getEntityDatabaseID();
		}

		public static bool isWhirlPool(Entity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getWhirlPool().getDatabaseID() == entity.getEntityDatabaseID();
		}

		public static bool isCrystalSpawner(Entity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getCrystalSpawner().getDatabaseID() == entity.getEntityDatabaseID();
		}

		public static bool isCoins(InventoryEntity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getCoins().getDatabaseID() == entity.getDatabaseID();
		}

		public static bool isDiamonds(InventoryEntity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getDiamonds().getDatabaseID() == entity.getDatabaseID();
		}

		public static bool isAdCoin(InventoryEntity entity)
		{
			return entity.getDatabaseID() == AdCoinID();
		}

		/// <summary>
		/// Scans the whole monster gene list linearly; a null entity or an ID not in the list gives
		/// false.
		/// </summary>
		public static bool isGene(InventoryEntity entity)
		{
			if (entity == null) 
			{
				return false;
			}
			int databaseId = entity.getDatabaseID();
			foreach (var iter in GameServerState.Instance.getStaticData().monsterGeneList())
			{
				if (iter.getDatabaseID() == databaseId) 
				{
					return true;
				}
			}
			return false;
		}

		public static bool isXP(InventoryEntity entity)
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getXp().getDatabaseID() == entity.getDatabaseID();
		}

		/// <summary>
		/// These ID accessors let callers compare or look up inventory items without holding the
		/// static entity objects.
		/// </summary>
		public static int DiamondsID()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getDiamonds().getDatabaseID();
		}

		public static int AdCoinID()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getAdcoins().getDatabaseID();
		}

		public static int CoinsID()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getCoins().getDatabaseID();
		}

		public static int XPID()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getXp().getDatabaseID();
		}

		public static int SpinnerStepID()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getSpinnerStep().getDatabaseID();
		}

		public static int SpinnerSpinID()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getSpinnerSpin().getDatabaseID();
		}

		public static IslandStatic coreIsland()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getCoreIsland();
		}

		public static IslandStatic limboIsland()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getLimboIsland();
		}

		public static IslandStatic zodiacIsland()
		{
			return GameServerState.Instance.staticData.getPlayerStaticState().getZodiacIsland();
		}

		/// <summary>
		/// Unlike the three fixed island accessors above, this looks an island up by ID through
		/// getStaticData().
		/// </summary>
		public static IslandStatic island(int islandId)
		{
			return GameServerState.Instance.getStaticData().island(islandId);
		}

        public PlayerState getActivePlayer()
        {
            return activePlayer;
        }

        public PlayerState getUIPlayer()
        {
            return uiPlayer;
        }

        /// <summary>
        /// Reference comparison, so it is also true when exactly one of the two players is null and
        /// false when both are null.
        /// </summary>
        public virtual bool isVisiting()
        {
            return activePlayer != uiPlayer;
        }
		
        /// <summary>
        /// The accessors below dereference activePlayer without a null check, so they need this to
        /// be true.
        /// </summary>
        public bool playerIsSet
        {
            get { return getActivePlayer() != null; }
        }

		public RNG getPlayerServerRNG()
		{
			return activePlayer.serverRNG;
		}

        public virtual int getPlayerLevel()
        {
            return activePlayer.getLevel();
        }

        public virtual long getActiveTime()
        {
            return activePlayer.activeTime;
        }

        public virtual long getDateCreated()
        {
            return activePlayer.getInfo().getDateCreated();
        }

        public virtual string getPlayerFriendCode()
        {
            return activePlayer.getFriendCode();
        }

        public virtual string getPlayerUserID()
        {
            return activePlayer.getUserId();
        }

        public virtual string getPlayerUserGameID()
        {
            return activePlayer.getUserGameId();
        }

        public QuestManager getQuestManager()
        {
            return questManager;
        }

        public int maxPlayerNameLength()
        {
            return 15;
        }

        public int maxPlayerMessageLength()
        {
            return 35;
        }

        public int getPlayerInventoryUsed()
        {
            return getPlayerInventoryUsed(activePlayer);
        }

        /// <summary>
        /// The static overload lets callers measure any player, not just the active one.
        /// </summary>
        public static int getPlayerInventoryUsed(PlayerState player)
        {
            return player.getInventory().getRequiredSpaces() ;
        }

        public int getPlayerInventoryLimit()
        {
            return getPlayerInventoryLimit(getActivePlayer());
        }

        /// <summary>
        /// The limit is worked out by the player itself from the core island ID and the vault
        /// structure's database ID.
        /// </summary>
        public static int getPlayerInventoryLimit(PlayerState player)
        {
            return player.getPlayerInventoryLimit(GameServerState.Instance.staticData.getPlayerStaticState().getCoreIslandId(), GameServerState.Instance.getStaticData().getPlayerStaticState().getVault().getDatabaseID());
        }

        public Inventory getPlayerInventory()
        {
            return getActivePlayer().getInventory();
        }

        public IEnumerable<WorldEntity> getPlayerEntities()
        {
            return getActivePlayer().getInstanceItems();
        }

        /// <summary>
        /// Looks up the instance on the UI player, which differs from findItemInstance only while
        /// visiting.
        /// </summary>
        public WorldEntity findItemInstanceUIPlayer(int instanceId)
		{
			return getUIPlayer().findItemInstance(instanceId);
		}

        public WorldEntity findItemInstance(int instanceId)
        {
            return getActivePlayer().findItemInstance(instanceId);
        }

        /// <summary>
        /// Returns the stored frame-time object itself, cheat offset included, whereas internalNow
        /// returns a copy of the un-offset time.
        /// </summary>
        public ServerTime getTime()
        {
            return currentFrameTime;
        }

        public List<Monster> getPlayerFavoriteMonsters()
        {
            return getActivePlayer().getFavoriteMonsters();
        }

        /// <summary>
        /// Returns 0 straight away when the static data has no hotel. Otherwise it adds the
        /// hotel-bed table value for each hotel's level. Example: hotels at levels 1 and 3 with
        /// table values 10 and 20 give 30.
        /// </summary>
        public int storageBedCount(int islandId)
        {
			int bedCount = 0;
			if (getStaticData().getPlayerStaticState().getHotel() == null)
			{
				return 0;
			}

            
			foreach (var item in getActivePlayer().getIslandItems(islandId))
			{
				if (item.getStaticData().getType() == EntityType.STRUCTURE)
				{
					Structure structure = item as Structure;
					if (structure.getEntityDatabaseID() == getStaticData().getPlayerStaticState().getHotel().getDatabaseID())
					{	
						bedCount += getStaticData().getPlayerStaticState().getHotelBeds().tableInt(structure.getLevel());
					}
				}
			}
			return bedCount;
        }

    	/// <summary>
    	/// Works like storageBedCount but sums castle-bed table values by castle level, with no
    	/// null guard on the castle.
    	/// </summary>
    	public int bedCount(int islandId)
        {
            int bedCount = 0;

			foreach (var item in getActivePlayer().getIslandItems(islandId))
            {
				if (item.getStaticData().getType() == EntityType.STRUCTURE)
                {
					Structure structure = item as Structure;
					if (structure.getEntityDatabaseID() == getStaticData().getPlayerStaticState().getCastle().getDatabaseID())
					{	
						bedCount += getStaticData().getPlayerStaticState().getCastleBeds().tableInt(structure.getLevel());
					}
                }
            }
            return bedCount;
        }

		/// <summary>
		/// Counts matching instances across every island of the active player; the overload below
		/// counts on one island only.
		/// </summary>
		public int countEntities(EntityStatic ent)
		{
			int count = 0;

			foreach (var item in getActivePlayer().getInstanceItems())
			{
				if (item.getEntityDatabaseID() == ent.getDatabaseID())
				{
					count++;
				}
			}
			return count;
		}

		public int countEntities(EntityStatic ent, int islandId)
		{
			int count = 0;

			foreach (var item in getActivePlayer().getIslandItems(islandId))
			{
				if (item.getEntityDatabaseID() == ent.getDatabaseID())
				{
					count++;
				}
			}
			return count;
		}

	    /// <summary>
	    /// Returns a new list, so callers may change it without affecting the player's island
	    /// items.
	    /// </summary>
	    public System.Collections.Generic.List<WorldEntity> findEntities(EntityStatic ent, int islandId)
	    {
	        System.Collections.Generic.List<WorldEntity> entities = new System.Collections.Generic.List<WorldEntity>();

	        foreach (var item in getActivePlayer().getIslandItems(islandId))
	        {
	            if (item.getEntityDatabaseID() == ent.getDatabaseID())
	            {
	                entities.Add( item);
	            }
	        }
            return entities;
	    }

        /// <summary>
        /// Adds up the bed cost from each monster's static data; buildings and decorations on the
        /// island cost nothing.
        /// </summary>
        public int usedBeds(int islandId)
        {
            int usedBeds = 0;

            foreach (var item in getActivePlayer().getIslandItems(islandId))
            {
                var entityStatic = item.getStaticData();
                if (entityStatic.getType() == EntityType.MONSTER)
                {
                    var monster = entityStatic as MonsterStatic;
                    usedBeds += monster.getBeds();
                }
            }

            return usedBeds;
        }

        /// <summary>
        /// Storage only counts on the core island; any other island ID returns 0 without scanning.
        /// </summary>
        public int usedStorageBeds(int islandId)
        {
			if (islandId != coreIsland().getDatabaseID()) return 0;
			int usedBeds = 0;

			foreach (var item in getActivePlayer().getStorageItems(EntityType.MONSTER, islandId))
			{
				var monster = item.getStaticData() as MonsterStatic;
				usedBeds += monster.getBeds();
			}

			return usedBeds;
        }

        /// <summary>
        /// Combines monsters held in storage with monsters placed on the island to give the total
        /// bed demand.
        /// </summary>
        public int usedBedsAndStorage(int islandId)
        {
            return usedStorageBeds(islandId) + usedBeds(islandId);
        }

        /// <summary>
        /// Indexes the order map directly, unlike getOrder, which checks ContainsKey first and
        /// returns null for an absent ID.
        /// </summary>
        public Quest getDynamicQuest(int questId)
		{
			return getActivePlayer().getOrderMap()[questId];
		}

		public Quest getUIDynamicQuest(int questId)
		{
			return getUIPlayer().getOrderMap()[questId];
		}

        /// <summary>
        /// Returns one static definition per placed monster, so two monsters of the same kind add
        /// the same MonsterStatic twice.
        /// </summary>
        public List<MonsterStatic> getPlayerOwnedMonsters(PlayerState ps, int islandId)
        {
            List<MonsterStatic> ownedMonsters = new List<MonsterStatic>();

            foreach (var item in ps.getIslandItems(islandId))
            {
                var entityStatic = item.getStaticData();
                if (entityStatic.getType() == EntityType.MONSTER)
                {
                    var monster = entityStatic as MonsterStatic;
                    ownedMonsters.Add(monster);
                }
            }

            return ownedMonsters;
        }

        /// <summary>
        /// Filters by the instance's object type and returns the live Monster instances rather than
        /// their static data.
        /// </summary>
        public List<Monster> getPlayerMonsters(PlayerState ps, int islandId)
        {
            List<Monster> ownedMonsters = new List<Monster>();

            foreach (var item in ps.getIslandItems(islandId))
            {
				if (item.getObjectType() == EntityType.MONSTER)
                {
					ownedMonsters.Add(item as Monster);
                }
            }

            return ownedMonsters;
        }

        public List<DecorationStatic> getDecorations(PlayerState ps, int islandId)
        {
            List<DecorationStatic> decorations = new List<DecorationStatic>();
            
            foreach (var item in ps.getIslandItems(islandId))
            {
                var entityStatic = item.getStaticData();
                if (entityStatic.getType() == EntityType.DECORATION)
                {
                    var deco = entityStatic as DecorationStatic;
                    decorations.Add(deco);
                }
            }

            return decorations;
        }

        /// <summary>
        /// Monsters cost 999 when missingCount is 0 and 99999 when it is 1; any other count leaves
        /// the cost at 0. Other item types pay their diamond value times the count, plus half the
        /// square root of count minus one, rounded up. Example: value 2.5 and count 5 give 12.5 + 1
        /// = 13.5, so 14.
        /// </summary>
        public int entityDiamondCost(EntityStatic entityStatic, long missingCount)
        {
            //have to have 1 worth 99999.
            int cost = 0;
            if (entityStatic.getType() == EntityType.MONSTER)
            {
                if (missingCount == 0)
                {
                    cost += 999;
                }
                else if (missingCount == 1)
                {
                    cost += 99999;
                }
            } else if (entityStatic.getType() == EntityType.STRUCTURE) {
				cost += 99999;
			} else if (entityStatic.getType() == EntityType.DECORATION) {
				cost += 99999;
			}
			else {
			    double iapValue = entityStatic.getCalculatedDiamondValue();
			    float baseCost = (float)(iapValue * missingCount);
			    double costModifier = Math.Sqrt(missingCount - 1);
			    cost += (int)Math.Ceiling(costModifier / 2f + baseCost);
			}

            return cost;
        }

		/// <summary>
		/// A null list or a null coupon returns the input list as it is. Diamond, coin and XP
		/// rewards become new entities with the coupon-adjusted count, cast to int on the way in.
		/// Every other reward keeps its original instance in the new list.
		/// </summary>
		public static IList<InventoryEntity> rewardApplyCoupon(IList<InventoryEntity> rawRewards, Offer coupon)
		{
			if (rawRewards == null || coupon == null )
			{
				return rawRewards;
			}

			IList<InventoryEntity> modifiedRewards = Game.GameServerState.GetInventoryEntityList();

			foreach (var reward in rawRewards)
			{
				if (isDiamonds(reward))
				{
					modifiedRewards.Add( new InventoryEntity(reward.getDatabaseID(), coupon.applyModDiamondUp((int)reward.getCount())));
				}
				else if (isCoins(reward))
				{
					modifiedRewards.Add( new InventoryEntity(reward.getDatabaseID(), coupon.applyModGoldUp((int)reward.getCount())));
				}
				else if (isXP(reward))
				{
					modifiedRewards.Add( new InventoryEntity(reward.getDatabaseID(), coupon.applyModXpUp((int)reward.getCount())));
				}
				else
				{
					modifiedRewards.Add(reward);
				}
			}
			return modifiedRewards;
		}

		/// <summary>
		/// Returns the first recipe in the structure's book with as many requirements as ents and
		/// every requirement ID found among ents. Found entries are not consumed, so requirements
		/// [A, A] match ents [A, B], but requirements [A, B] do not match ents [A, A].
		/// </summary>
		public RecipeStatic findHarvestRecipe(Entity entity, Entity[] ents)
		{
			if (entity.getObjectType() != EntityType.STRUCTURE)
			{
				return null;
			}

			Structure structure = (Structure)entity;
			if (structure.getStaticData().getType() != EntityType.STRUCTURE)
			{
				return null;
			}

			RecipeBookStatic recipeBook = staticData.structure(structure.getStaticData().getDatabaseID()).getRecipeBook();
            foreach (var recipeStatic in recipeBook.getRecipes()) {
				bool missingRequirement = false;

				if (recipeStatic.Object.getRequirements().Count == ents.Length) {
					foreach (var requirement in recipeStatic.Object.getRequirements()) {
						bool foundRequirement = false;
						foreach (var ent in ents) {
							if (requirement.getDatabaseID() == ent.getEntityDatabaseID()) {
								foundRequirement = true;
								break;
							}
						}
						if (!foundRequirement) {
							missingRequirement = true;
							break;
						}
					}
					if (!missingRequirement) {
						return recipeStatic.Object;
					}
				}
            }
			return null;
		}

		/// <summary>
		/// Both parents must exist and be at least minBreedLevel. Because findHarvestRecipe matches
		/// without regard to order, swapping the parents finds the same recipe.
		/// </summary>
		public RecipeStatic findBreedRecipe(Structure structure, Entity ent1, Entity ent2)
		{
			if (ent1 == null || ent1.getLevel() < staticData.getPlayerStaticState().minBreedLevel) {
				return null;
			}
			if (ent2 == null || ent2.getLevel() < staticData.getPlayerStaticState().minBreedLevel) {
				return null;
			}

			Entity[] matchedEnts = { ent1, ent2 };
			return findHarvestRecipe(structure, matchedEnts);
		}

		/// <summary>
		/// This overload reads the UI player with the frame time, while the next one uses the
		/// active player with a caller-supplied time.
		/// </summary>
		public LimitedCollectionTimer resultsCrystalSpawner(Structure structure)
		{
		    return resultsCrystalSpawner(structure, getUIPlayer(), GameServerState.Instance.getTime());
		}

		public LimitedCollectionTimer resultsCrystalSpawner(Structure structure, ServerTime currentFrameTime)
		{
		    return resultsCrystalSpawner(structure, getActivePlayer(), currentFrameTime);
		}

		/// <summary>
		/// Grids with a crystal recipe take the cap from the first reward's count and both timings
		/// from its base time; other grids use 4 and 300. If the crafting queue has no specialized
		/// data yet, the fresh timer is written into it. That is how createInitialGrid sets
		/// spawners up.
		/// </summary>
		public static LimitedCollectionTimer resultsCrystalSpawner(Structure structure, PlayerState player, ServerTime currentFrameTime)
		{
		    LimitedCollectionTimer ret;
            
		    var gridStatic = player.getIslandByID(structure.getIslandDatabaseID()).getGridByID(structure.getGridId()).getStaticData();
		    var recipeStatic = gridStatic.crystalRecipe;

		    int maxCount = 0;
		    int repeatTime = 0;
		    int productionTime = 0;

		    if (recipeStatic != null)
		    {
		        maxCount = (int)recipeStatic.getRewards()[0].getCount();
				repeatTime = productionTime = recipeStatic.getBaseTime();
		    }
		    else
		    {
		        maxCount = 4;
                productionTime = 300;
		        repeatTime = 300;
		    }

            var queue = structure.craftingQueue.internalGetSpecializedData();
            if (queue == null)
            {
                ret = new LimitedCollectionTimer(maxCount, repeatTime, productionTime, currentFrameTime);
                structure.craftingQueue.internalSetSpecializedData(ret.write());
            }
            else
            {
                ret = new LimitedCollectionTimer(maxCount, repeatTime, productionTime, currentFrameTime);
                ret.read(queue);
            }

		    return ret;
		}

		/// <summary>
		/// Reads the specialized-data layout where index 1 holds the destination island and index 2
		/// the monster instance ID; the data must already be present.
		/// </summary>
		public TeleportResults resultsTeleportCollect(Structure structure)
		{
			var results = new TeleportResults();
			var queue = structure.craftingQueue.internalGetSpecializedData();
            results.monster = getActivePlayer().findItemInstance(queue[2]);
            results.islandId = queue[1];
			return results;
		}

		/// <summary>
		/// Index 0 and index 1 hold the two parents' item IDs. The result comes from the first
		/// reward of the recipe at the head of the crafting queue, and only when something is
		/// queued.
		/// </summary>
		public BreedResults resultsBreedCollect(Structure structure)
		{
			var results = new BreedResults();
			var queue = structure.craftingQueue.internalGetSpecializedData();
            if (queue != null && queue.Length >= 2)
            {
                results.monster1 = staticData.getItemByID(queue[0]);
                results.monster2 = staticData.getItemByID(queue[1]);
                if (structure.craftingQueue.internalQueuedItems().Count > 0)
                {
                    var recipe = staticData.recipe(structure.craftingQueue.peek().recipeId);
                    if (recipe != null && recipe.getRewards().Count > 0)
                    {
                        results.result = staticData.getItemByID(recipe.getRewards()[0].getDatabaseID());
                    }
                }
            }

			return results;
		}

		/// <summary>
		/// Returns null for any structure that is not the cave. Otherwise index 0 holds the recipe
		/// ID, index 1 the gene ID and index 2 the monster instance ID.
		/// </summary>
		public CaveResults resultsCaveCollect(Structure cave)
		{
            if (!isCave(cave))
		    {
		        return null;
		    }

            CaveResults ret = new CaveResults();
		    var queue = cave.craftingQueue.internalGetSpecializedData();
            ret.worldEntity = getActivePlayer().findItemInstance(queue[2]);
            ret.recipeStatic = staticData.recipe( queue[0]);
            ret.gene = staticData.gene(queue[1]);
            return ret;
		}

	    public bool IsGridUnlocked(int islandId, int gridId)
	    {
	        return IsGridUnlocked(getUIPlayer(), islandId, gridId);
        }

	    /// <summary>
	    /// False when the player lacks the island or the grid ID is not found; otherwise the
	    /// player's level must be at least the grid's UnlockAtLevel.
	    /// </summary>
	    public bool IsGridUnlocked(PlayerState playerState, int islandId, int gridId)
	    {
	        if (!playerState.hasIsland(islandId))
	        {
	            return false;
	        }

	        var island = playerState.getIslandByID(islandId);

	        var grid = island.getGridByID(gridId);
	        return grid != null && playerState.getLevel() >= grid.getStaticData().UnlockAtLevel;
	    }

        /// <summary>
        /// Island 0, or x and y both -1, means no real location: x=-1,y=-1 is rejected here,
        /// x=-1,y=0 goes on. The grid comes from the active player but the unlock check goes
        /// through the UI-player overload; the two are the same object unless visiting.
        /// </summary>
        public ServerCommand.ValidationCode canMoveItem(int itemInstanceId, int islandId, int gridId, int x, int y, int w, int h, bool flip)
        {
            if (islandId == 0 || (x == y && x == -1))
            {
                return ServerCommand.ValidationCode.INVALID_LOCATION;
            }

            var grid = getActivePlayer().getIslandByID(islandId).getGridByID(gridId);

            if (IsGridUnlocked(islandId, gridId))
            {
                // The instance ID goes into isOpen, so a moving item's own footprint can be
                // counted as free space.
                if (grid.isOpen(x, y, w, h, flip, itemInstanceId))
                {
                    return ServerCommand.ValidationCode.SUCCESS;
                }
                else
                {
                    return ServerCommand.ValidationCode.INVALID_GRID_SPACE;
                }
            }

            return ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET;
        }

        /// <summary>
        /// A null item gives INCORRECT_OBJECT_TYPE. The footprint uses the static width and height,
        /// so it cannot vary by island the way canPlaceItem's does.
        /// </summary>
        public ServerCommand.ValidationCode canMoveItem(WorldEntity item, int islandId, int gridId, int x, int y, bool flip)
        {
            if (item == null)
            {
                return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
            }

            var itemInstanceId = item.getInstanceId();
            var width = item.getStaticWidth();
            var height = item.getStaticHeight();
			return canMoveItem(itemInstanceId, islandId, gridId, x, y, width, height, flip);
		}

        /// <summary>
        /// Only world entities can be placed. Instance ID 0 is passed because a new item has no
        /// instance yet, and width and height can depend on the island.
        /// </summary>
        public ServerCommand.ValidationCode canPlaceItem(EntityStatic ent, int islandId, int gridId, int x, int y, bool flip)
        {
            if (!(ent is WorldEntityStatic))
            {
                return ServerCommand.ValidationCode.PLACING_INVALID_ITEM_TYPE;
            }

            var worldEntity = ent as WorldEntityStatic;
            var width = worldEntity.getWidth(islandId);
            var height = worldEntity.getHeight(islandId);

            return canMoveItem(0, islandId, gridId, x, y, width, height, flip);
        }

	    public Quest getOrder(int orderId)
	    {
	        return getOrder(getActivePlayer(), orderId);
	    }

        /// <summary>
        /// Returns null when the ID is absent from the player's order map.
        /// </summary>
        public Quest getOrder(PlayerState playerState, int orderId)
	    {
	        Quest order = null;
	        if (playerState.getOrderMap().ContainsKey(orderId))
	        {
	            order = playerState.getOrderMap()[orderId];
	        }

	        return order;
	    }

        public Quest getQuest(int questId)
        {
            return getActivePlayer().getQuest(questId);
        }

        public Quest getAchievement(int achievementId)
        {
            return getActivePlayer().getAchievement(achievementId);
        }

        /// <summary>
        /// Orders are keyed by the instance ID of the entity that carries them.
        /// </summary>
        public Quest getOrder(Entity obj)
	    {
	        return getOrder(getActivePlayer(), obj.getInstanceId());
		}

		public Quest getUIOrder(Entity obj)
		{
			return getOrder(getUIPlayer(), obj.getInstanceId());
		}

        /// <summary>
        /// Checks the saved queue and then the current queue with Equals; a null queue or null
        /// command list is skipped instead of failing.
        /// </summary>
        public bool isCommandInFlight(ServerCommand command)
        {
            if (lastSavedQueue != null && lastSavedQueue.commands() != null)
            {
                foreach (var cmd in lastSavedQueue.commands())
                {
                    if (cmd.Equals(command))
                    {
                        return true;
                    }
                }
            }

            if (currentQueue != null && currentQueue.commands() != null)
            {
                foreach (var cmd in currentQueue.commands())
                {
                    if (cmd.Equals(command))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void internalSetLastViewedMarket(PlayerMarket m)
        {
            lastViewedMarket = m;
        }

        public void internalSetLastViewedPaper(NewsPaper p)
        {
            lastViewedPaper = p;
        }

        public void internalSetLastViewedFriendsList(SortedDictionary<string, Friend> f)
        {
            lastViewedFriendsList = f;
        }

        public void internalSetLastViewedMailList(Mailbox m)
        {
            lastViewedMailList = m;
        }

        /// <summary>
        /// The four boards are replaced together, so a caller cannot update only one of them.
        /// </summary>
        public void internalSetLastViewedLeaderboards(LeaderboardData shipping, LeaderboardData assist, LeaderboardData monthlyShipping, LeaderboardData monthlyAssist)
        {
            lastViewedShippingLeaderboard = shipping;
            lastViewedAssistLeaderboard = assist;
            lastViewedMonthlyShippingLeaderboard = monthlyShipping;
            lastViewedMonthlyAssistLeaderboard = monthlyAssist;
        }

        public void internalSetLastLeaderboardRefresh(ServerTime when)
        {
            lastLeaderboardRefresh = when;
        }

        public NewsPaper getLastViewedPaper()
        {
            return lastViewedPaper;
        }

        public LeaderboardData getLastViewedShippingLeaderboard()
        {
            return lastViewedShippingLeaderboard;
        }

        public LeaderboardData getLastViewedAssistLeaderboard()
        {
            return lastViewedAssistLeaderboard;
        }

        public LeaderboardData getLastViewedMonthlyShippingLeaderboard()
        {
            return lastViewedMonthlyShippingLeaderboard;
        }

        public LeaderboardData getLastViewedMonthlyAssistLeaderboard()
        {
            return lastViewedMonthlyAssistLeaderboard;
        }

        public ServerTime getLastLeaderboardRefresh()
        {
            return lastLeaderboardRefresh;
        }

        public void setActivePlayer(PlayerState player)
        {
            activePlayer = player;
        }

        public void setUiPlayer(PlayerState player)
		{
			uiPlayer = player;
		}

		/// <summary>
		/// Sets both roles to the same player and recomputes the frame time from internalNow, so
		/// the new player's cheatTime takes effect immediately.
		/// </summary>
		public void setPlayer(PlayerState player)
		{
		    setActivePlayer(player);
		    setUiPlayer(player);
		    updateFrameTime(internalNow());
		}

		/// <summary>
		/// These getters return null, or 0 for the version, while no coupon list is loaded, so
		/// callers must handle that.
		/// </summary>
		public SortedDictionary<int, Offer> getCoupons()
		{
			if(couponList == null){
				return null;
			}
			return couponList.getCoupons();
		}

		public SortedDictionary<int, TimeStampStatic> getTimeStamps()
		{
			if (couponList == null) {
				return null;
			}
			return couponList.getTimeStamps();
		}

		public SortedDictionary<int, TokenStatic> getTokens()
		{
			if (couponList == null) {
				return null;
			}
			return couponList.getTokens();
		}
		
		public int getCouponsVersionId()
		{
			if(couponList == null){
				return 0;
			}
			return couponList.getCouponsVersionId();
		}

		/// <summary>
		/// Returns 0 when no master text has been loaded.
		/// </summary>
		public int getQUANEROTimestamp()
		{
			if (serverQUANERO == null)
			{
				return 0;
			}

			return serverQUANERO.getTimestamp();
		}
		

		public void setCoupons(int newCouponVersionId, SortedDictionary<int, Offer> coupons)
		{
			couponList.setCoupons(newCouponVersionId, coupons);
		}
		public void addCoupon(int newCouponVersionId, Offer coupon)
		{
			couponList.addCoupon(newCouponVersionId, coupon);
		}

		public void removeCoupon(int couponId)
		{
			couponList.removeCoupon(couponId);
		}

		private bool offerValid(ServerCommand command, Offer offer)
		{
			return offer.applies(command);
		}

		/// <summary>
		/// A lazy iterator: it walks the coupons in key order and yields each enabled coupon that
		/// applies to the command. Nothing runs until the result is enumerated.
		/// </summary>
		private IEnumerable<Offer> findOffers(ServerCommand command)
		{
			var coupons = getCoupons();
			if( coupons != null )
			{
				foreach (var  offerIndex in coupons)
				{
					if (offerIndex.Value.isDisabled())
					{
						continue;
					}
					if (offerValid(command, offerIndex.Value ))
					{
						yield return offerIndex.Value;
					}
				}
			}

		}

		/// <summary>
		/// Starts from the default offer and skips manual-only and default coupons. Once validTime
		/// is valid, a candidate needs a valid end time and a positive elapsedSeconds against the
		/// current best's end time. With preferTokens, a token offer always replaces a non-token
		/// best and a non-token offer never replaces a token best. The last offer accepted is
		/// returned.
		/// </summary>
		public Offer findBestOffer(ServerCommand command, bool preferTokens = false)
		{
			var bestOffer = getStaticData().getPlayerStaticState().getDefaultOffer();
			var validTime = new ServerTime();

		    foreach (var offer in findOffers(command))
			{
				if (offer.isManualOnly() || offer.isDefaultOffer())
				{
					continue;
				}
				if (preferTokens && offer.getRepresentativeEntity() != null && bestOffer.getRepresentativeEntity() == null)
				{
					// a token offer always wins over a best offer without a token
				}
				else
				{
					if (validTime.isValid())
					{
						if (!offer.PersonalValidTime.endTime().isValid())
						{
							continue;
						}

						if (offer.PersonalValidTime.endTime().elapsedSeconds(validTime) <= 0)
						{
							continue;
						}
					}

					if (preferTokens && offer.getRepresentativeEntity() == null && bestOffer.getRepresentativeEntity() != null)
					{
						continue;
					}
				}

				bestOffer = offer;
				validTime = offer.PersonalValidTime.endTime();
			}

			return bestOffer;
		}

	    /// <summary>
	    /// Each offer is scored by applying it to 100; an offer that doubles gold scores 200 for
	    /// GOLD_MULTIPLIER, and an unlisted coupon type scores 0. Manual-only offers are not
	    /// skipped here, unlike in findBestOffer.
	    /// </summary>
	    public Offer findStrongestOffer(ServerCommand command, Offer.CouponType couponType, bool preferTokens = false)
	    {
	        var bestOffer = getStaticData().getPlayerStaticState().getDefaultOffer();
	        var validTime = new ServerTime();
	        var bestModifier = 100;

            foreach (var offer in findOffers(command))
            {
	            if (offer.isDefaultOffer())
	            {
	                continue;
	            }

	            int offerModifier = 0;
	            if (couponType == Offer.CouponType.DIAMOND_MULTIPLIER)
	            {
	                offerModifier = offer.applyModDiamondUp(100);
	            }
	            else if (couponType == Offer.CouponType.GOLD_MULTIPLIER)
	            {
	                offerModifier = offer.applyModGoldUp(100);
	            }
	            else if (couponType == Offer.CouponType.XP_MULTIPLIER)
	            {
	                offerModifier = (int)offer.applyModXpUp(100);
	            }
	            else if (couponType == Offer.CouponType.TIME_MULTIPLIER)
	            {
	                offerModifier = offer.applyModTimeUp(100);
	            }

	            // && binds tighter than ||. A token offer beats a non-token best outright when
	            // preferTokens is set; otherwise an offer wins when no time is set yet or its
	            // score beats the best. It never wins if it would put a non-token offer over a
	            // token best while tokens are preferred.
	            if (preferTokens && offer.getRepresentativeEntity() != null && bestOffer.getRepresentativeEntity() == null || ((!validTime.isValid() || offerModifier > bestModifier) && (!preferTokens || offer.getRepresentativeEntity() != null || bestOffer.getRepresentativeEntity() == null)))
                {
                    bestOffer = offer;
                    validTime = offer.PersonalValidTime.endTime();
                    bestModifier = offerModifier;
                }
            }

	        return bestOffer;
	    }

        //static data methods
        public GameStaticState getStaticData()
        {
            return staticData;
        }
		
        // Server methods
        protected virtual void setupServerStateForNewPlayer(PlayerState pstate)
        {
		    // os quests and achievements
		    PlayerState originalActivePlayer = getActivePlayer();

		    setPlayer(pstate);

		    foreach (QuestStatic questStatic in getStaticData().questList())
		    {
		        if (questStatic.hasProperty(1))
		        {
		            questManager.addQuest(pstate, Quest.Create(questStatic));
		        }
		    }

		    foreach (var questStatic in getStaticData().achievementList())
		    {
		        if (questStatic.hasProperty(1))
		        {
		            questManager.addQuest(pstate, Quest.Create(questStatic), true);
		        }
		    }

		    foreach (var id in getStaticData().getPlayerStaticState().StartingIslands)
		    {
		        var island = pstate.getIslandByID(id.Id);

		        foreach (var g in id.Object.Grids)
		        {
		            if (g.UnlockAtLevel <= 1 || getClientVersion() < 5501)
		            {
		                pstate.addGridPopulated(id.Id, g.gridId, getTime());
		            }
		        }
		    }

			pstate.setTokenBox(new TokenBox());

		    setPlayer(originalActivePlayer);
		}

        /// <summary>
        /// Each static grid entity is built with the player's RNG and a fresh instance ID, scaled,
        /// and given its starting level unless that is 0, then placed. A boat gets its first order,
        /// a crystal spawner gets its timer data written, and a monster gets quest orders that are
        /// registered at once.
        /// </summary>
        public void createInitialGrid(PlayerState pstate, IslandBase island, IslandStatic islandstatic, GridStatic gridstatic, ServerTime when)
		{
			foreach (var obj in gridstatic.entities)
			{
			    var ent = createEntityInstanceFromStatic<WorldEntity>(obj.entity.grossGetObject(), pstate.getMyGlobalRNG(), pstate.generateInstanceId());

			    ent.setScaleX(obj.scaleX);
			    ent.setScaleY(obj.scaleY);

				if ( obj.startingLevel != 0 ) {
					ent.setLevel ( obj.startingLevel );
				}

			    island.addInstanceItemAtPosition(ent, islandstatic.getDatabaseID(), gridstatic.gridId, obj.x, obj.y, obj.flip);

			    if (ent.getStaticData().getType() == EntityType.STRUCTURE)
			    {
			        Structure structure = ent as Structure;
			        if (isBoat(structure))
			        {
			            questManager.boatOrderIsReady(pstate, structure, when);
			        }
			        else if ( isCrystalSpawner(structure) )
			        {
			            resultsCrystalSpawner(structure, pstate, when);
			        }
			    }
			    else if (ent.getStaticData().getType() == EntityType.MONSTER)
			    {
			        Monster monster = ent as Monster;
			        var newQuests = questManager.createQuestOrder(pstate, monster, monster.getIslandDatabaseID());
			        registerDynamicQuests(pstate, newQuests);
			    }
			}
		}

		public void createInitialGrid(IslandBase island, IslandStatic islandstatic, GridStatic gridstatic, ServerTime when)
		{
			createInitialGrid(getActivePlayer(), island, islandstatic, gridstatic, when);
		}

		/// <summary>
		/// Each dictionary key is passed through as the dynamic order's ID.
		/// </summary>
		public void registerDynamicQuests(PlayerStateBase playerState, SortedDictionary<int, Quest> quests)
		{
			foreach (var pair in quests)
			{
				questManager.addDynamicOrder(playerState, pair.Value, pair.Key);
			}
		}

		/// <summary>
		/// Both queues are cleared first, so a missing key leaves that queue null. Session fields
		/// are read from the nested "state" object, and the snapshot from playerData next to it.
		/// </summary>
		protected virtual void fromJson(int dataFormat, JsonObject json)
		{
			lastSavedQueue = null;
			currentQueue = null;

			if (json != null)
			{
				var gameState = json.getJsonObject("state");
				currentSessionId = gameState.getString(CURRENT_SESSION_ID_KEY);
					currentSessionIndex = gameState.getInt(CURRENT_SESSION_INDEX_KEY);
				currentSequenceIndex = gameState.getInt(CURRENT_SEQUENCE_INDEX_KEY);

				// since the save snapshot is a simple load, there is no backwards compat
                lastSaveSnapshot = new PlayerState(dataFormat, json.getJsonObject(PLAYER_DATA_KEY));

			    if (gameState.containsKey(SAVED_QUEUE_KEY))
			    {
			        var queueObj = gameState.getJsonObject(SAVED_QUEUE_KEY);

			        lastSavedQueue = new ServerCommandQueue(queueObj);
			    }

			    if (gameState.containsKey(CURRENT_QUEUE_KEY))
			    {
			        var queueObj = gameState.getJsonObject(CURRENT_QUEUE_KEY);

			        currentQueue = new ServerCommandQueue(queueObj);
			    }
			}
            else
            {
                // No JSON means a new player: a blank snapshot gets starter quests, achievements
                // and grids, plus an empty current queue.
                lastSaveSnapshot = new PlayerState();
                // new player
                // os quests and achievements
                setupServerStateForNewPlayer(lastSaveSnapshot);

				currentQueue = startNextQueue();
            }
			
			// The snapshot is validated before copying, so the live player inherits any
			// achievement fixes.
			validateAchievements(lastSaveSnapshot);

			// the actual state of the game. start off with a complete deep copy of the snapshot
			setPlayer(lastSaveSnapshot.deepCopy());

				// Replaying the saved queue and then the current queue rebuilds the live state as
				// snapshot plus unsaved commands, in that order. The snapshot itself is not
				// touched.
				if (lastSavedQueue != null)
				{
						processCommandQueue(lastSavedQueue);
				}

				if (currentQueue != null)
				{
						processCommandQueue(currentQueue);
				}
				else {
					currentQueue = startNextQueue();
				}

		}

		/// <summary>
		/// Both overloads set a new baseline and discard every pending command, saved or current.
		/// </summary>
		protected void resetPlayerState(int dataFormat, JsonObject json)
		{
				lastSaveSnapshot = new PlayerState (dataFormat, json);
				setPlayer(lastSaveSnapshot.deepCopy());
				lastSavedQueue = null;
				currentQueue = startNextQueue ();
		}

		protected void resetPlayerState(PlayerState stateData)
		{
				lastSaveSnapshot = stateData;
				setPlayer(lastSaveSnapshot.deepCopy());
				lastSavedQueue = null;
				currentQueue = startNextQueue ();
		}

		/// <summary>
		/// Swaps only the active player, leaving the UI player alone, and restores it at the end.
		/// Returns true if any quest was added, marked collected or removed.
		/// </summary>
		public bool validateQuests(PlayerState pState, ServerTime when)
		{
			GameStaticState originalStaticData = getStaticData();
			PlayerState originalActivePlayer = getActivePlayer();

			setActivePlayer(pState);
		    staticData = originalStaticData;

			bool didWork = false;

			var newQuests = new List<QuestStatic>();
			var questsToRemove = new List<Quest>();

            List<PlayerStateStaticBase.ObsoleteQuestMap> obsoleteQuests = GameServerState.Instance.getStaticData().getPlayerStaticState().getObsoleteQuests();

			foreach (var questStatic in getStaticData().questList())
			{
				// From static data version 10632, obsolete quests are handled here and never
				// added. If one is collected, its mapped replacements are marked collected without
				// rewards and any active copies are dropped; if one is merely active or completed,
				// its active copies are removed.
				if (GameServerState.Instance.getStaticDataVersion() >= 10632 && questStatic.isObsolete == true) {
					// if quest is complete add in the new ones
					if (questManager.isQuestCollected(pState, questStatic)) {
						var newQuestList = new List<int> ();

                        // go through our new quests to see if we can replace
                        for ( var mapIndex = 0; mapIndex < obsoleteQuests.Count; mapIndex++ ) {
                            // The loop does not break, so if several mappings name the same
                            // obsolete quest, the last one wins.
                            if ( questStatic.getDatabaseID() == obsoleteQuests[mapIndex].obsolete ) {
                                newQuestList = obsoleteQuests[mapIndex].autoCompleteNew;
							}
						}

                        // don't award XP!
                        // just mark the collected quests
                        // and add new quests
                        for ( var obsoleteListIndex = 0; obsoleteListIndex < newQuestList.Count; obsoleteListIndex++ ) {
							var staticQuest = getStaticData().quest(newQuestList[obsoleteListIndex]);
							if (staticQuest != null) {
								if (!pState.getCollectedQuests().Contains (staticQuest.getDatabaseID ())) {
									pState.getCollectedQuests ().Add (staticQuest.getDatabaseID ());

									if (newQuests.Contains (staticQuest)) {
										newQuests.Remove (staticQuest);
									}

                                    foreach ( var quest in pState.getActiveQuests()) {
                                        if ( quest.getStaticQuest().getDatabaseID() == staticQuest.getDatabaseID()) {
											questsToRemove.Add (quest);
										}
									}
									didWork = true;
								}
							}
						}
					} else if (questManager.isQuestActiveOrCompleted (pState, questStatic.getDatabaseID ())) {
						// if quest is active remove it
                        foreach ( var quest in pState.getActiveQuests()) {
                            if ( quest.getStaticQuest().getDatabaseID() == questStatic.getDatabaseID()) {
								questsToRemove.Add (quest);
							}
						}
					}
					continue;
				}
				// Property-1 quests are added when neither collected nor already active. Active
				// quests with no static data are queued for removal along the way.
				if (questStatic.hasProperty(1))
				{
					// this quest has a star override, therefore it belongs in the main quest box
					if (getQuestManager().isQuestCollected(pState, questStatic))
					{ 
						continue;
					}


					// make sure i don't already have this quest.
					bool foundActiveQuest = false;
                    foreach (var quest in pState.getActiveQuests())
					{
						if (quest.getStaticQuest() == null)
						{
							questsToRemove.Add(quest);
							continue;
						}
						if (questStatic.getDatabaseID() == quest.getStaticQuest().getDatabaseID())
						{
							foundActiveQuest = true;
							break;
						}
					}
					if (foundActiveQuest)
					{
						continue;
					}

					questManager.addQuest(pState, Quest.Create(questStatic));
					didWork = true;
				}
				// For each collected quest, every follow-up in next that is neither collected nor
				// active is queued once in newQuests.
				if (pState.getCollectedQuests().Contains(questStatic.getDatabaseID()))
				{
                    for ( int i = 0; i < questStatic.next.Length; i++)                
                    { 
                        if (!pState.getCollectedQuests().Contains(questStatic.next[i].getDatabaseID()))
                        {
                            // check to see if one of our active quests has this id. if so, we don't want to add a new quest.
                            bool foundNext = false;
                            foreach (var quest in pState.getActiveQuests())
                            {
                                if (quest.getStaticQuest() == null)
                                {
                                    questsToRemove.Add(quest);
                                    continue;
                                }
                                if (questStatic.next[i].getDatabaseID() == quest.getStaticQuest().getDatabaseID())
                                {
                                    foundNext = true;
                                    break;
                                }
                            }

                            if (foundNext)
                            {
                                // we already have this one. no need to add it.
                                continue;
                            }

                            if (newQuests.Contains(questStatic.next[i]) == false)
                            {
                                newQuests.Add(questStatic.next[i]);
                            }
                        }                
                    }
				}
			}

			// Also drops active quests whose static data is gone, or whose non-negative ID no
			// longer exists in the current static data.
			foreach (var quest in pState.getActiveQuests())
			{
			    if (quest.getStaticQuest() == null || (quest.getStaticQuest().getDatabaseID() >= 0 && getStaticData().quest(quest.getStaticQuest().getDatabaseID()) == null))
			    {
			        questsToRemove.Add(quest);
			    }
			}


			var activeQuests = pState.getActiveQuests();
            // Removals are applied before additions, so a quest removed above and queued again is
            // re-created fresh.
            foreach (var quest in questsToRemove)
			{
				Debug.LogWarningFormat("Remove dead quest ({0}): {1}", getStaticDataVersion(), quest.getStaticQuest() != null ? quest.getStaticQuest().getDatabaseID() : 0);
				activeQuests.Remove(quest);
				didWork = true;
			}

			for (var i = 0; i < newQuests.Count; i++)
			{
				Debug.LogWarningFormat("Adding new quest ({0}): {1}", getStaticDataVersion(), newQuests[i].getDatabaseID());
				questManager.addQuest(pState, Quest.Create(newQuests[i]));
				didWork = true;
			}

            // Owned-structure progress is refreshed only when something changed and the static
            // data version is at least 10506.
            if (didWork && GameServerState.Instance.getStaticDataVersion() >= 10506)
            {
                questManager.updateOwnedStructures(pState, null, when);
            }

		    setActivePlayer(originalActivePlayer);
			staticData = originalStaticData;
			return didWork;
		}

		/// <summary>
		/// Swaps the active player like validateQuests does. Returns true only if an achievement
		/// was removed or added, in which case retroactive achievements are recomputed.
		/// </summary>
		public bool validateAchievements(PlayerState pState)
		{
			GameStaticState originalStaticData = getStaticData();
			PlayerState originalActivePlayer = getActivePlayer();

			setActivePlayer(pState);
		    staticData = originalStaticData;


		    bool foundAchievement = false;
			foreach (var questStatic in getStaticData().achievementList())
			{
				if (getQuestManager().isQuestCollected(pState, questStatic))
				{
					foundAchievement = true;
					// we've already validated this player's achievements 
					break;
				}
			}

		    // The cleanup runs only when the player has active achievements and the static data
		    // version is above 7056. It removes entries with no static data or whose ID is missing
		    // from the current achievement list.
		    bool didWork = !(pState.getActiveAchievements().Count == 0);
		    bool nukedNull = false;
			if (didWork && getStaticDataVersion() > 7056)
			{
				var removeQuest = new List<Quest> ();
			    foreach (var quest in pState.getActiveAchievements())
			    {
					if (quest.getStaticQuest() == null) {
						removeQuest.Add (quest);
						GameServerState.debugPrintWarningCommand ("NULL Achievement Nuker: {0} ({1})", pState.getUserGameId(), getStaticDataVersion());
					} else if(getStaticData().achievement(quest.getStaticQuest().getDatabaseID()) == null){
						removeQuest.Add (quest);
						GameServerState.debugPrintWarningCommand ("Achievement Nuker: {0} => {1} ({2})", quest.getStaticQuest().getDatabaseID(), pState.getUserGameId(), getStaticDataVersion());
					}
				}

				var questList = pState.getActiveAchievements();
			    foreach (var quest in removeQuest)
			    {
					questList.Remove (quest);
					nukedNull = true;
				}
				if (questList.Count == 0) {
					didWork = false;
				}
			}

		    // Adds every property-1 achievement the player has neither active nor completed, and
		    // flags the change for the retroactive update.
		    foreach (var questStatic in getStaticData().achievementList())
		    {
		        if (questStatic.hasProperty(1))
		        {
		            if (!questManager.isAchievementActiveOrCompleted(pState, questStatic.getDatabaseID()))
		            {
		                Debug.LogWarningFormat("Adding new achievement ({0}): {1}", getStaticDataVersion(), questStatic.getDatabaseID());
		                questManager.addQuest(pState, Quest.Create(questStatic), true);
		                nukedNull = true;
		            }
		        }
		    }

		    if (nukedNull)
			{
				questManager.updateRetroactiveAchievements(pState);
			}

		    setActivePlayer(originalActivePlayer);
			staticData = originalStaticData;

			if (nukedNull)
			{
				GameServerState.debugPrintWarningCommand("Have to reset achievements: {0} ({1})", pState.getInfo().getUserGameId(), getStaticDataVersion());
			}

			return nukedNull;
		}

		/// <summary>
		/// Serializes the saved snapshot, not the live player, so queued commands that have not
		/// been saved are not included.
		/// </summary>
		protected JsonObject expectedServerState()
		{
			return lastSaveSnapshot.toJson();
		}

		protected JsonObject toJson()
		{
			return toJsonBuilder().build();
		}

		/// <summary>
		/// The current queue is written only when non-empty, while the saved queue is written
		/// whenever it is non-null. Version numbers come from the abstract getters.
		/// </summary>
		protected virtual JsonObjectBuilder toJsonBuilder()
		{
			var gameState = JsonFactory.createObjectBuilder();
			gameState.add(CURRENT_SESSION_ID_KEY, currentSessionId);
			gameState.add(CURRENT_SESSION_INDEX_KEY, currentSessionIndex);
			gameState.add(CURRENT_SEQUENCE_INDEX_KEY, currentSequenceIndex);

			if (currentQueue != null && !currentQueue.isEmpty())
			{
				gameState.add(CURRENT_QUEUE_KEY, currentQueue.toJson());
			}

			// note: in the backend prototype, this is failing default inclusive behavior if empty
			if (lastSavedQueue != null)
			{
				gameState.add(SAVED_QUEUE_KEY, lastSavedQueue.toJson());
			}

			gameState.add(STATIC_DATA_VERSION_KEY, getStaticDataVersion());
			gameState.add(DATA_FORMAT_VERSION_KEY, getDataFormatVersion());
			gameState.add(CLIENT_VERSION_KEY, getClientVersion());

			return gameState;
		}

        /// <summary>
        /// Always a new, empty queue; callers decide where to store it.
        /// </summary>
        protected ServerCommandQueue startNextQueue()
		{
			var nextQueue = new ServerCommandQueue();
			return nextQueue;
		}

		/// <summary>
		/// Resets the sequence to 0 and nulls currentQueue. The returned queue is not stored, so
		/// the caller must assign it.
		/// </summary>
		public ServerCommandQueue startNextSession(string sessionId, int sessionIndex)
		{
			currentSessionId = sessionId;
			currentSessionIndex = sessionIndex;
			currentSequenceIndex = 0;
            currentQueue = null;

			return startNextQueue();
    	}

	    /// <summary>
	    /// The XP needed is looked up in the XP table at the player's current level.
	    /// </summary>
	    public int xpToLevel()
	    {
	        return staticData.getPlayerStaticState().getXpTable().tableInt(getActivePlayer().getLevel());
        }

        /// <summary>
        /// Loops so that one large XP gain can cross several levels. Example: at level 3 with 260
        /// XP, needing 100 then 150, the player ends at level 5 with 10 XP. Each step fires a level
        /// event, a piggybank update and a metric; at max level the leftover XP is zeroed.
        /// </summary>
        public virtual void checkPlayerLevel()
        {
            var xp = getActivePlayer().getInventory().internalFindItem(XPID());

            while (xp.getCount() >= xpToLevel())
            {
                if (getActivePlayer().getLevel() >= maxPlayerLevel())
                {
                    break;
                }

                xp.internalAddCount(-xpToLevel());

                // The level is stored as a byte, so it is cast after the increment.
                getActivePlayer().internalSetLevel((byte)(getActivePlayer().getLevel() + 1));
                questManager.triggerEvent(getActivePlayer(), GameServerState.Instance.getTime() , new QuestEvent(QuestEventName.PLAYER_LEVEL, getActivePlayer().getLevel()));

                // Check if I need to add diamonds to the piggybank
                getActivePlayer().addPiggybank(PlayerStateStaticBase.CommandXPEnum.LEVEL_UP, getActivePlayer().getLevel());
    
			    GameServerState.SendMetricEvent("level_up", "level", getActivePlayer().getLevel().ToString());

            }

            if (getActivePlayer().getLevel() >= maxPlayerLevel())
            {
                xp.internalSetCount(0);
            }
        }

        /// <summary>
        /// Returns the first recipe with no requirements whose first reward is the breeding result;
        /// every recipe checked needs at least one reward.
        /// </summary>
        public RecipeStatic findFertilizeRecipe(RecipeBookStatic book, int breedingResult)
		{
            foreach ( var i in book.getRecipes() )
            {
				if (i.Object.getRequirements().Count == 0 && i.Object.getRewards()[0].getDatabaseID() == breedingResult)
                {
                    return i.Object;
                }
            }
            return null;
		}

		/// <summary>
		/// Matches on the first reward only, and the first recipe in book order wins.
		/// </summary>
		private RecipeStatic findRecipe(RecipeBookStatic book, int resultId)
		{
            foreach ( var i in book.getRecipes() )
            {
				if (i.Object.getRewards()[0].getDatabaseID() == resultId)
                {
                    return i.Object;
                }
            }
            return null;
		}

		/// <summary>
		/// A rewardable recipe stays locked until the player's inventory holds at least one item
		/// with the recipe's own database ID.
		/// </summary>
		public bool recipeLocked(RecipeStatic recipe)
		{
            return recipe.getRewardable() && getActivePlayer().getInventory().count(recipe.getDatabaseID()) == 0;
		}

		public RecipeStatic findMonsterRecipe(int monsterId)
		{
			return findRecipe(staticData.getPlayerStaticState().getHatchery().getRecipeBook(), monsterId);
		}

		/// <summary>
		/// Commands run in queue order, null entries are skipped, and there is one metric per
		/// processed command.
		/// </summary>
		protected virtual List<MetricsData> processCommandQueue(ServerCommandQueueBase commandQueue)
		{
			var metrics = new List<MetricsData>();

			foreach (var cmd in commandQueue.commands())
			{
				if (cmd != null)
				{
					var commandMetrics = processGameCommand(cmd);

					metrics.Add(commandMetrics);
				}
			}

			return metrics;
		}

		protected virtual List<MetricsData> processCommandQueueResponse(ServerCommandQueue commandQueue)
		{
			return processCommandQueue(commandQueue);
		}

		/// <summary>
		/// Commands that are not responses move lastBatch forward to their When time. An older
		/// command is logged with the gap in seconds, and lastBatch stays where it was.
		/// </summary>
		protected MetricsData processGameCommand(ServerCommand command)
		{
			// update when commands were executed
			if (!(command is ServerCommandResponse))
			{
				if (command.When.getLong() >= getActivePlayer().getInfo().getLastBatch())
				{
					getActivePlayer().getInfo().setLastBatch(command.When.getLong());
				}
				else
				{
					GameServerState.debugPrintWarningCommand("out of order commands: {0}: {1} seconds", command.commandName(), (getActivePlayer().getInfo().getLastBatch() - command.When.getLong()) / 1000f);
				}
			}

			// The subclass runs the command first; the offer's item is charged and the level
			// checked afterwards.
			var metric = processGameCommandInternal(command);

            Offer offer = command.offer;

			// Unless the command type is 502, an offer with a representative entity costs one of
			// that item. A token with maxCount of 0 or less costs none. command.offer must be
			// non-null here.
			if (command.commandType() != 502 && offer.getRepresentativeEntity() != null)
			{
				int representativeItemCount = 1;

				if (offer.getRepresentativeEntity() is TokenStatic && (offer.getRepresentativeEntity() as TokenStatic).maxCount <= 0)
				{
					representativeItemCount = 0;
				}

				getActivePlayer().removeItem(PlayerStateBase.InventoryType.Default, new InventoryEntity(offer.getRepresentativeEntity().getDatabaseID(), representativeItemCount));
			}

			// The level check runs after every command, so metrics record the level reached.
			checkPlayerLevel();
			metric.setPlayerLevelAfter(getActivePlayer().getLevel());
            return metric;
        }

        /// <summary>
        /// Only structures draw a value from rng. The cast to T throws InvalidCastException if T
        /// does not match the built type, for example asking for Monster from a structure static.
        /// </summary>
        public static T createEntityInstanceFromStatic<T>(EntityStatic entityStatic, RNG rng, int instanceID) where T:WorldEntity
	    {
	        WorldEntity ent = null;
	        switch (entityStatic.getType())
	        {
	            case EntityType.MONSTER:
	                ent = new Monster(entityStatic.getDatabaseID(), instanceID);
	                break;
	            case EntityType.STRUCTURE:
	                ent = new Structure(entityStatic.getDatabaseID(), instanceID, rng.rand());
	                break;
	            case EntityType.DECORATION:
	                ent = new Decoration(entityStatic.getDatabaseID(), instanceID);
	                break;
	            default:
	                ent = new WorldEntity(entityStatic.getDatabaseID(), instanceID);
	                break;
	        }

	        return (T)ent;
	    }

		/// <summary>
		/// The player's RNG and a fresh instance ID are used. A new monster gets quest orders and a
		/// recipe-list update; a structure gets its flags, level and crafting slot count set.
		/// </summary>
		public static T improvedCreateEntityInstanceFromStatic<T>(PlayerState player, EntityStatic entityStatic, int flags, int level, int slots) where T:WorldEntity {
			WorldEntity ent = null;
			RNG rng = player.getMyGlobalRNG ();
			int instanceID = player.generateInstanceId ();
			switch (entityStatic.getType()) {
			case EntityType.MONSTER:
				var newMonster = new Monster (entityStatic.getDatabaseID (), instanceID);
				var newQuests = GameServerState.Instance.getQuestManager().createQuestOrder((PlayerStateBase)player, newMonster, newMonster.getIslandDatabaseID());
				GameServerState.Instance.registerDynamicQuests((PlayerStateBase)player, newQuests);
				player.updateRecipeList(newMonster.getEntityDatabaseID());
				ent = newMonster;
				break;
			case EntityType.STRUCTURE:
				var structure = new Structure (entityStatic.getDatabaseID (), instanceID, rng.rand ());
				structure.setFlags(flags);
				structure.setLevel(level);
				structure.craftingQueue.internalSetSlotCount(slots);
				ent = structure;
				break;
			case EntityType.DECORATION:
				ent = new Decoration (entityStatic.getDatabaseID (), instanceID);
				break;
			default:
				ent = new WorldEntity (entityStatic.getDatabaseID (), instanceID);
				break;
			}

			return (T)ent;
		}

		/// <summary>
		/// Needs two requirements of count 1 that match the pair in either order. The loop does not
		/// stop at a match, so the last matching recipe is returned.
		/// </summary>
		public RecipeStatic findWhirlPool(Structure structure, EntityStatic ent1, EntityStatic ent2)
		{
			RecipeStatic matchingRecipe = null;           

            if (structure.getStaticData() is StructureStatic)
            {
                foreach (var recipeStaticDbRef in (structure.getStaticData() as StructureStatic).getRecipeBook().getRecipes())
                {
                    var recipe = recipeStaticDbRef.Object;
					if (recipe.getRequirements().Count == 2)
					{
						if (recipe.getRequirements()[0].getCount() == 1 && recipe.getRequirements()[1].getCount() == 1)
						{
							if (recipe.getRequirements()[0].getDatabaseID() == ent1.getDatabaseID() && 
								recipe.getRequirements()[1].getDatabaseID() == ent2.getDatabaseID())
							{
								matchingRecipe = recipe;
							}
							else if (recipe.getRequirements()[0].getDatabaseID() == ent2.getDatabaseID() && 
								recipe.getRequirements()[1].getDatabaseID() == ent1.getDatabaseID())
							{
								matchingRecipe = recipe;
							}
						}
					}
				}
			}
			return matchingRecipe;
		}

		/// <summary>
		/// The gene count is 0 unless the entity is a Monster. The last recipe whose first
		/// requirement count equals that gene count wins, so every recipe must have at least one
		/// requirement.
		/// </summary>
		public RecipeStatic findCaveRecipe(Structure structure, Entity monster)
		{
			int numGenes = 0;
			if (monster is Monster)
			{
				numGenes += (monster.getStaticData() as MonsterStatic).getGenes().Count;
			}

			RecipeStatic matchingRecipe = null;
			if (structure.getStaticData() is StructureStatic)
			{
				foreach (var recipeStaticDbRef in (structure.getStaticData() as StructureStatic).getRecipeBook().getRecipes())
				{
					var recipe = recipeStaticDbRef.Object;
					if (recipe.getRequirements()[0].getCount() == numGenes)
					{
						matchingRecipe = recipe;
					}
				}
			}
			return matchingRecipe;
		}

        public int maxPlayerLevel()
        {
            return getStaticData().getPlayerStaticState().maxPlayerLevel;
        }

        public int maxMonsterLevel()
        {
            return getStaticData().getPlayerStaticState().maxMonsterLevel;
        }

        /// <summary>
        /// A mutable static flag that defaults to true; it is not read in this class.
        /// </summary>
        public static bool isForFrontEnd = true;

        public virtual void signOut()
        {
        }

		public int startingMarketSlots()
		{
			return getStaticData().getPlayerStaticState().marketStartingSlots;
		}

		public int maxMarketSlots()
		{
			return getStaticData().getPlayerStaticState().marketMaxSlots;
		}

		/// <summary>
		/// The subclass supplies these versions, which toJsonBuilder writes out and the validation
		/// routines compare against thresholds.
		/// </summary>
		public abstract int getClientVersion();
        public abstract int getDataFormatVersion();
        public abstract int getStaticDataVersion();
        public abstract Offer getCoupon(int couponId);
        public virtual string getPlatform()
        {
            return null;
        }

        /// <summary>
        /// processGameCommand calls this once per command and then sets the player level on the
        /// result, so it must return a non-null metric.
        /// </summary>
        protected abstract MetricsData processGameCommandInternal(ServerCommand command);
    }
}
