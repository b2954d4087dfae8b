using System;
using System.Collections.Generic;
using UnityEngine;
using javax.json;
using Sirenix.OdinInspector;
using UnityCommon.Util;

namespace Game.Shared
{
	public class PlayerStateStaticBase : ScriptableObject
	{
		protected const string GOLD_ID_KEY = "gold";
		protected const string DIAMOND_ID_KEY = "diamond";
		protected const string ADCOIN_ID_KEY = "adCoin";
		protected const string XP_ID_KEY = "xp";
		protected const string UPGRADE_ID_KEY = "upgrade";
		protected const string DESTROY_ID_KEY = "destroy";
		protected const string CAVE_ID_KEY = "cave";
		protected const string TELEPORTER_ID_KEY = "teleporter";
		protected const string WHIRLPOOL_ID_KEY = "whirlPool";
		protected const string CASTLE_ID_KEY = "castle";
		protected const string CASTLE_BEDS_KEY = "castleBeds";
		protected const string HOTEL_ID_KEY = "hotel";
		protected const string HOTEL_BEDS_KEY = "hotelBeds";
		protected const string VAULT_ID_KEY = "vault";
		protected const string VAULT_LIMIT_KEY = "vaultLimit";
		protected const string BOAT_ID_KEY = "boat";
		protected const string MONSTER_COINS_XPTABLE_KEY = "monsterCoins";
		protected const string DIAMOND_ITEM_XPTABLE_KEY = "diamondItemPrice";
		protected const string STRUCTURE_UPGRADE_LEVEL_COUNTS_XPTABLE_KEY = "structureUpgrade_levelCounts";
		protected const string STRUCTURE_UPGRADE_VALUE_COUNTS_XPTABLE_KEY = "structureUpgrade_valueCounts";
		protected const string STRUCTURE_UPGRADE_LEVEL_COST_XPTABLE_KEY = "structureUpgrade_levelCost";
		protected const string PLAYER_XPTABLE_KEY = "xpTable";
		protected const string ORDER_FUZINESS_KEY = "orderFuzz";
		protected const string ORDER_BOAT_DIFFICULTY_KEY = "boatDifficulty";
		protected const string STARTING_INVENTORY_KEY = "startingInv";
		protected const string BREEDING_GROUND_KEY = "breedingGround";
		protected const string BREEDING_LEVEL_KEY = "breedLevel";
		protected const string MARKET_KEY = "market";
		protected const string OFFER_GRACE_SECONDS_KEY = "offerGrace";
		protected const string MAX_FRIENDS_KEY = "maxFriends";
		protected const string MAX_PLAYER_LEVEL_KEY = "maxPlayerLevel";
		protected const string MAX_MONSTER_LEVEL_KEY = "maxMonsterLevel";
		protected const string MAX_MONSTER_ORDER_KEY = "maxMonsterOrder";
		protected const string MAX_STRUCTURE_LEVEL_KEY = "maxStructureLevel";
		protected const string MAX_STRUCTURE_ORDER_KEY = "maxStructureOrder";
		protected const string HATCHERY_KEY = "hatchery";
		protected const string QUEUE_SLOTCOST_KEY = "queueSlotCost";
		protected const string LIMBO_ISLAND_KEY = "limboIsland";
		protected const string CORE_ISLAND_KEY = "coreIsland";
		protected const string ZODIAC_ISLAND_KEY = "zodiacIsland";
		protected const string STARTING_ISLANDS_KEY = "startingIslands";
		protected const string DEFAULT_OFFER_KEY = "defaultOffer";
		protected const string MAX_CRYSTAL_KEY = "maxCrystals";
		protected const string MIN_TIME_PER_CRYSTAL_SPAWN_KEY = "minTimePerCrystalSpawn";
		protected const string MAX_TIME_PER_CRYSTAL_SPAWN_KEY = "maxTimePerCrystalSpawn";
		protected const string CRYSTAL_SPAWNER_KEY = "crystalSpawner";
		protected const string MONSTER_ORDER_TIMER_KEY = "monsterOrderTimer";
		protected const string BOAT_ORDER_TIMER_KEY = "boatOrderTimer";
		protected const string MARKET_STARTING_SLOTS_KEY = "marketStartingSlots";
		protected const string MARKET_MAX_SLOTS_KEY = "marketMaxSlots";
		protected const string MARKET_MODIFY_TIMER_KEY = "marketModifyTimer";
		protected const string MARKET_MIN_PRICE_KEY = "marketMinPrice";
		protected const string MARKET_MAX_PRICE_KEY = "marketMaxPrice";
		protected const string INVENTORY_SELL_KEY = "inventorySell";
		protected const string MARKET_SLOT_COST_KEY = "marketSlotCost";
		protected const string MARKET_DELIST_PERCENT_KEY = "marketDelistPercent";
		protected const string MARKET_PAPER_VALID_DURATION_KEY = "marketPaperValidDuration";
		protected const string ORDER_XP_MULTIPLIER_KEY = "orderXPMultiplier";
		protected const string ORDER_GOLD_MULTIPLIER_KEY = "orderGoldMultiplier";
		protected const string DAILY_QUEST_SLOTS = "dailyQuestSlots";
		protected const string MARKET_MIN_STACK_SIZE = "marketMinStackSize";
		protected const string MARKET_MAX_STACK_SIZE = "marketMaxStackSize";
		protected const string ADCOIN_TIMER_KEY = "adCoinTimer";
		protected const string ADCOIN_LAST_CORRECTION_KEY = "adCoinCorrection";
		protected const string ADCOIN_CLAIMS_KEY = "adCoinClaims";
		protected const string ADCOIN_CREDITS_KEY = "adCoinCredits";
		protected const string SPINNER_STEP_FORWARD_KEY = "spinnerStep";
		protected const string SPINNER_FREE_SPIN_KEY = "spinnerSpin";
		protected const string LAST_TOKEN_COLLECTED_KEY = "lastTokenCollected";
		protected const string FIRST_PURCHASE_TOKEN_KEY = "firstPurchase";
		protected const string STARTER_PACK_TOKEN_KEY = "starterPack";
		protected const string BUNDLE_PACK_TOKEN_KEY = "bundlePack";
		protected const string PIGGYBANK_REFILL_KEY = "piggybankRefill";
		protected const string PIGGYBANK_COIN_KEY = "piggybankCoin";
		protected const string PIGGYBANK_HAMMER_KEY = "piggybankHammer";
		protected const string PIGGYBANK_XP_KEY = "piggybankXP";
		protected const string AIRSHIP_SHIPPING_TICKET_KEY = "airshipShippingTicket";
		protected const string AIRSHIP_SHIPPING_TICKET_MONTHLY_KEY = "airshipShippingTicketMonthly";
		protected const string AIRSHIP_ASSIST_TICKET_KEY = "airshipAssistTicket";
		protected const string AIRSHIP_ASSIST_TICKET_MONTHLY_KEY = "airshipAssistTicketMonthly";
		protected const string AIRSHIP_RECIPE_DOCKING_KEY = "airshipRecipeDocking";
		protected const string AIRSHIP_RECIPE_DEPARTING_KEY = "airshipRecipeDeparting";
		protected const string AIRSHIP_MAX_HELP_REQUESTS_KEY = "maxHelpRequests";
		protected const string AIRSHIP_EXCLUDE_LIST = "airshipExcludeItems";
		protected const string FAVORITE_MONSTER_KEY = "favoriteMonster";
		protected const string OBSOLETE_QUESTS_KEY = "obsoleteQuests";
		protected const string OBSOLETE_ACHIEVEMENTS_KEY = "obsoleteAchivements";

		[Serializable]
		public class CommandToXPtable
		{
			#region exposed members
			[ShowInInspector]
			[CommandChooser]
			public int commandCode = 0;
			public XPTableDbRef xpTable;
			#endregion
		}
		[Serializable]
		protected class CommandXPEnumDictionary : UDictionary<CommandXPEnum, XPTableDbRef> { }

		[ShowInInspector]
		[FoldoutGroup("Player")]
		public List<InventoryEntity> StartingInventory = null;
		[ShowInInspector]
		[FoldoutGroup("Monsters")]
		public int minBreedLevel = 0;
		[ShowInInspector]
		[FoldoutGroup("Player")]
		public int maxFriends = 0;
		[ShowInInspector]
		[FoldoutGroup("Player")]
		public int maxPlayerLevel = 0;
		[ShowInInspector]
		[FoldoutGroup("Monsters")]
		public int maxMonsterLevel = 0;
		[ShowInInspector]
		[FoldoutGroup("Monsters")]
		public int maxMonsterOrder = 0;
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		public int maxStructureLevel = 0;
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		public int maxStructureOrder = 0;
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Islands")]
		[PropertyOrder(-1)]
		public List<IslandStaticDbRef> StartingIslands = new List<IslandStaticDbRef>();
		[ShowInInspector]
		[PropertyOrder(200)]
		public int offerGraceSeconds = 0; // how long can we keep an offer after losing qualification

		[ShowInInspector]
		[FoldoutGroup("Monsters")]
		public int monsterOrderTimer = 0;

		[ShowInInspector]
		[FoldoutGroup("Airship")]
		public int boatOrderTimer = 0;

		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int marketStartingSlots = 0;
		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int marketMaxSlots = 0;
		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int marketSlotCost = 0;

		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int marketModifyTimer = 0;

		[ShowInInspector]
		[FoldoutGroup("Items")]
		public int adCoinTimer = 0;
		[ShowInInspector]
		[FoldoutGroup("Items")]
		public TimeStampStaticDbRef adCoinCorrection = new TimeStampStaticDbRef();

		[ShowInInspector]
		[FoldoutGroup("Airship")]
		public List<EntityStaticDbRef> airshipexcludedItems = new List<EntityStaticDbRef>();

		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int paperValidityDuration = 0;

		[ShowInInspector]
		[FoldoutGroup("Quests")]
		public int dailyQuestSlots = 0;
		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int marketMinStackSize = 0;
		[ShowInInspector]
		[FoldoutGroup("Market")]
		public int marketMaxStackSize = 0;

		[ShowInInspector]
		[FoldoutGroup("Airship")]
		public int airshipMaxHelpRequests = 0;

		[ShowInInspector]
		[FoldoutGroup("Piggybank")]
		public int piggybankRefill = 0;
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Monsters")]
		protected FavoriteMonsterStaticState favoriteMonsterState;

		[SerializeField]
		[HideInInspector]
		public int internalOrderFuziness = 0;
		[SerializeField]
		[HideInInspector]
		public int internalBoatDifficultyFactor = 0;
		[SerializeField]
		[HideInInspector]
		public int internalMarketMinPrice = 0;
		public int internalMarketMaxPrice = 0;
		[SerializeField]
		[HideInInspector]
		public int internalInventorySell = 0;
		[SerializeField]
		[HideInInspector]
		public int internalMarketDelistPercent = 0;
		[SerializeField]
		[HideInInspector]
		public int internalOrderXPMultiplier = 0;
		[SerializeField]
		[HideInInspector]
		public int internalOrderGoldMultiplier = 0;

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Islands")]
		protected IslandStaticDbRef coreIsland = new IslandStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Islands")]
		protected IslandStaticDbRef limboIsland = new IslandStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Islands")]
		protected IslandStaticDbRef zodiacIsland = new IslandStaticDbRef();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected EntityStaticDbRef adCoinClaims = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected EntityStaticDbRef adCoinCredits = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Spinners")]
		protected EntityStaticDbRef spinnerStep = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Spinners")]
		protected EntityStaticDbRef spinnerSpin = new EntityStaticDbRef();

		[ShowInInspector]
		[FoldoutGroup("Tokens")]
		public TimeStampStaticDbRef lastTokenCollected = new TimeStampStaticDbRef();
		[ShowInInspector]
		[FoldoutGroup("Tokens")]
		public TokenStaticDbRef firstPurchaseToken = new TokenStaticDbRef();
		[ShowInInspector]
		[FoldoutGroup("Tokens")]
		public TokenStaticDbRef starterPackToken = new TokenStaticDbRef();
		[ShowInInspector]
		[FoldoutGroup("Tokens")]
		public TokenStaticDbRef bundlePackToken = new TokenStaticDbRef();
		[ShowInInspector]
		[FoldoutGroup("Piggybank")]
		public EntityStaticDbRef piggybankCoin = new EntityStaticDbRef();
		[ShowInInspector]
		[FoldoutGroup("Piggybank")]
		public EntityStaticDbRef piggybankHammer = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Piggybank")]
		protected CommandXPEnumDictionary piggybankXP = new CommandXPEnumDictionary();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected StructureStaticDbRef hatchery = new StructureStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected StructureStaticDbRef breedingGround = new StructureStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected XPTableDbRef queueSlotCost = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Player")]
		protected XPTableDbRef xpTable = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Monsters")]
		protected XPTableDbRef monsterCoinsTable = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected XPTableDbRef diamondItemTable = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected XPTableDbRef structureUpgrade_levelCounts = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected XPTableDbRef structureUpgrade_valueCounts = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected XPTableDbRef structureUpgrade_levelCost = new XPTableDbRef();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Castle")]
		protected EntityStaticDbRef castle = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Castle")]
		protected XPTableDbRef castleBeds = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Castle")]
		protected EntityStaticDbRef hotel = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Castle")]
		protected XPTableDbRef hotelBeds = new XPTableDbRef();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Vault")]
		protected EntityStaticDbRef vault = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Vault")]
		protected XPTableDbRef vaultLimit = new XPTableDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected EntityStaticDbRef coins = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected EntityStaticDbRef diamonds = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected EntityStaticDbRef adcoins = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected EntityStaticDbRef xp = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Items")]
		protected OfferDbRef defaultOffer = new OfferDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected EntityStaticDbRef cave = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected EntityStaticDbRef teleporter = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected EntityStaticDbRef whirlPool = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected EntityStaticDbRef boat = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected EntityStaticDbRef crystalSpawner = new EntityStaticDbRef();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Market")]
		protected EntityStaticDbRef market = new EntityStaticDbRef();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected EntityStaticDbRef airshipShippingTicket = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected EntityStaticDbRef airshipShippingTicketMonthly = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected EntityStaticDbRef airshipAssistTicket = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected EntityStaticDbRef airshipAssistTicketMonthly = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected RecipeStaticDbRef airshipRecipeDocking = new RecipeStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Airship")]
		protected RecipeStaticDbRef airshipRecipeDeparting = new RecipeStaticDbRef();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Quests")]
		protected List<ObsoleteQuestMap> obsoleteQuests = new List<ObsoleteQuestMap>();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Quests")]
		protected List<ObsoleteQuestMap> obsoleteAchievements = new List<ObsoleteQuestMap>();

		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected EntityStaticDbRef structureUpgrade = new EntityStaticDbRef();
		[SerializeField]
		[ShowInInspector]
		[FoldoutGroup("Structures")]
		protected EntityStaticDbRef structureDestroy = new EntityStaticDbRef();

		[Serializable]
		public class ObsoleteQuestMap
		{
			// an outdated questId in order to calculate progress of user
			[ShowInInspector]
			[PropertyOrder(0)]
			[EntityField(typeof(QuestStatic))]
			public int obsolete;

			// all new questIds calculated by our live server at the time
			// user has worked on outdated quest.
			[ShowInInspector]
			[PropertyOrder(1)]
			[EntityField(typeof(QuestStatic))]
			public List<int> autoCompleteNew = new List<int>();
		}

		public PlayerStateStaticBase(int dataFormat, JsonObject json)
			: base()
		{
			coins.Id = json.getInt(GOLD_ID_KEY);
			diamonds.Id = json.getInt(DIAMOND_ID_KEY);
			if (json.containsKey(ADCOIN_ID_KEY))
			{
				adcoins.Id = json.getInt(ADCOIN_ID_KEY);
			}
			else
			{
				adcoins.Id = diamonds.Id;
			}
			xp.Id = json.getInt(XP_ID_KEY);
			structureUpgrade.Id = json.getInt(UPGRADE_ID_KEY);
			structureDestroy.Id = json.getInt(DESTROY_ID_KEY);
			cave.Id = json.getInt(CAVE_ID_KEY);
			if (json.containsKey(TELEPORTER_ID_KEY))
			{
				teleporter.Id = json.getInt(TELEPORTER_ID_KEY);
			}
			else
			{
				teleporter.Id = 353;
			}
			whirlPool.Id = json.getInt(WHIRLPOOL_ID_KEY);
			castle.Id = json.getInt(CASTLE_ID_KEY);
			castleBeds.Id = json.getInt(CASTLE_BEDS_KEY);
			if (json.containsKey(HOTEL_ID_KEY))
			{
				hotel.Id = json.getInt(HOTEL_ID_KEY);
			}
			else
			{
				hotel.Id = castle.Id;
			}
			if (json.containsKey(HOTEL_BEDS_KEY))
			{
				hotelBeds.Id = json.getInt(HOTEL_BEDS_KEY);
			}
			else
			{
				hotelBeds.Id = castleBeds.Id;
			}
			vault.Id = json.getInt(VAULT_ID_KEY);
			vaultLimit.Id = json.getInt(VAULT_LIMIT_KEY);
			boat.Id = json.getInt(BOAT_ID_KEY);
			xpTable.Id = json.getInt(PLAYER_XPTABLE_KEY);
			if (json.containsKey(MONSTER_COINS_XPTABLE_KEY))
			{
				monsterCoinsTable.Id = json.getInt(MONSTER_COINS_XPTABLE_KEY);
			}
			else
			{
				monsterCoinsTable.Id = 645;
			}
			diamondItemTable.Id = json.getInt(DIAMOND_ITEM_XPTABLE_KEY);
			if (json.containsKey(STRUCTURE_UPGRADE_LEVEL_COUNTS_XPTABLE_KEY))
			{
				structureUpgrade_levelCounts.Id = json.getInt(STRUCTURE_UPGRADE_LEVEL_COUNTS_XPTABLE_KEY);
			}
			else
			{
				structureUpgrade_levelCounts.Id = 645;
			}
			if (json.containsKey(STRUCTURE_UPGRADE_VALUE_COUNTS_XPTABLE_KEY))
			{
				structureUpgrade_valueCounts.Id = json.getInt(STRUCTURE_UPGRADE_VALUE_COUNTS_XPTABLE_KEY);
			}
			else
			{
				structureUpgrade_valueCounts.Id = 645;
			}
			if (json.containsKey(STRUCTURE_UPGRADE_LEVEL_COST_XPTABLE_KEY))
			{
				structureUpgrade_levelCost.Id = json.getInt(STRUCTURE_UPGRADE_LEVEL_COST_XPTABLE_KEY);
			}
			else
			{
				structureUpgrade_levelCost.Id = 645;
			}
			defaultOffer.Id = json.getInt(DEFAULT_OFFER_KEY);
			breedingGround.Id = json.getInt(BREEDING_GROUND_KEY);
			if (json.containsKey(MARKET_KEY))
			{
				market.Id = json.getInt(MARKET_KEY);
			}
			else
			{
				market.Id = 427;
			}
			if (json.containsKey(AIRSHIP_SHIPPING_TICKET_KEY))
			{
				airshipShippingTicket.Id = json.getInt(AIRSHIP_SHIPPING_TICKET_KEY);
			}
			else
			{
				airshipShippingTicket.Id = 0;
			}
			if (json.containsKey(AIRSHIP_SHIPPING_TICKET_MONTHLY_KEY))
			{
				airshipShippingTicketMonthly.Id = json.getInt(AIRSHIP_SHIPPING_TICKET_MONTHLY_KEY);
			}
			else
			{
				airshipShippingTicketMonthly.Id = 0;
			}
			if (json.containsKey(AIRSHIP_ASSIST_TICKET_KEY))
			{
				airshipAssistTicket.Id = json.getInt(AIRSHIP_ASSIST_TICKET_KEY);
			}
			else
			{
				airshipAssistTicket.Id = 0;
			}
			if (json.containsKey(AIRSHIP_ASSIST_TICKET_MONTHLY_KEY))
			{
				airshipAssistTicketMonthly.Id = json.getInt(AIRSHIP_ASSIST_TICKET_MONTHLY_KEY);
			}
			else
			{
				airshipAssistTicketMonthly.Id = 0;
			}
			if (json.containsKey(AIRSHIP_RECIPE_DOCKING_KEY))
			{
				airshipRecipeDocking.Id = json.getInt(AIRSHIP_RECIPE_DOCKING_KEY);
			}
			else
			{
				airshipRecipeDocking.Id = 0;
			}
			if (json.containsKey(AIRSHIP_RECIPE_DEPARTING_KEY))
			{
				airshipRecipeDeparting.Id = json.getInt(AIRSHIP_RECIPE_DEPARTING_KEY);
			}
			else
			{
				airshipRecipeDeparting.Id = 0;
			}
			if (json.containsKey(AIRSHIP_MAX_HELP_REQUESTS_KEY))
			{
				airshipMaxHelpRequests = json.getInt(AIRSHIP_MAX_HELP_REQUESTS_KEY);
			}
			else
			{
				airshipMaxHelpRequests = 3;
			}
			minBreedLevel = json.getInt(BREEDING_LEVEL_KEY);
			if (json.containsKey(MAX_FRIENDS_KEY))
			{
				maxFriends = json.getInt(MAX_FRIENDS_KEY);
			}
			else
			{
				maxFriends = 25;
			}
			if (json.containsKey(MAX_PLAYER_LEVEL_KEY))
			{
				maxPlayerLevel = json.getInt(MAX_PLAYER_LEVEL_KEY);
			}
			else
			{
				maxPlayerLevel = 50;
			}
			if (json.containsKey(MAX_MONSTER_LEVEL_KEY))
			{
				maxMonsterLevel = json.getInt(MAX_MONSTER_LEVEL_KEY);
			}
			else
			{
				maxMonsterLevel = 20;
			}
			if (json.containsKey(MAX_MONSTER_ORDER_KEY))
			{
				maxMonsterOrder = json.getInt(MAX_MONSTER_ORDER_KEY);
			}
			else
			{
				maxMonsterOrder = 4;
			}
			if (json.containsKey(MAX_STRUCTURE_LEVEL_KEY))
			{
				maxStructureLevel = json.getInt(MAX_STRUCTURE_LEVEL_KEY);
			}
			else
			{
				maxStructureLevel = 20;
			}
			if (json.containsKey(MAX_STRUCTURE_ORDER_KEY))
			{
				maxStructureOrder = json.getInt(MAX_STRUCTURE_ORDER_KEY);
			}
			else
			{
				maxStructureOrder = 4;
			}
			if (json.containsKey(OFFER_GRACE_SECONDS_KEY))
			{
				offerGraceSeconds = json.getInt(OFFER_GRACE_SECONDS_KEY);
			}
			else
			{
				offerGraceSeconds = 5 * 60;
			}
			if (json.containsKey(MONSTER_ORDER_TIMER_KEY))
			{
				monsterOrderTimer = json.getInt(MONSTER_ORDER_TIMER_KEY);
			}
			else
			{
				monsterOrderTimer = 30 * 60;
			}
			if (json.containsKey(BOAT_ORDER_TIMER_KEY))
			{
				boatOrderTimer = json.getInt(BOAT_ORDER_TIMER_KEY);
			}
			else
			{
				boatOrderTimer = 60 * 60;
			}
			if (json.containsKey(MARKET_STARTING_SLOTS_KEY))
			{
				marketStartingSlots = json.getInt(MARKET_STARTING_SLOTS_KEY);
			}
			else
			{
				marketStartingSlots = 5;
			}
			if (json.containsKey(MARKET_MAX_SLOTS_KEY))
			{
				marketMaxSlots = json.getInt(MARKET_MAX_SLOTS_KEY);
			}
			else
			{
				marketMaxSlots = 16;
			}
			if (json.containsKey(MARKET_SLOT_COST_KEY))
			{
				marketSlotCost = json.getInt(MARKET_SLOT_COST_KEY);
			}
			else
			{
				marketSlotCost = 20;
			}
			if (json.containsKey(MARKET_MODIFY_TIMER_KEY))
			{
				marketModifyTimer = json.getInt(MARKET_MODIFY_TIMER_KEY);
			}
			else
			{
				marketModifyTimer = 2 * 60;
			}
			if (json.containsKey(ADCOIN_TIMER_KEY))
			{
				adCoinTimer = json.getInt(ADCOIN_TIMER_KEY);
			}
			else
			{
				adCoinTimer = 15 * 60;
			}
			if (json.containsKey(ADCOIN_LAST_CORRECTION_KEY))
			{
				adCoinCorrection.Id = json.getInt(ADCOIN_LAST_CORRECTION_KEY);
			}
			else
			{
				adCoinCorrection.Id = 0;
			}
			if (json.containsKey(ADCOIN_CLAIMS_KEY))
			{
				adCoinClaims.Id = json.getInt(ADCOIN_CLAIMS_KEY);
			}
			else
			{
				adCoinClaims.Id = adcoins.Id;
			}
			if (json.containsKey(ADCOIN_CREDITS_KEY))
			{
				adCoinCredits.Id = json.getInt(ADCOIN_CREDITS_KEY);
			}
			else
			{
				adCoinCredits.Id = adcoins.Id;
			}
			if (json.containsKey(SPINNER_STEP_FORWARD_KEY))
			{
				spinnerStep.Id = json.getInt(SPINNER_STEP_FORWARD_KEY);
			}
			else
			{
				spinnerStep.Id = diamonds.Id;
			}
			if (json.containsKey(SPINNER_FREE_SPIN_KEY))
			{
				spinnerSpin.Id = json.getInt(SPINNER_FREE_SPIN_KEY);
			}
			else
			{
				spinnerSpin.Id = diamonds.Id;
			}
			if (json.containsKey(MARKET_DELIST_PERCENT_KEY))
			{
				internalMarketDelistPercent = json.getInt(MARKET_DELIST_PERCENT_KEY);
			}
			else
			{
				internalMarketDelistPercent = 20;
			}
			if (json.containsKey(MARKET_MIN_PRICE_KEY))
			{
				internalMarketMinPrice = json.getInt(MARKET_MIN_PRICE_KEY);
			}
			else
			{
				internalMarketMinPrice = 750;
			}
			if (json.containsKey(MARKET_MAX_PRICE_KEY))
			{
				internalMarketMaxPrice = json.getInt(MARKET_MAX_PRICE_KEY);
			}
			else
			{
				internalMarketMaxPrice = 1250;
			}
			if (json.containsKey(INVENTORY_SELL_KEY))
			{
				internalInventorySell = json.getInt(INVENTORY_SELL_KEY);
			}
			else
			{
				internalInventorySell = 0;
			}
			if (json.containsKey(MARKET_PAPER_VALID_DURATION_KEY))
			{
				paperValidityDuration = json.getInt(MARKET_PAPER_VALID_DURATION_KEY);
			}
			else
			{
				paperValidityDuration = 30;
			}
			if (json.containsKey(FIRST_PURCHASE_TOKEN_KEY))
			{
				firstPurchaseToken.Id = json.getInt(FIRST_PURCHASE_TOKEN_KEY);
			}
			else
			{
				firstPurchaseToken.Id = 0;
			}
			if (json.containsKey(STARTER_PACK_TOKEN_KEY))
			{
				starterPackToken.Id = json.getInt(STARTER_PACK_TOKEN_KEY);
			}
			else
			{
				starterPackToken.Id = 0;
			}
			if (json.containsKey(BUNDLE_PACK_TOKEN_KEY))
			{
				bundlePackToken.Id = json.getInt(BUNDLE_PACK_TOKEN_KEY);
			}
			else
			{
				bundlePackToken.Id = 0;
			}
			if (json.containsKey(PIGGYBANK_REFILL_KEY))
			{
				piggybankRefill = json.getInt(PIGGYBANK_REFILL_KEY);
			}
			else
			{
				piggybankRefill = 0;
			}
			if (json.containsKey(PIGGYBANK_COIN_KEY))
			{
				piggybankCoin.Id = json.getInt(PIGGYBANK_COIN_KEY);
			}
			else
			{
				piggybankCoin.Id = 0;
			}
			if (json.containsKey(PIGGYBANK_HAMMER_KEY))
			{
				piggybankHammer.Id = json.getInt(PIGGYBANK_HAMMER_KEY);
			}
			else
			{
				piggybankHammer.Id = 0;
			}
			piggybankXP = new CommandXPEnumDictionary();
			if(json.containsKey(PIGGYBANK_XP_KEY))
			{
				JsonObject jsonXP = json.getJsonObject(PIGGYBANK_XP_KEY);
				foreach (string jsonKey in jsonXP.keySet())
				{
					CommandXPEnum commandXPKey = (CommandXPEnum)Enum.Parse(typeof(CommandXPEnum), jsonKey, true);
					int xpTableID = jsonXP.getInt(jsonKey);
					piggybankXP[commandXPKey] = new XPTableDbRef(xpTableID);
				}
			}
			hatchery.Id = json.getInt(HATCHERY_KEY);
			internalOrderFuziness = json.getInt(ORDER_FUZINESS_KEY);
			if (json.containsKey(ORDER_BOAT_DIFFICULTY_KEY))
			{
				internalBoatDifficultyFactor = json.getInt(ORDER_BOAT_DIFFICULTY_KEY);
			}
			else
			{
				internalBoatDifficultyFactor = 500;
			}
			queueSlotCost.Id = json.getInt(QUEUE_SLOTCOST_KEY);
			coreIsland.Id = json.getInt(CORE_ISLAND_KEY);
			limboIsland.Id = json.getInt(LIMBO_ISLAND_KEY);
			if (json.containsKey(ZODIAC_ISLAND_KEY))
			{
				zodiacIsland.Id = json.getInt(ZODIAC_ISLAND_KEY);
			}
			else
			{
				zodiacIsland.Id = -1;
			}
			StartingInventory = InventoryEntityBase.jsonArrayToList(dataFormat, json.getJsonArray(STARTING_INVENTORY_KEY));
			crystalSpawner.Id = json.getInt(CRYSTAL_SPAWNER_KEY);

			if(json.containsKey(ORDER_XP_MULTIPLIER_KEY))
			{
				internalOrderXPMultiplier = json.getInt(ORDER_XP_MULTIPLIER_KEY);
			}
			else
			{
				internalOrderXPMultiplier = 100;
			}
			if(json.containsKey(ORDER_GOLD_MULTIPLIER_KEY))
			{
				internalOrderGoldMultiplier = json.getInt(ORDER_GOLD_MULTIPLIER_KEY);
			}
			else
			{
				internalOrderGoldMultiplier = 100;
			}

			if(json.containsKey(DAILY_QUEST_SLOTS))
			{
				dailyQuestSlots = json.getInt(DAILY_QUEST_SLOTS);
			}
			else
			{
				dailyQuestSlots = 0;
			}
			if(json.containsKey(MARKET_MIN_STACK_SIZE))
			{
				marketMinStackSize = json.getInt(MARKET_MIN_STACK_SIZE);
			}
			else
			{
				marketMinStackSize = 1;
			}
			if(json.containsKey(MARKET_MAX_STACK_SIZE))
			{
				marketMaxStackSize = json.getInt(MARKET_MAX_STACK_SIZE);
			}
			else
			{
				marketMaxStackSize = 99;
			}

			if(json.containsKey(LAST_TOKEN_COLLECTED_KEY))
			{
				lastTokenCollected.Id = json.getInt(LAST_TOKEN_COLLECTED_KEY);
			}
			else
			{
				lastTokenCollected.Id = 0;
			}

			airshipexcludedItems = new List<EntityStaticDbRef>();
			if(json.containsKey(AIRSHIP_EXCLUDE_LIST))
			{
				JsonArray jarray = json.getJsonArray(AIRSHIP_EXCLUDE_LIST);
				for(int i=0;i<jarray.size();i++)
				{
					try
					{
						airshipexcludedItems.Add(new EntityStaticDbRef(jarray.getInt(i)));
					}
					catch
					{
						airshipexcludedItems.Add(new EntityStaticDbRef(EntityStaticBase.Create(dataFormat, jarray.getJsonObject(i)).getDatabaseID()));
					}
				}
			}

			if(json.containsKey(FAVORITE_MONSTER_KEY))
			{
				favoriteMonsterState = new FavoriteMonsterStaticState(dataFormat, json.getJsonObject(FAVORITE_MONSTER_KEY));
			}
			else
			{
				favoriteMonsterState = new FavoriteMonsterStaticState(dataFormat);
			}
			StartingIslands = new List<IslandStaticDbRef>();
			JsonArray oarray = json.getJsonArray(STARTING_ISLANDS_KEY);
			for (int i = 0; i < oarray.size(); i++)
			{
				StartingIslands.Add(new IslandStaticDbRef(oarray.getInt(i)));
			}

			obsoleteQuests = new List<ObsoleteQuestMap>();
			if (json.containsKey(OBSOLETE_QUESTS_KEY))
			{
				JsonArray qarray = json.getJsonArray(OBSOLETE_QUESTS_KEY);
				for (int i = 0; i < qarray.size(); i++)
				{
					ObsoleteQuestMap questMap = new ObsoleteQuestMap();
					questMap.obsolete = qarray.getInt(i);
					questMap.autoCompleteNew = new List<int>();

					int numQuestNew = qarray.getInt(i + 1);
					for (int j = 0; j < numQuestNew; j++)
					{
						questMap.autoCompleteNew.Add(qarray.getInt(i + j + 2));
					}
					i += (numQuestNew + 1);
					obsoleteQuests.Add(questMap);
				}
			}

			obsoleteAchievements = new List<ObsoleteQuestMap>();
			if (json.containsKey(OBSOLETE_ACHIEVEMENTS_KEY))
			{
				JsonArray qarray = json.getJsonArray(OBSOLETE_ACHIEVEMENTS_KEY);
				for (int i = 0; i < qarray.size(); i++)
				{
					ObsoleteQuestMap questMap = new ObsoleteQuestMap();
					questMap.obsolete = qarray.getInt(i);
					questMap.autoCompleteNew = new List<int>();

					int numQuestNew = qarray.getInt(i + 1);
					for (int j = 0; j < numQuestNew; j++)
					{
						questMap.autoCompleteNew.Add(qarray.getInt(i + j + 2));
					}
					i += (numQuestNew + 1);
					obsoleteAchievements.Add(questMap);
				}
			}
		}

		public void OnBeforeSerialize()
		{
	#if UNITY_EDITOR
			UnityEditor.EditorUtility.SetDirty(this);
	#endif
		}
		public void OnAfterDeserialize()
		{
	#if UNITY_EDITOR
			UnityEditor.EditorUtility.SetDirty(this);
	#endif
		}

		public IslandStatic getCoreIsland()
		{
			return coreIsland.Object;
		}
		public int getCoreIslandId()
		{
			return coreIsland.Id;
		}
		public IslandStatic getLimboIsland()
		{
			return limboIsland.Object;
		}
		public IslandStatic getZodiacIsland()
		{
			return zodiacIsland.Object;
		}
		public TimeStampStatic getAdCoinCorrection()
		{
			return adCoinCorrection.Object;
		}
		public EntityStatic getAdcoinClaims()
		{
			return adCoinClaims.Object;
		}
		public EntityStatic getAdcoinCredits()
		{
			return adCoinCredits.Object;
		}
		public EntityStatic getSpinnerStep()
		{
			return spinnerStep.Object;
		}
		public EntityStatic getSpinnerSpin()
		{
			return spinnerSpin.Object;
		}

		public TimeStampStatic getLastTokenCollected()
		{
			return lastTokenCollected.Object;
		}
		public TokenStatic getFirstPurchaseToken()
		{
			return firstPurchaseToken.Object;
		}
		public TokenStatic getStarterPackToken()
		{
			return starterPackToken.Object;
		}
		public TokenStatic getBundlePackToken()
		{
			return bundlePackToken.Object;
		}
		public int getPiggybankRefill()
		{
			return piggybankRefill;
		}
		public EntityStatic getPiggybankCoin()
		{
			return piggybankCoin.Object;
		}
		public EntityStatic getPiggybankHammer()
		{
			return piggybankHammer.Object;
		}
		public XPTable getCommandPiggybankXP(CommandXPEnum commandXPEnum)
		{
			if(piggybankXP.ContainsKey(commandXPEnum))
			{
				return piggybankXP[commandXPEnum].Object;
			}
			return null;
		}
		public StructureStatic getHatchery()
		{
			return hatchery.Object;
		}
		public StructureStatic getBreedingGround()
		{
			return breedingGround.Object;
		}
		public XPTable getQueueSlotCost()
		{
			return queueSlotCost.Object;
		}
		public XPTable getXpTable()
		{
			return xpTable.Object;
		}
		public XPTable getMonsterCoinsTable()
		{
			return monsterCoinsTable.Object;
		}
		public XPTable getDiamondItemTable()
		{
			return diamondItemTable.Object;
		}
		public XPTable getStructureUpgrade_levelCounts()
		{
			return structureUpgrade_levelCounts.Object;
		}
		public XPTable getStructureUpgrade_valueCounts()
		{
			return structureUpgrade_valueCounts.Object;
		}
		public XPTable getStructureUpgrade_levelCost()
		{
			return structureUpgrade_levelCost.Object;
		}
		public EntityStatic getCastle()
		{
			return castle.Object;
		}
		public XPTable getCastleBeds()
		{
			return castleBeds.Object;
		}
		public EntityStatic getHotel()
		{
			return hotel.Object;
		}
		public XPTable getHotelBeds()
		{
			return hotelBeds.Object;
		}
		public EntityStatic getVault()
		{
			return vault.Object;
		}
		public XPTable getVaultLimit()
		{
			return vaultLimit.Object;
		}
		public EntityStatic getCoins()
		{
			return coins.Object;
		}
		public EntityStatic getDiamonds()
		{
			return diamonds.Object;
		}
		public EntityStatic getAdcoins()
		{
			return adcoins.Object;
		}
		public EntityStatic getXp()
		{
			return xp.Object;
		}
		public int getDefaultOfferId()
		{
			return defaultOffer.Id;
		}
		public Offer getDefaultOffer()
		{
			return defaultOffer.Object;
		}
		public EntityStatic getCave()
		{
			return cave.Object;
		}
		public EntityStatic getTeleporter()
		{
			return teleporter.Object;
		}
		public EntityStatic getWhirlPool()
		{
			return whirlPool.Object;
		}
		public EntityStatic getBoat()
		{
			return boat.Object;
		}
		public EntityStatic getCrystalSpawner()
		{
			return crystalSpawner.Object;
		}
		public EntityStatic getMarket()
		{
			return market.Object;
		}
		public EntityStatic getAirshipShippingTicket()
		{
			return airshipShippingTicket.Object;
		}
		public EntityStatic getAirshipShippingTicketMonthly()
		{
			return airshipShippingTicketMonthly.Object;
		}
		public EntityStatic getAirshipAssistTicket()
		{
			return airshipAssistTicket.Object;
		}
		public EntityStatic getAirshipAssistTicketMonthly()
		{
			return airshipAssistTicketMonthly.Object;
		}
		public RecipeStatic getAirshipRecipeDocking()
		{
			return airshipRecipeDocking.Object;
		}
		public RecipeStatic getAirshipRecipeDeparting()
		{
			return airshipRecipeDeparting.Object;
		}
		public FavoriteMonsterStaticState getFavoriteMonsterState()
		{
			return favoriteMonsterState;
		}
		[HideInInspector]
		public float orderFuziness
		{
			get{
				return internalOrderFuziness / 1000.0f;
			}
		}
		[HideInInspector]
		public float boatDifficultyFactor
		{
			get{
				return internalBoatDifficultyFactor / 1000.0f;
			}
		}

		[HideInInspector]
		public float marketMinPrice
		{
			get{
				return internalMarketMinPrice / 1000.0f;
			}
		}
		[HideInInspector]
		public float marketMaxPrice
		{
			get{
				return internalMarketMaxPrice / 1000.0f;
			}
		}

		[HideInInspector]
		public float inventorySell
		{
			get{
				return internalInventorySell / 1000.0f;
			}
		}

		public long multiplyMarketDelistPercent(long count)
		{
			return internalMarketDelistPercent * count / 100;
		}

		public long multiplyOrderXP(long count)
		{
			return internalOrderXPMultiplier * count / 100;
		}

		public long multiplyOrderGold(long count)
		{
			return internalOrderGoldMultiplier * count / 100;
		}

		public List<ObsoleteQuestMap> getObsoleteQuests()
		{
			return obsoleteQuests;
		}
		public List<ObsoleteQuestMap> getObsoleteAchievements()
		{
			return obsoleteAchievements;
		}
		public EntityStatic getStructureUpgrade()
		{
			return structureUpgrade.Object;
		}
		public EntityStatic getStructureDestroy()
		{
			return structureDestroy.Object;
		}
		public enum CommandXPEnum
		{
			CRAFT_STANDARD
			, ORDER_STANDARD
			, ORDER_MONSTER
			, ORDER_BOAT
			, ORDER_BOAT_COMPLETE
			, QUEST_STANDARD
			, QUEST_ACHIEVEMENT

			, MONSTER_HATCH
			, MONSTER_BREED

			, BUY_ENTITY_STANDARD
			, BUY_ENTITY_MONSTER
			, BUY_ENTITY_STRUCTURE
			, BUY_ENTITY_CASTLE
			, BUY_ENTITY_DECORATION

			, INVENTORY_SELL
			, CRAFTING_SELL

			, BONUS_SPIN
			, BONUS_COLLECT
			, VERIFY_PURCHASE

			, HELP_FRIEND

			, TELEPORT_COLLECT
			, HIDDEN_OBJECT_COLLECT

			, ENTITY_SPEEDUP
			, DIAMOND_BUY_MISSING
		    , ENTITY_SPEEDUP_AD
			, STRUCTURE_ADD_SLOT
			, ENTITY_SELL
			, MARKET_ADD_SLOT
			, ENTITY_COLLECT
			, ADD_ISLAND
			, ADD_GRID
			, LEVEL_UP
		}
		public virtual JsonObjectBuilder toJson()
		{
			JsonObjectBuilder json
				= GameServerStateBase.getJsonFactory().createObjectBuilder();
			json.add(GOLD_ID_KEY, coins.Id);
			json.add(DIAMOND_ID_KEY, diamonds.Id);
			json.add(ADCOIN_ID_KEY, adcoins.Id);
			json.add(XP_ID_KEY, xp.Id);
			json.add(UPGRADE_ID_KEY, structureUpgrade.Id);
			json.add(DESTROY_ID_KEY, structureDestroy.Id);
			json.add(CAVE_ID_KEY, cave.Id);
			json.add(TELEPORTER_ID_KEY, teleporter.Id);
			json.add(WHIRLPOOL_ID_KEY, whirlPool.Id);
			json.add(CASTLE_ID_KEY, castle.Id);
			json.add(CASTLE_BEDS_KEY, castleBeds.Id);
			json.add(HOTEL_ID_KEY, hotel.Id);
			json.add(HOTEL_BEDS_KEY, hotelBeds.Id);
			json.add(VAULT_ID_KEY, vault.Id);
			json.add(VAULT_LIMIT_KEY, vaultLimit.Id);
			json.add(BOAT_ID_KEY, boat.Id);
			json.add(PLAYER_XPTABLE_KEY, xpTable.Id);
			json.add(MONSTER_COINS_XPTABLE_KEY, monsterCoinsTable.Id);
			json.add(DIAMOND_ITEM_XPTABLE_KEY, diamondItemTable.Id);
			json.add(STRUCTURE_UPGRADE_LEVEL_COUNTS_XPTABLE_KEY, structureUpgrade_levelCounts.Id);
			json.add(STRUCTURE_UPGRADE_VALUE_COUNTS_XPTABLE_KEY, structureUpgrade_valueCounts.Id);
			json.add(STRUCTURE_UPGRADE_LEVEL_COST_XPTABLE_KEY, structureUpgrade_levelCost.Id);
			json.add(DEFAULT_OFFER_KEY, defaultOffer.Id);
			json.add(BREEDING_GROUND_KEY, breedingGround.Id);
			json.add(MARKET_KEY, market.Id);
			json.add(BREEDING_LEVEL_KEY, minBreedLevel);
			json.add(MAX_FRIENDS_KEY, maxFriends);
			json.add(MAX_PLAYER_LEVEL_KEY, maxPlayerLevel);
			json.add(MAX_MONSTER_LEVEL_KEY, maxMonsterLevel);
			json.add(MAX_MONSTER_ORDER_KEY, maxMonsterOrder);
			json.add(MAX_STRUCTURE_LEVEL_KEY, maxStructureLevel);
			json.add(MAX_STRUCTURE_ORDER_KEY, maxStructureOrder);
			json.add(OFFER_GRACE_SECONDS_KEY, offerGraceSeconds);
			json.add(MONSTER_ORDER_TIMER_KEY, monsterOrderTimer);
			json.add(BOAT_ORDER_TIMER_KEY, boatOrderTimer);
			json.add(MARKET_STARTING_SLOTS_KEY, marketStartingSlots);
			json.add(MARKET_MAX_SLOTS_KEY, marketMaxSlots);
			json.add(MARKET_SLOT_COST_KEY, marketSlotCost);
			json.add(MARKET_MODIFY_TIMER_KEY, marketModifyTimer);
			json.add(ADCOIN_TIMER_KEY, adCoinTimer);
			json.add(ADCOIN_LAST_CORRECTION_KEY, adCoinCorrection.Id);
			json.add(ADCOIN_CLAIMS_KEY, adCoinClaims.Id);
			json.add(ADCOIN_CREDITS_KEY, adCoinCredits.Id);
			json.add(SPINNER_STEP_FORWARD_KEY, spinnerStep.Id);
			json.add(SPINNER_FREE_SPIN_KEY, spinnerSpin.Id);
			json.add(HATCHERY_KEY, hatchery.Id);
			json.add(ORDER_FUZINESS_KEY, internalOrderFuziness);
			json.add(ORDER_BOAT_DIFFICULTY_KEY, internalBoatDifficultyFactor);
			json.add(QUEUE_SLOTCOST_KEY, queueSlotCost.Id);
			json.add(STARTING_INVENTORY_KEY, InventoryEntityBase.listToJsonArray(StartingInventory));
			json.add(LIMBO_ISLAND_KEY, limboIsland.Id);
			json.add(CORE_ISLAND_KEY, coreIsland.Id);
			json.add(ZODIAC_ISLAND_KEY, zodiacIsland.Id);
			json.add(CRYSTAL_SPAWNER_KEY, crystalSpawner.Id);
			json.add(MARKET_MIN_PRICE_KEY, internalMarketMinPrice);
			json.add(MARKET_MAX_PRICE_KEY, internalMarketMaxPrice);
			json.add(INVENTORY_SELL_KEY, internalInventorySell);
			json.add(MARKET_DELIST_PERCENT_KEY, internalMarketDelistPercent);
			json.add(MARKET_PAPER_VALID_DURATION_KEY, paperValidityDuration);
			json.add(ORDER_XP_MULTIPLIER_KEY, internalOrderXPMultiplier);
			json.add(ORDER_GOLD_MULTIPLIER_KEY, internalOrderGoldMultiplier);
			json.add(DAILY_QUEST_SLOTS, dailyQuestSlots);
			json.add(MARKET_MIN_STACK_SIZE, marketMinStackSize);
			json.add(MARKET_MAX_STACK_SIZE, marketMaxStackSize);
			json.add(LAST_TOKEN_COLLECTED_KEY, lastTokenCollected.Id);
			json.add(FIRST_PURCHASE_TOKEN_KEY, firstPurchaseToken.Id);
			json.add(STARTER_PACK_TOKEN_KEY, starterPackToken.Id);
			json.add(BUNDLE_PACK_TOKEN_KEY, bundlePackToken.Id);
			json.add(PIGGYBANK_REFILL_KEY, piggybankRefill);
			json.add(PIGGYBANK_COIN_KEY, piggybankCoin.Id);
			json.add(PIGGYBANK_HAMMER_KEY, piggybankHammer.Id);
			JsonObjectBuilder xpBuilder = GameServerStateBase.getJsonFactory().createObjectBuilder();
			foreach (var entry in piggybankXP)
			{
				xpBuilder.add(entry.Key.ToString(), entry.Value.Id);
			}
			json.add(PIGGYBANK_XP_KEY, xpBuilder);
			json.add(AIRSHIP_SHIPPING_TICKET_KEY, airshipShippingTicket.Id);
			json.add(AIRSHIP_SHIPPING_TICKET_MONTHLY_KEY, airshipShippingTicketMonthly.Id);
			json.add(AIRSHIP_ASSIST_TICKET_KEY, airshipAssistTicket.Id);
			json.add(AIRSHIP_ASSIST_TICKET_MONTHLY_KEY, airshipAssistTicketMonthly.Id);
			json.add(AIRSHIP_RECIPE_DOCKING_KEY, airshipRecipeDocking.Id);
			json.add(AIRSHIP_RECIPE_DEPARTING_KEY, airshipRecipeDeparting.Id);
			json.add(AIRSHIP_MAX_HELP_REQUESTS_KEY, airshipMaxHelpRequests);
			JsonArrayBuilder ajson = GameServerStateBase.getJsonFactory().createArrayBuilder();
			for (int j=0;j<airshipexcludedItems.Count;j++)
			{
				ajson.add(airshipexcludedItems[j].Id);
			}
			json.add(AIRSHIP_EXCLUDE_LIST, ajson);
			json.add(FAVORITE_MONSTER_KEY, favoriteMonsterState.toJson());
			JsonArrayBuilder jsona = GameServerStateBase.getJsonFactory().createArrayBuilder();
			foreach (IslandStaticDbRef itemRef in StartingIslands)
			{
				jsona.add(itemRef.Id);
			}
			json.add(STARTING_ISLANDS_KEY, jsona);

			JsonArrayBuilder qJsona = GameServerStateBase.getJsonFactory().createArrayBuilder();
			for (int j = 0; j < obsoleteQuests.Count; j++)
			{
				ObsoleteQuestMap questMap = obsoleteQuests[j];
				qJsona.add(questMap.obsolete);
				qJsona.add(questMap.autoCompleteNew.Count);
				for (int i = 0; i < questMap.autoCompleteNew.Count; i++)
				{
					qJsona.add(questMap.autoCompleteNew[i]);
				}
			}
			json.add(OBSOLETE_QUESTS_KEY, qJsona);

			JsonArrayBuilder aJsona = GameServerStateBase.getJsonFactory().createArrayBuilder();
			for (int j = 0; j < obsoleteAchievements.Count; j++)
			{
				ObsoleteQuestMap questMap = obsoleteAchievements[j];
				aJsona.add(questMap.obsolete);
				aJsona.add(questMap.autoCompleteNew.Count);
				for (int i = 0; i < questMap.autoCompleteNew.Count; i++)
				{
					aJsona.add(questMap.autoCompleteNew[i]);
				}
			}
			json.add(OBSOLETE_ACHIEVEMENTS_KEY, aJsona);
			return json;
		}
	}
}
