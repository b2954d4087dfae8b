/*
 * Describes how a command may be queued and run. It holds target, warning and maximum limits for
 * queue length and delay, a repeat limit, flags for read-only, player-altering, in-order, sync and
 * server needs, and a map of integer debug settings. Instances round-trip through JSON, and
 * deepCopy relies on that round trip. combineAttributes merges another set into this one, keeping
 * the smaller limits and merging the flags. The subclasses only change defaults for command groups
 * such as side-channel, purchase and market commands.
 */
using System;
using System.Collections.Generic;

using javax.json;

namespace Game.Shared.Command
{
	// The attributes for any given command: queue and delay limits and ordering requirements.
	public class CommandAttributes
	{
		public const string DEBUG_PLAYER_XP = "DEBUG_PLAYER_XP";
		public const string DEBUG_PLAYER_RNG = "DEBUG_PLAYER_RNG";

		protected const string TARGET_QUEUE_KEY = "targetQueue";
		protected const string TARGET_DELAY_KEY = "targetDelay";
		protected const string WARN_QUEUE_KEY = "warnQueue";
		protected const string WARN_DELAY_KEY = "warnDelay";
		protected const string MAX_QUEUE_KEY = "maxQueue";
		protected const string MAX_DELAY_KEY = "maxDelay";
		protected const string REPEAT_LIMIT_KEY = "repeatLimit";
		protected const string READ_ONLY_KEY = "readOnly";
		protected const string ALTERS_PLAYER_KEY = "altersPlayer";
		protected const string REQUIRES_IN_ORDER_KEY = "requiresInOrder";
		protected const string REQUIRES_SYNC_KEY = "requireSync";
		protected const string REQUIRE_SERVER_KEY = "requireServer";
		protected const string DEBUG_SETTINGS_KEY = "debugSettings";

		public bool readOnly;
		public bool requireSync;
		public bool requireServer;

		/// <summary>
		/// Defaults used when no JSON is read. Each limit runs target, warn, max, for example queue
		/// 5, 25, 200 and delay 15, 60, 3600.
		/// </summary>
		public int targetQueue = 5;
		public int targetDelay = 15;
		public int warnQueue = 25;
		public int warnDelay = 60;
		public int maxQueue = 200;
		public int maxDelay = 3600;
		public int repeatLimit = 100;

		public bool altersPlayer = true;
		public bool requiresInOrder = true;

		// Debug settings, serialized only when present.
		protected Dictionary<string, int> debugSettings = new Dictionary<string, int>();

		// Defaults.
		public CommandAttributes() {}

		// Constructor for unpacking from JSON.
		public CommandAttributes(int dataFormat, JsonObject json)
		{
			// Every key except the debug settings is required, since getInt and getBoolean throw
			// when a key is missing. dataFormat is not read.
			targetQueue = json.getInt(TARGET_QUEUE_KEY);
			targetDelay = json.getInt(TARGET_DELAY_KEY);
			warnQueue = json.getInt(WARN_QUEUE_KEY);
			warnDelay = json.getInt(WARN_DELAY_KEY);
			maxQueue = json.getInt(MAX_QUEUE_KEY);
			maxDelay = json.getInt(MAX_DELAY_KEY);
			repeatLimit = json.getInt(REPEAT_LIMIT_KEY);
			readOnly = json.getBoolean(READ_ONLY_KEY);
			altersPlayer = json.getBoolean(ALTERS_PLAYER_KEY);
			requiresInOrder = json.getBoolean(REQUIRES_IN_ORDER_KEY);
			requireSync = json.getBoolean(REQUIRES_SYNC_KEY);
			requireServer = json.getBoolean(REQUIRE_SERVER_KEY);
			if (json.containsKey(DEBUG_SETTINGS_KEY))
			{
				debugSettings.Clear();
				JsonObject ds = json.getJsonObject(DEBUG_SETTINGS_KEY);
				foreach (string key in ds.keySet())
				{
					debugSettings[key] = ds.getInt(key);
				}
			}
		}

		// Create a deep copy of this one.
		// Return the new copy.
		public CommandAttributes deepCopy(int dataFormat)
		{
			// Copies by writing this object to JSON and reading it back, so the copy gets its own
			// debug-settings map with the same values.
			CommandAttributes copy = new CommandAttributes(dataFormat, this.toJson().build());
			return copy;
		}

		public void combineAttributes(CommandAttributes other)
		{
			// Each of the six queue and delay limits takes the smaller value, for example maxQueue
			// 200 and 50 give 50. repeatLimit and requiresInOrder are not merged and keep this
			// object's values.
			targetQueue = Math.Min(targetQueue, other.targetQueue);
			targetDelay = Math.Min(targetDelay, other.targetDelay);
			warnQueue = Math.Min(warnQueue, other.warnQueue);
			warnDelay = Math.Min(warnDelay, other.warnDelay);
			maxQueue = Math.Min(maxQueue, other.maxQueue);
			maxDelay = Math.Min(maxDelay, other.maxDelay);
			// readOnly stays true only if both sides are read-only, while the other three flags
			// become true if either side sets them.
			this.readOnly = this.readOnly && other.readOnly;
			this.altersPlayer = this.altersPlayer || other.altersPlayer;
			this.requireSync = this.requireSync || other.requireSync;
			this.requireServer = this.requireServer || other.requireServer;
			// Debug settings are replaced by the other object's rather than merged, and this
			// object's own entries are dropped.
			debugSettings.Clear();
			foreach (var item in other.debugSettings)
			{
				debugSettings[item.Key] = item.Value;
			}
		}

		// JSON.
		public JsonObjectBuilder toJson()
		{
			JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
			builder.add(TARGET_QUEUE_KEY, targetQueue);
			builder.add(TARGET_DELAY_KEY, targetDelay);
			builder.add(WARN_QUEUE_KEY, warnQueue);
			builder.add(WARN_DELAY_KEY, warnDelay);
			builder.add(MAX_QUEUE_KEY, maxQueue);
			builder.add(MAX_DELAY_KEY, maxDelay);
			builder.add(REPEAT_LIMIT_KEY, repeatLimit);
			builder.add(READ_ONLY_KEY, readOnly);
			builder.add(ALTERS_PLAYER_KEY, altersPlayer);
			builder.add(REQUIRES_IN_ORDER_KEY, requiresInOrder);
			builder.add(REQUIRES_SYNC_KEY, requireSync);
			builder.add(REQUIRE_SERVER_KEY, requireServer);
			// An empty map writes no key, and the reading constructor then leaves its own map
			// empty.
			if (debugSettings.Count > 0)
			{
				JsonObjectBuilder ds = GameServerStateBase.getJsonFactory().createObjectBuilder();
				foreach (var item in debugSettings)
				{
					ds.add(item.Key, item.Value);
				}
				builder.add(DEBUG_SETTINGS_KEY, ds);
			}
			return builder;
		}

		public void setDebugSetting(string key, int value)
		{
			debugSettings[key] = value;
		}

		public int getDebugSetting(string key)
		{
			if (debugSettings.ContainsKey(key))
			{
				return debugSettings[key];
			}
			return 0;
		}
	}

	// Used for all side channel commands that do not need to care about ordering.
	public class SideChannelCommandAttributes : CommandAttributes
	{
		/// <summary>
		/// Side-channel commands skip ordering and need the server, and keep the base defaults for
		/// every limit.
		/// </summary>
		public SideChannelCommandAttributes()
		{
			altersPlayer = true;
			requiresInOrder = false;
			requireServer = true;
		}
	}

	// Purchases run on their own queue.
	public class PurchaseCommandAttributes : CommandAttributes
	{
		public PurchaseCommandAttributes() : base()
		{
			// Purchases have no queue or delay target and warn at queue 1 and delay 10. They need
			// neither the server nor ordering, and do not alter the player.
			targetQueue = 0;
			targetDelay = 0;
			warnQueue = 1;
			warnDelay = 10;
			altersPlayer = false;
			requireServer = false;
			requiresInOrder = false;
		}
	}

	// Used for commands relating to ghost market.
	public class MarketCommandAttributes : CommandAttributes
	{
		public MarketCommandAttributes()
		{
			requireServer = true;
		}
	}

	// Used for ghost market buy commands. No queue wait.
	public class MarketBuyAttributes : CommandAttributes
	{
		public MarketBuyAttributes() : base()
		{
			// Market buys use the same warning levels of 1 and 10 as purchases, but they allow no
			// repeats and need the server.
			targetQueue = 0;
			targetDelay = 0;
			warnQueue = 1;
			warnDelay = 10;
			repeatLimit = 0;
			requireServer = true;

		}
	}

	// Sell attributes.
	public class MarketSellAttributes : CommandAttributes
	{
		public MarketSellAttributes() : base()
		{
			// Sells keep a queue target of 1 and warn earlier than the defaults, at queue 5, and
			// they do not need the server.
			targetQueue = 1;
			targetDelay = 15;
			warnQueue = 5;
			warnDelay = 60;

			requireServer = false;
		}
	}
}
