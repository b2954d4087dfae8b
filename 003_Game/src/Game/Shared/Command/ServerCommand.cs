/*
 * Base class for every command sent between client and server. It holds the command time, an
 * optional offer id and an optional post-command player level, XP and RNG, and it defines their
 * JSON form and the shared key names. A caller runs valid(), which marks the command validated,
 * asks the subclass's checkValidity and, on SUCCESS, also requires the offer to apply within
 * offerGraceSeconds; internalProcess then applies the change. Subclasses supply commandType,
 * commandName and internalProcess. They extend buildJson and fromJson by calling the base version
 * first, so the shared fields are always written and read.
 */
using System.Collections.Generic;
using javax.json;
using UnityEngine;

namespace Game.Shared.Command
{
	public abstract class ServerCommand
	{
		/// <summary>
		/// Public, unlike the other keys, and holds the numeric commandType in the JSON.
		/// </summary>
		public const string COMMAND_KEY = "command";
		protected const string COMMAND_NAME_KEY = "commandName";
		protected const string WHEN_KEY = "when";
		protected const string STATIC_ID_KEY = "item";
		protected const string RECIPE_ID_KEY = "recipe";
		protected const string OFFER_ID_KEY = "offer";
		protected const string COST_KEY = "cost";
		protected const string ADVERTISE_KEY = "advertise";
		protected const string USER_KEY = "user";
		protected const string INSTANCE_ID_KEY = "entity";
		protected const string QUEST_ID_KEY = "quest";
		protected const string ENTITY_PARAM1_ID_KEY = "ent1";
		protected const string ENTITY_PARAM2_ID_KEY = "ent2";
		protected const string DATA_FORMAT_KEY = "dataFormat";
		protected const string MONSTER_ID_KEY = "monster";
		protected const string MONSTER_NAME_KEY = "monster_name";
		protected const string COUNT_KEY = "count";
		protected const string CHILD_COMMAND_KEY = "child";
		protected const string SLOT_KEY = "slot";
		protected const string CREDIT_VALUE_KEY = "creditValue";
		protected const string ISLAND_ID_KEY = "island";
		protected const string GRID_ID_KEY = "grid";
		protected const string X_KEY = "x";
		protected const string Y_KEY = "y";
		protected const string FLIP_KEY = "flip";
		protected const string DELTA_KEY = "delta";
		protected const string MUTE_KEY = "mute";
		protected const string DATA_KEY = "data";
		protected const string COMMAND_LIST_KEY = "commandList";
		protected const string FRIEND_CODE_KEY = "friend";
		protected const string FRIEND_LIST_KEY = "friends";
		protected const string FRIEND_STATE_KEY = "friend_state";
		protected const string FRIEND_IS_FAVORITE_KEY = "is_favorite";
		protected const string ENTITY_LEVEL_KEY = "level";
		protected const string COLLECT_TIME_KEY = "collectTime";
		protected const string PURCHASED_ITEMS_KEY = "purchaseItems";
		protected const string SPIN_TYPE_KEY = "spinType";
		protected const string BONUS_BOARD_KEY = "bonusBoard";
		protected const string COMMANDS_BATCH_KEY = "commandBatch";
		protected const string COMMANDS_MODE_KEY = "commandMode";
		protected const string PLAYER_NAME_KEY = "player_name";
		protected const string PLAYER_MESSAGE_KEY = "player_message";
		protected const string PLAYER_IMAGE_KEY = "player_image";
		protected const string PLAYER_LEVEL_KEY = "player_level";
		protected const string PLAYER_STATE_KEY = "player_state";
		/// <summary>
		/// NOTE_KEY and NOTE_LIST_KEY are the same string, as are MAIL_KEY and MAIL_LIST_KEY, so
		/// each pair names one JSON field.
		/// </summary>
		protected const string NOTE_KEY = "note";
		protected const string NOTE_LIST_KEY = "note";
		protected const string PRESET_KEY = "preset";
		protected const string RESULT_KEY = "result";
		protected const string MAIL_KEY = "mail";
		protected const string MAIL_LIST_KEY = "mail";
		protected const string AD_SEGMENT_DATA_KEY = "segment_data";
		protected const string ATTACHMENT_KEY = "attachment";

		protected const string IS_GIFT_KEY = "is_gift";
		protected const string GIFT_KEY = "gift";
		protected const string GIFT_LIST_KEY = "gifts";

		protected const string COUPONS_KEY = "coupons";
		protected const string COUPONS_ID_KEY = "coupons_id";

		protected const string OFFERS_KEY = "offers";
		protected const string OFFERS_ID_KEY = "offers_id";

		protected const string REDEMPTION_CODE_KEY = "redemption_code";

		protected const string FREE_QUEST_TRIGGER_ID = "free_quest_trigger_id";
		protected const string FREE_QUEST_EVENT_TRIGGER_ID = "free_quest_event_trigger_id";

		protected const string FACEBOOK_ID_KEY = "facebook_id";

		protected const string PLAYER_ONLINE_KEY = "player_online";

		protected const string REQUEST_ALL_DAILY_QUESTS_KEY = "request_all_daily_quests";

		protected const string SHIPPING_LEADERBOARD_KEY = "shipping_leaderboard";
		protected const string SHIPPING_MONTHLY_LEADERBOARD_KEY = "shipping_monthly_leaderboard";
		protected const string ASSIST_LEADERBOARD_KEY = "assist_leaderboard";
		protected const string ASSIST_MONTHLY_LEADERBOARD_KEY = "assist_monthly_leaderboard";

		protected const string MONSTER_FAVORITE_KEY = "monster_favorite";

		protected const string PURCHASE_PLATFORM = "platform";
		protected const string PURCHASE_VERIFY = "purchase_verify";

		protected const string NOTIFICATION_TOKEN = "token";
		protected const string NOTIFICATION_APPLE = "apple_tokens";
		protected const string NOTIFICATION_AMAZON = "amazon_tokens";
		protected const string NOTIFICATION_ANDROID = "android_tokens";

		protected const string MASTER_TEXT_KEY = "master_text";
		protected const string MASTER_TEXT_LIST_KEY = "master_text_list";
		protected const string MASTER_TEXT_COMMAND_KEY = "master_text_command";

		protected const string ADMIN_MAIL_KEY = "admin_mail";
		protected const string ADMIN_MAIL_LIST_KEY = "admin_mail_list";
		protected const string ADMIN_MAIL_COMMAND_KEY = "admin_mail_command";
		protected const string ADMIN_ACCOUNTS_KEY = "admin_accounts";

		protected const string REMOVED_FAVORITES_KEY = "removed_favorites";
		protected const string REFRESHED_FAVORITES_KEY = "refreshed_favorites";

		/// <summary>
		/// Each member's value is its position, so inserting a member shifts the value of every
		/// member after it. The aliases at the end share SUCCESS's value, so a result equal to
		/// SUCCESS also compares equal to each of them.
		/// </summary>
		public enum ValidationCode
		{
			SUCCESS,
			INSUFFICIENT_CURRENCY,
			INSUFFICIENT_BEDS,
			INSUFFICIENT_STORAGE,
			INSUFFICIENT_LEVEL,
			INSUFFICIENT_CRAFTING_SLOTS,
			INSUFFICIENT_INVENTORY_SPACE,
			REQUIREMENTS_NOT_MET,
			INCORRECT_OBJECT_TYPE,
			RECIPE_NOT_FOUND,
			NO_ITEMS_FOUND,
			UNKNOWN_FAILURE,
			INVALID_OFFER,
			IS_VISITING,
			IS_RESPONSE,
			ALREADY_COLLECTED,
			INVALID_LOCATION,
			INVALID_ISLAND,
			LAST_ENTITY_OF_TYPE,
			INVALID_GRID_SPACE,
			NO_CRAFTING_QUEUE,
			COST_MISMATCH,
			INVALID_COST_LIST,
			INV_SELL_INVALID_PRICE,
			INV_SELL_INVALID_COUNT,
			ALREADY_HAS_ISLAND,
			QUEST_INACTIVE,
			QUEST_INCOMPLETE,
			QUEST_INVALID,
			MONSTER_CANT_GO_TO_ISLAND,
			TRYING_TO_GO_TO_CORE_ISLAND,
			QUEST_ORDER_PART_HAS_NO_GOALS,
			QUEST_ORDER_PART_HAS_NO_RESULT,
			HIDDEN_OBJECT_NOT_READY,
			PLACING_INVALID_ITEM_TYPE,
			INVALID_CURRENCY_TYPE,
			MAX_LEVEL,
			CANT_ADD_SELF,
			FRIEND_NOT_FOUND,
			INVALID_FRIEND_CODE,
			NONREWARDED_CURRENCY_TYPE,
			TIMER_DELAYED,
			MAIL_NOT_EMPTY,
			INVALID_TIME,
			INVALID_TIME_BACKWARDS,
			QUEST_IS_NOT_GENERATED,
			DAILY_QUEST_ALREADY_COMPLETED,
			LIMIT_EXCEEDED,
			ENTITY_LOCKED,
			STRUCTURE_NOT_EMPTY,
			RECEIPT_INVALID,
			RECEIPT_EMPTY,
			RECEIPT_DUPLICATE,
			RECEIPT_PLATFORM_DISABLED,
			RECEIPT_WRONG_ENVIRONMENT,
			RECEIPT_UNKNOWN_ERROR,

			// Other names the client code uses for SUCCESS.
			OK = SUCCESS,
			VALID = SUCCESS,
			NONE = SUCCESS,
			NO_ERROR = SUCCESS,
			NO_VALIDATION_ISSUE = SUCCESS,
			CHECK_SUCCESS = SUCCESS,
			kVALID = SUCCESS
		}

		protected ServerTime when;
		/// <summary>
		/// Starts at -1; buildJson writes the id only when it is above 0, and fromJson sets it to 0
		/// when the key is absent.
		/// </summary>
		protected int offerId = -1;

		/// <summary>
		/// Both stay 0 unless set; buildJson writes level and XP only when playerLevelAfter is
		/// non-zero, while fromJson reads each one on its own if present.
		/// </summary>
		public int playerLevelAfter = 0;
		public long playerXpAfter = 0;

		/// <summary>
		/// When null, no RNG state is sent; otherwise its JSON goes under "playerRNGAfter".
		/// </summary>
		public RNG rngAfter = null;

		public ServerCommand()
		{
			// Both flags start false; valid() sets validated, and executed has a public setter and
			// is not changed in this class.
			validated = false;
			executed = false;
		}

		/// <summary>
		/// Runs the default constructor first so the flags are reset; the default constructor alone
		/// leaves when unset until fromJson assigns it.
		/// </summary>
		public ServerCommand(ServerTime when) : this()
		{
			this.when = when;
		}

		public ServerTime When
		{
			get { return when; }
		}

		/// <summary>
		///
		/// DO NOT USE THIS!!!!!!!
		///
		/// </summary>
		/// <param name="newTime"></param>
		public void internalSetWhen(ServerTime newTime)
		{
			// Changes the time inside the existing ServerTime object through internalSetTime
			// rather than assigning a new one.
			when.internalSetTime(newTime.getLong());
		}

		public int OfferId
		{
			get
			{
				return offerId;
			}
		}

		public bool validated { get; protected set; }

		public bool executed { get; set; }

		/// <summary>
		/// Returns the shared default attributes from GameServerState unless a subclass overrides
		/// it.
		/// </summary>
		public virtual CommandAttributes getAttributes()
		{
			return GameServerState.Instance.getDefaultAttributes();
		}

		public Offer offer
		{
			get
			{
				// Ids of 0 and below fall through to coupon 0, so both the default -1 and a parsed
				// missing offer give getCoupon(0).
				if (offerId >= 0) {
					return GameServerState.Instance.getCoupon(offerId);
				}
				return GameServerState.Instance.getCoupon(0);
			}
			set
			{
				// Stores only the offer's database ID; the getter fetches the offer again by that
				// ID on every read.
				offerId = value.getDatabaseID();
			}
		}

		public JsonObject toJson()
		{
			return buildJson().build();
		}

		public virtual JsonObject toMetrics()
		{
			return toJson();
		}

		public virtual JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
			// Every command writes its type and time; the offer, level, XP and RNG fields are
			// added only when set.
			builder.add(COMMAND_KEY, commandType());
			builder.add(WHEN_KEY, when.getLong());

			if (offerId > 0) {
				builder.add(OFFER_ID_KEY, offerId);
			}

			if (playerLevelAfter != 0) {
				builder.add("playerLevelAfter", playerLevelAfter);
				builder.add("playerXpAfter", (int) playerXpAfter);
			}

			if (rngAfter != null) {
				builder.add("playerRNGAfter", rngAfter.toJson());
			}

			return builder;
		}

		public virtual void fromJson(JsonObject json)
		{
			// The "when" number is required. The other base fields are optional and, except
			// offerId, keep their current values when absent.
			when = new ServerTime(json.getJsonNumber(WHEN_KEY).longValue());
			if (json.containsKey(OFFER_ID_KEY)) {
				offerId = json.getInt(OFFER_ID_KEY);
			}
			else {
				offerId = 0;
			}

			if (json.containsKey("playerLevelAfter")) {
				playerLevelAfter = json.getInt("playerLevelAfter");
			}

			if (json.containsKey("playerXpAfter")) {
				playerXpAfter = json.getInt("playerXpAfter");
			}

			if (json.containsKey("playerRNGAfter")) {
				rngAfter = new RNG(json.getJsonObject("playerRNGAfter"));
			}
		}

		protected virtual ValidationCode checkValidity(PlayerState player)
		{
			// Subclasses that do not override this always fail validation with UNKNOWN_FAILURE.
			return ValidationCode.UNKNOWN_FAILURE;
		}

		public ValidationCode valid(PlayerState player)
		{
			// Set before the check runs, so a command counts as validated even when it fails.
			validated = true;
			ValidationCode result = checkValidity(player);
			//an error or a response returns its code right away
			if (result != ValidationCode.SUCCESS || result == ValidationCode.IS_RESPONSE) {
				return result;
			}

			// on success the server must check offer validity
			if (!offer.applies(this, GameServerState.Instance.getStaticData().getPlayerStaticState().offerGraceSeconds)) {
				// A SUCCESS becomes INVALID_OFFER when the offer does not apply to this command
				// within the offerGraceSeconds from the player static data.
				return ValidationCode.INVALID_OFFER;
			}

			return result;
		}

		public abstract void internalProcess(PlayerState player, MetricsData additionalMetricsData);

		/// <summary>
		/// The reward, cost, diamondCost and missingItems defaults return null or 0 unless a
		/// subclass overrides them.
		/// </summary>
		virtual public IList<InventoryEntity> reward(PlayerState player)
		{
			return null;
		}

		virtual public List<InventoryEntity> cost(PlayerState player)
		{
			return null;
		}

		virtual public int diamondCost(PlayerState player)
		{
			return 0;
		}

		public virtual List<InventoryEntity> missingItems(PlayerState player)
		{
			return null;
		}

		public virtual void internalProcessBuyMissing(PlayerState player, MetricsData additionalMetricsData,
				int diamondsSpent, List<InventoryEntity> itemsGained)
		{
			// By default diamondsSpent and itemsGained are ignored, and the command is processed
			// as a plain command.
			internalProcess(player, additionalMetricsData);
		}

		public virtual List<int> getTargetEntityIDs()
		{
			return null;
		}

		public virtual List<string> getTargetStrings()
		{
			return null;
		}

		/// <summary>
		/// Returns -1 if no island id is set.
		/// </summary>
		public virtual int getTargetIslandId()
		{
			return -1;
		}

		public abstract int commandType();

		public abstract string commandName();
	}
}
