/*
 * Describes one item offered in a market slot (item id, count, price, advertise value). Single
 * listings use a keyed JSON object, while whole slot-keyed collections are packed into compact
 * positional arrays. Both collection converters can drop listings whose item id is missing from
 * the server's static item list when removeInvalids is set.
 */
namespace Market
{
	using System.Collections.Generic;

	using java.io;

	using GameServerState = Game.GameServerState;
	using javax.json;

	public class MarketListing : Serializable
	{
		private const long serialVersionUID = 1L;

		protected const string SLOT_KEY = "slot";
		protected const string ITEM_KEY = "item";
		protected const string COUNT_KEY = "count";
		protected const string PRICE_KEY = "price";
		protected const string ADVERTISE_KEY = "advertise";

		public int marketSlot;
		public int itemId;
		public int count;
		public int price;
		public int advertise;

		public MarketListing(int dataFormat, JsonObject json)
		{
			marketSlot = json.getInt(SLOT_KEY);
			itemId = json.getInt(ITEM_KEY);
			count = json.getInt(COUNT_KEY);
			price = json.getInt(PRICE_KEY);
			advertise = json.getInt(ADVERTISE_KEY);
		}

		/// <summary>
		/// Positional form [slot, item, count, price, advertise]; an array of four elements leaves
		/// advertise at 0.
		/// </summary>
		protected MarketListing(int dataFormat, JsonArray item)
		{
			marketSlot = item.getInt(0);
			itemId = item.getInt(1);
			count = item.getInt(2);
			price = item.getInt(3);
			if (item.size() >= 5)
			{
				advertise = item.getInt(4);
			}
		}

		public MarketListing(int marketSlot, int itemID, int count, int price, int advertise)
		{
			this.marketSlot = marketSlot;
			this.itemId = itemID;
			this.count = count;
			this.price = price;
			this.advertise = advertise;
		}

		public JsonObjectBuilder toJson()
		{
			JsonObjectBuilder listing = PlayerMarket.getJsonFactory().createObjectBuilder();
			listing.add(SLOT_KEY, marketSlot);
			listing.add(ITEM_KEY, itemId);
			listing.add(COUNT_KEY, count);
			listing.add(PRICE_KEY, price);
			listing.add(ADVERTISE_KEY, advertise);
			return listing;
		}

		public static JsonArray listToJsonArray(SortedDictionary<int, MarketListing> list)
		{
			return listToJsonArray(list, false);
		}

		public static JsonArray listToJsonArray(SortedDictionary<int, MarketListing> list, bool removeInvalids)
		{
			// Entries come out in ascending slot order because the input is a SortedDictionary;
			// each becomes a five-element array matching the positional constructor.
			JsonArrayBuilder cacheItems = PlayerMarket.getJsonFactory().createArrayBuilder();
			foreach (KeyValuePair<int, MarketListing> item in list)
			{
				//if we need to remove invalidated itemDefinitions.
				if (!removeInvalids || GameServerState.Instance.getStaticData().itemList().ContainsKey(item.Value.itemId))
				{
					JsonArrayBuilder data = PlayerMarket.getJsonFactory().createArrayBuilder();
					data.add(item.Value.marketSlot);
					data.add(item.Value.itemId);
					data.add(item.Value.count);
					data.add(item.Value.price);
					data.add(item.Value.advertise);
					cacheItems.add(data);
				}
			}
			return cacheItems.build();
		}

		public static SortedDictionary<int, MarketListing> jsonArrayToList(int dataFormat, JsonArray contents)
		{
			return jsonArrayToList(dataFormat, contents, false);
		}

		public static SortedDictionary<int, MarketListing> jsonArrayToList(int dataFormat, JsonArray contents, bool removeInvalids)
		{

			SortedDictionary<int, MarketListing> list = new SortedDictionary<int, MarketListing>();

			for (int i = 0; i < contents.size(); i++)
			{
				JsonArray item = contents.getJsonArray(i);
				// The listing is built before the validity check, so a malformed element fails
				// here even if it would have been filtered out.
				MarketListing listing = new MarketListing(dataFormat, item);
				//if we need to remove invalidated itemDefinitions.
				if (!removeInvalids || GameServerState.Instance.getStaticData().itemList().ContainsKey(listing.itemId))
				{
					// Keyed by element 0 (the slot); two elements with the same slot make
					// SortedDictionary.Add throw.
					list.Add(item.getInt(0), listing);
				}
			}
			return list;
		}
	}
}
