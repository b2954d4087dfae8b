/*
 * Carries a client's authentication request and round-trips it through JSON: a request code from
 * the constants below, the user id, an AuthDevice, version numbers and session details. The JSON
 * constructor requires the request key and reads every other field only when its key is present,
 * leaving the field defaults otherwise. toJson always writes the request code, both current
 * versions, kick and language. It writes the rest only when they differ from their unset value of
 * null, zero or -1, so an unset field is omitted and reads back as the same default.
 */
using javax.json;

namespace Game.Shared
{
	public class AuthRequest
	{
		protected const string REQUEST_KEY = "request";
		protected const string DEVICE_KEY = "device";
		protected const string USER_ID_KEY = "user";
		protected const string STATIC_DATA_VERSION_KEY = "static_data_version";
		protected const string CLIENT_VERSION_KEY = "client_version";
		protected const string PREVIOUS_STATIC_DATA_VERSION_KEY = "previous_static_data_version";
		protected const string PREVIOUS_CLIENT_VERSION_KEY = "previous_client_version";
		protected const string COUPON_VERSION_KEY = "coupon_version";
		protected const string QUANERO_TIMESTAMP_KEY = "quanero_timestamp";
		protected const string KICK_KEY = "kick";
		protected const string LANGUAGE_KEY = "language";
		protected const string PREVIOUS_SESSION_KEY = "previous_session";
		protected const string PREVIOUS_SEQUENCE_KEY = "previous_sequence";
		protected const string ATTEMPTED_QUEUES_KEY = "attempted_queues";

		public const int DELETE_ACCOUNT = 5;
		public const int LOGOUT = 6;
		public const int CREATE_ACCOUNT_FROM_PRESET = 7;
		public const int CHECK_DLC = 8;

		public const int AUTH_LOGIN = 10;
		public const int AUTH_BIND_ACCOUNT = 12;
		public const int AUTH_LOGOUT = 13;
		public const int AUTH_CREATE_ACCOUNT_FROM_PRESET = 14;

		// Admin.

		public const int ADMIN_LOGIN = 100;
		public const int ADMIN_ADD_NOTE = 102;
		public const int ADMIN_SAVE_PRESET = 103;
		public const int ADMIN_LOAD_PRESET = 104;
		public const int ADMIN_GET_NOTES = 105;

		// Members.

		public int requestId;
		public string userId;
		public int clientVersion;
		public int staticDataVersion;
		public int couponVersionId;
		public int quaneroTimestamp;
		public AuthDevice device;
		public int previousStaticDataVersion;
		public int previousClientVersion;
		public int previousSessionAttemptedQueues;
		/// <summary>
		/// -1 means unset for these three. toJson omits previousSession and previousSequence at -1,
		/// but always writes kick, so its -1 is sent explicitly.
		/// </summary>
		public int kick = -1;
		public string language = "en";
		public int previousSession = -1;
		public int previousSequence = -1;

		// Constructors.

		public AuthRequest() {}

		/// <summary>
		/// Leaves the coupon, timestamp, kick, previous-version and session fields at their
		/// defaults.
		/// </summary>
		public AuthRequest(int request, string userId, AuthDevice device, int clientVersion, int staticDataVersion, string language)
		{
			this.requestId = request;
			this.userId = userId;
			this.device = device;
			this.clientVersion = clientVersion;
			this.staticDataVersion = staticDataVersion;
			this.language = language;
		}

		public AuthRequest(JsonObject json)
		{
			// The request key is required, since getInt throws when the key is missing or its
			// value is not a number.
			requestId = json.getInt(REQUEST_KEY);
			if (json.containsKey(USER_ID_KEY))
			{
				userId = json.getString(USER_ID_KEY);
			}
			if (json.containsKey(DEVICE_KEY))
			{
				device = new AuthDevice(json.getJsonObject(DEVICE_KEY));
			}
			if (json.containsKey(CLIENT_VERSION_KEY))
			{
				clientVersion = json.getInt(CLIENT_VERSION_KEY);
			}
			if (json.containsKey(STATIC_DATA_VERSION_KEY))
			{
				staticDataVersion = json.getInt(STATIC_DATA_VERSION_KEY);
			}
			if (json.containsKey(COUPON_VERSION_KEY))
			{
				couponVersionId = json.getInt(COUPON_VERSION_KEY);
			}
			if (json.containsKey(QUANERO_TIMESTAMP_KEY))
			{
				quaneroTimestamp = json.getInt(QUANERO_TIMESTAMP_KEY);
			}
			if (json.containsKey(KICK_KEY))
			{
				kick = json.getInt(KICK_KEY);
			}
			if (json.containsKey(PREVIOUS_CLIENT_VERSION_KEY))
			{
				previousClientVersion = json.getInt(PREVIOUS_CLIENT_VERSION_KEY);
			}
			if (json.containsKey(PREVIOUS_STATIC_DATA_VERSION_KEY))
			{
				previousStaticDataVersion = json.getInt(PREVIOUS_STATIC_DATA_VERSION_KEY);
			}
			if (json.containsKey(LANGUAGE_KEY))
			{
				// A language value that is not a JSON string makes getString throw, and the catch
				// falls back to English instead of failing the whole request.
				try
				{
					language = json.getString(LANGUAGE_KEY);
				}
				catch
				{
					language = "en";
				}
			}
			if (json.containsKey(PREVIOUS_SESSION_KEY))
			{
				previousSession = json.getInt(PREVIOUS_SESSION_KEY);
			}
			if (json.containsKey(PREVIOUS_SEQUENCE_KEY))
			{
				previousSequence = json.getInt(PREVIOUS_SEQUENCE_KEY);
			}
			if (json.containsKey(ATTEMPTED_QUEUES_KEY))
			{
				previousSessionAttemptedQueues = json.getInt(ATTEMPTED_QUEUES_KEY);
			}
		}

		// JSON.

		public JsonObject toJson()
		{
			// Takes its JSON factory from GameServerStateBase, while AuthDevice takes its factory
			// from PlayerInfoBase.
			JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
			builder.add(REQUEST_KEY, requestId);
			if (userId != null)
			{
				builder.add(USER_ID_KEY, userId);
			}
			if (device != null)
			{
				builder.add(DEVICE_KEY, device.toJson());
			}
			builder.add(CLIENT_VERSION_KEY, clientVersion);
			builder.add(STATIC_DATA_VERSION_KEY, staticDataVersion);
			// The previous versions, coupon version and timestamp are written only when positive,
			// so a zero or negative value is dropped and reads back as 0.
			if (previousClientVersion > 0)
			{
				builder.add(PREVIOUS_CLIENT_VERSION_KEY, previousClientVersion);
			}
			if (previousStaticDataVersion > 0)
			{
				builder.add(PREVIOUS_STATIC_DATA_VERSION_KEY, previousStaticDataVersion);
			}
			if (couponVersionId > 0)
			{
				builder.add(COUPON_VERSION_KEY, couponVersionId);
			}
			if (quaneroTimestamp > 0)
			{
				builder.add(QUANERO_TIMESTAMP_KEY, quaneroTimestamp);
			}
			builder.add(KICK_KEY, kick);
			builder.add(LANGUAGE_KEY, language);
			if (previousSession != -1)
			{
				builder.add(PREVIOUS_SESSION_KEY, previousSession);
			}
			if (previousSequence != -1)
			{
				builder.add(PREVIOUS_SEQUENCE_KEY, previousSequence);
			}
			// Any nonzero count is written, negative ones included, and only zero is left out.
			if (previousSessionAttemptedQueues != 0)
			{
				builder.add(ATTEMPTED_QUEUES_KEY, previousSessionAttemptedQueues);
			}
			return builder.build();
		}

	}
}
