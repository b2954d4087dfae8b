/*
 * Holds one player's market: its size, owner, slot-keyed listings and boat requests, sale and
 * assist records keyed by the same slots, and a last-modified time. Loading can take the sold data
 * from a second JSON object, and addSold finishes every load by filtering invalid items and
 * calling cleanup. cleanup removes sale and assist records whose slot has no matching listing or
 * request. Serialization also runs cleanup first, so the written sold data matches the written
 * listings. The static JsonBuilderFactory here is shared by the other market classes.
 */
namespace Market
{
	using System.Collections.Generic;

	using GameServerState = Game.GameServerState;
	using ServerTime = Game.Shared.ServerTime;
	using javax.json;

	public class PlayerMarket
	{
		protected const string OWNER_KEY = "owner";
		protected const string ITEMS_KEY = "items";
		protected const string SALES_KEY = "sales";
		protected const string SIZE_KEY = "size";
		protected const string BOAT_REQUESTS_KEY = "boatRequests";
		protected const string BOAT_ASSISTS_KEY = "boatAssists";
		protected const string LAST_MODIFIED_KEY = "modified";

		/// <summary>
		/// One factory shared by every market and news-paper class that builds JSON.
		/// </summary>
		private static JsonBuilderFactory jsonFactory = new JsonBuilderFactory();

		public int size;
		public MarketOwner owner;
		/// <summary>
		/// soldItems is kept paired with listings and boatAssists with boatRequests by slot key
		/// through cleanup.
		/// </summary>
		public SortedDictionary<int, MarketListing> listings; //key is slot
		public SortedDictionary<int, MarketSoldData> soldItems;
		public SortedDictionary<int, MarketListing> boatRequests;
		public SortedDictionary<int, MarketSoldData> boatAssists;

		/// <summary>
		/// Stays invalid unless loaded JSON carries LAST_MODIFIED_KEY.
		/// </summary>
		public ServerTime lastModified = ServerTime.InvalidTime();

		public static JsonBuilderFactory getJsonFactory()
		{
			return jsonFactory;
		}


		public PlayerMarket(int size)
		{
			this.size = size;
			owner = new MarketOwner();
			listings = new SortedDictionary<int, MarketListing>();
			soldItems = new SortedDictionary<int, MarketSoldData>();
			boatRequests = new SortedDictionary<int, MarketListing>();
			boatAssists = new SortedDictionary<int, MarketSoldData>();
		}

		public PlayerMarket(int dataFormat, JsonObject json) : this(dataFormat, json, false)
		{}
		public PlayerMarket(int dataFormat, JsonObject json, bool removeInvalids)
		{
			// The same object serves as both the market data and the sold data.
			createMarket(dataFormat, json, json, removeInvalids);
		}

		public PlayerMarket(int dataFormat, JsonObject json, JsonObject jsonSold) : this(dataFormat, json, jsonSold, false)
		{}
		public PlayerMarket(int dataFormat, JsonObject json, JsonObject jsonSold, bool removeInvalids)
		{
			createMarket(dataFormat, json, jsonSold, removeInvalids);
		}

		public void createMarket(int dataFormat, JsonObject json, JsonObject jsonSold, bool removeInvalids)
		{
			size = json.getInt(SIZE_KEY);
			if (json.containsKey(OWNER_KEY))
			{
				// Without an owner key, owner stays null on this path, and cacheJson skips it.
				owner = new MarketOwner(dataFormat, json.getJsonObject(OWNER_KEY));
			}
			// Loaded unfiltered; removeInvalids is applied afterwards in addSold.
			listings = MarketListing.jsonArrayToList(dataFormat, json.getJsonArray(ITEMS_KEY));
			boatRequests = MarketListing.jsonArrayToList(dataFormat, json.getJsonArray(BOAT_REQUESTS_KEY));
			if (json.containsKey(LAST_MODIFIED_KEY))
			{
				lastModified = new ServerTime(json.getJsonNumber((LAST_MODIFIED_KEY)).longValue());
			}
			addSold(dataFormat, jsonSold, removeInvalids);
		}

		public void addSold(int dataFormat, JsonObject jsonSold, bool removeInvalids)
		{
			soldItems = MarketSoldData.jsonArrayToList(dataFormat, jsonSold.getJsonArray(SALES_KEY));
			boatAssists = MarketSoldData.jsonArrayToList(dataFormat, jsonSold.getJsonArray(BOAT_ASSISTS_KEY));

			//if we need to remove invalidated itemDefinitions.
			if (removeInvalids)
			{
				// Keys are collected first because a SortedDictionary cannot be changed while it
				// is enumerated.
				List<int> removeListings = new List<int>();
				foreach (KeyValuePair<int, MarketListing> pair in listings)
				{
					if (!GameServerState.Instance.getStaticData().itemList().ContainsKey(pair.Value.itemId))
					{
						removeListings.Add(pair.Key);
					}
				}

				//now remove these keys
				foreach (int key in removeListings)
				{
					listings.Remove(key);
					// The boat request in the same slot goes too, whatever its own item id.
					boatRequests.Remove(key);
				}
			}

			// Runs after filtering, so sale records for removed listings are dropped as well.
			cleanup();

		}

		/// <summary>
		/// Example: listings {1, 3} with soldItems {1, 2} leaves soldItems {1}; boatAssists are
		/// trimmed the same way against boatRequests.
		/// </summary>
		public void cleanup()
		{

			List<int> removeKeys = new List<int>();

			foreach (var pair in soldItems)
			{
				if (!listings.ContainsKey(pair.Key))
				{
					removeKeys.Add(pair.Key);
				}
			}
			foreach (int key in removeKeys)
			{
				soldItems.Remove(key);
			}

			removeKeys.Clear();

			foreach (var pair in boatAssists)
			{
				if (!boatRequests.ContainsKey(pair.Key))
				{
					removeKeys.Add(pair.Key);
				}
			}
			foreach (int key in removeKeys)
			{
				boatAssists.Remove(key);
			}

		}

		public JsonObject toJson()
		{
			return toJson(false);
		}
		public JsonObject toJson(bool removeInvalids)
		{
			JsonObjectBuilder cacheData = getJsonFactory().createObjectBuilder();
			cacheJson(cacheData, removeInvalids);
			cacheJsonSold(cacheData);
			return cacheData.build();
		}

		public JsonObject cacheJson()
		{
			return cacheJson(false);
		}
		public JsonObject cacheJson(bool removeInvalids)
		{
			JsonObjectBuilder cacheData = getJsonFactory().createObjectBuilder();
			cacheJson(cacheData, removeInvalids);
			return cacheData.build();
		}

		public JsonObject cacheJsonSold()
		{

			JsonObjectBuilder sold = getJsonFactory().createObjectBuilder();
			cacheJsonSold(sold);
			return sold.build();
		}

		protected void cacheJson(JsonObjectBuilder json)
		{
			cacheJson(json, false);
		}

		protected void cacheJson(JsonObjectBuilder json, bool removeInvalids)
		{

			// Trims sold and assist records before writing, so toJson's following cacheJsonSold
			// writes only records that still have a slot.
			cleanup();
			if (owner != null)
			{
				json.add(OWNER_KEY, owner.toJson());
			}
			json.add(SIZE_KEY, size);
			json.add(ITEMS_KEY, MarketListing.listToJsonArray(listings, removeInvalids));
			json.add(BOAT_REQUESTS_KEY, MarketListing.listToJsonArray(boatRequests, removeInvalids));
			// Written even when lastModified is still the invalid time.
			json.add(LAST_MODIFIED_KEY, lastModified.getLong());
		}

		protected void cacheJsonSold(JsonObjectBuilder json)
		{
			json.add(SALES_KEY, MarketSoldData.listToJsonArray(soldItems));
			json.add(BOAT_ASSISTS_KEY, MarketSoldData.listToJsonArray(boatAssists));
		}

		public bool isSold(int slot)
		{
			return soldItems.ContainsKey(slot);
		}

		public bool isAssisted(int slot)
		{
			// An assist counts only while the matching boat request still exists.
			return boatAssists.ContainsKey(slot) && boatRequests.ContainsKey(slot);
		}

	}

}
