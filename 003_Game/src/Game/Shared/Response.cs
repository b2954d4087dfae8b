/*
 * Defines several server response messages, each pairing a fixed integer code with a set of JSON
 * keys and converting between that JSON and typed fields. Each class reports its code through
 * responseType, fills its fields from a parsed object in fromJson, and in toJson starts from the
 * builder the base class returns and adds its own fields under the keys it reads. Only the Tapjoy
 * rewards response also calls the base fromJson. Optional parts are handled per class: sync data
 * is written only when present, and a missing mailbox is written as an empty string.
 */
using javax.json;
using Game;

namespace Game.Shared {
	public class ResponseLoginSuccessful : ResponseData {
		public const int responseCode = 16;
		public const string RESPONSE_ADDRESS_KEY = "server";
		public const string SESSION_ID_KEY = "id";
		public const string SESSION_INDEX_KEY = "index";
		public const string PREVIOUS_SESSION_INDEX_KEY = "prev_session";
		public const string PREVIOUS_SEQUENCE_INDEX_KEY = "prev_sequence";
		public const string DATE_CREATED_LOGIN_KEY = "date_created";
		public const string SYNC_DATA_KEY = "sync_data";

		public ResponseLoginSuccessful() : base() {
		}

		/// <summary>
		/// Address and session id are set to empty strings here and can otherwise change only
		/// through fromJson, since their setters are private; playerSync stays null, so toJson
		/// leaves out sync_data.
		/// </summary>
		public ResponseLoginSuccessful(int sessionIndex, int previousSessionIndex, int previousSequenceIndex, ServerTime dateCreated) : this() {
			this.sessionIndex = sessionIndex;
			this.prevSessionIndex = previousSessionIndex;
			this.prevSequenceIndex = previousSequenceIndex;
			this.dateCreated = dateCreated;
			this.gameAddress = string.Empty;
			this.sessionId = string.Empty;
		}

		public override int responseType() {
			return responseCode;
		}

		public string gameAddress { get; private set; }
		public string sessionId { get; private set; }
		public int sessionIndex { get; private set; }
		public int prevSessionIndex { get; private set; }
		public int prevSequenceIndex { get; private set; }
		public ServerTime dateCreated { get; private set; }
		public javax.json.JsonObject playerSync { get; private set; }

		/// <summary>
		/// The creation date arrives as a JSON number read as a long and wrapped in ServerTime;
		/// sync_data is optional, and when its key is absent playerSync is reset to null rather
		/// than keeping an earlier value.
		/// </summary>
		public override void fromJson(JsonObject jsonData) {
			gameAddress = jsonData.getString(RESPONSE_ADDRESS_KEY);
			sessionId = jsonData.getString(SESSION_ID_KEY);
			sessionIndex = jsonData.getInt(SESSION_INDEX_KEY);
			prevSessionIndex = jsonData.getInt(PREVIOUS_SESSION_INDEX_KEY);
			prevSequenceIndex = jsonData.getInt(PREVIOUS_SEQUENCE_INDEX_KEY);
			dateCreated = new ServerTime(jsonData.getJsonNumber(DATE_CREATED_LOGIN_KEY).longValue());
			if (jsonData.containsKey(SYNC_DATA_KEY)) {
				playerSync = jsonData.getJsonObject(SYNC_DATA_KEY);
			} else {
				playerSync = null;
			}
		}

		/// <summary>
		/// dateCreated.getLong() is called unconditionally, so dateCreated must first be set by the
		/// four-argument constructor or by fromJson; the parameterless constructor leaves it unset.
		/// </summary>
		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			obj.add(RESPONSE_ADDRESS_KEY, this.gameAddress);
			obj.add(SESSION_ID_KEY, this.sessionId);
			obj.add(SESSION_INDEX_KEY, this.sessionIndex);
			obj.add(PREVIOUS_SESSION_INDEX_KEY, this.prevSessionIndex);
			obj.add(PREVIOUS_SEQUENCE_INDEX_KEY, this.prevSequenceIndex);
			obj.add(DATE_CREATED_LOGIN_KEY, this.dateCreated.getLong());

			if (this.playerSync != null) {
				obj.add(SYNC_DATA_KEY, this.playerSync);
			}

			return obj;
		}

	}

	public class ResponseCouponData : ResponseData {
		public const int responseCode = 1003;
		public const string COUPON_LIST_KEY = "coupon_list";
		public CouponList couponList;

		public ResponseCouponData() {
		}

		public override int responseType() {
			return responseCode;
		}

		public override void fromJson(JsonObject jsonData) {
			// Each call replaces couponList with a new list built from the nested coupon_list
			// object.
			couponList = new CouponList(0, jsonData.getJsonObject(COUPON_LIST_KEY));
		}

		/// <summary>
		/// couponList is used directly, so an instance made with the default constructor needs
		/// fromJson to run before serialising.
		/// </summary>
		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			obj.add(COUPON_LIST_KEY, couponList.toJson());
			return obj;
		}
	}

	public class ResponseDLCSync : ResponseData {
		public const int responseCode = 1002;
		public const string RESPONSE_ADDRESS_KEY = "address";
		public const string VERSION_ID_KEY = "version";
		public const string MIN_VERSION_KEY = "minVersion";
		/// <summary>
		/// Starts empty so toJson always has a string to write even if fromJson never ran.
		/// </summary>
		public string dlcAddress = string.Empty;
		public int versionId;
		public int minVersion;

		public ResponseDLCSync() {
		}

		public override int responseType() {
			return responseCode;
		}

		public override void fromJson(JsonObject jsonData) {
			dlcAddress = jsonData.getString(RESPONSE_ADDRESS_KEY);
			versionId = jsonData.getInt(VERSION_ID_KEY);
			minVersion = jsonData.getInt(MIN_VERSION_KEY);
		}

		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			obj.add(RESPONSE_ADDRESS_KEY, this.dlcAddress);
			obj.add(VERSION_ID_KEY, this.versionId);
			obj.add(MIN_VERSION_KEY, this.minVersion);
			return obj;
		}
	}
	
	public class ResponseClock : ResponseData {
		public const int responseCode = 104;
		public const string RESPONSE_CLOCK_KEY = "clock";
		public long time;

		public ResponseClock() {
		}

		public override int responseType() {
			return responseCode;
		}

		public override void fromJson(JsonObject jsonData) {
			// Read through getJsonNumber and longValue rather than getInt, so clock values beyond
			// the int range are kept.
			time = jsonData.getJsonNumber(RESPONSE_CLOCK_KEY).longValue();
		}

		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			obj.add(RESPONSE_CLOCK_KEY, this.time);
			return obj;
		}
	}

	public class ResponseMailData : ResponseData {
		public const int responseCode = 103;
		public const string RESPONSE_MAIL_KEY = "maildata";
		/// <summary>
		/// Kept as the raw JSON object and passed back out unchanged by toJson.
		/// </summary>
		public JsonObject mailbox;

		public ResponseMailData() {
		}

		public override int responseType() {
			return responseCode;
		}

		public override void fromJson(JsonObject jsonData) {
			mailbox = jsonData.getJsonObject(RESPONSE_MAIL_KEY);
		}

		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			obj.add(RESPONSE_MAIL_KEY, mailbox);
			return obj;
		}
	}

	public class ResponseMailNew : ResponseData {
		public const int responseCode = 105;
		public const string RESPONSE_MAIL_NEW_KEY = "mailnew";
		public int amountNew;

		public ResponseMailNew() {
		}

		public override int responseType() {
			return responseCode;
		}

		public override void fromJson(JsonObject jsonData) {
			amountNew = jsonData.getInt(RESPONSE_MAIL_NEW_KEY);
		}

		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			obj.add(RESPONSE_MAIL_NEW_KEY, amountNew);
			return obj;
		}
	}

	public class ResponseTapjoyRewards : ResponseData {
		public const int responseCode = 106;
		/// <summary>
		/// fromJson and toJson use the literal key "mail", not this constant.
		/// </summary>
		public const string RESPONSE_MAIL_NEW_KEY = "tapjoy_rewards";
		public MailSystem.Mailbox mailbox;

		public ResponseTapjoyRewards() {

		}

		public override int responseType(){
			return responseCode;
		}

		public override void fromJson(JsonObject jsonData) {
			base.fromJson(jsonData);
			// "mail" is an empty string when there is no mailbox.
			JsonObject mail = jsonData.obj["mail"] is System.Collections.Hashtable ? jsonData.getJsonObject("mail") : null;
			if(mail == null){
				mailbox = null;
			}else{
				mailbox = new MailSystem.Mailbox(1, mail);
			}
		}

		public override JsonObjectBuilder toJson() {
			JsonObjectBuilder obj = base.toJson();
			if(mailbox != null){
				obj.add("mail", mailbox.toJson());
			}else{
				// Writing an empty string keeps the "mail" key present, and fromJson reads that
				// non-object value back as a null mailbox.
				obj.add("mail", string.Empty);
			}
			return obj;
		}
	}
}
