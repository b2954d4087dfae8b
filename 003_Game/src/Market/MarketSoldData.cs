/*
 * Records who bought from a market slot (player name, slot value, optional fb id). A single record
 * uses a keyed JSON object, while a slot-keyed collection uses four-element arrays. An empty fb id
 * and a null one are treated as the same absent value.
 */
namespace Market
{
	using java.io;
	using System.Collections.Generic;

	using javax.json;

	public class MarketSoldData
	{
		protected const string NAME_KEY = "name";
		/// <summary>
		/// The slot number is stored under the key held in SLOT_KEY.
		/// </summary>
		protected const string SLOT_KEY = "level";
		protected const string FACEBOOK_KEY = "fb";

		public string playerName;
		public int slot;
		public string facebook;

		public MarketSoldData(string name, int slotId, string bookface)
		{
			playerName = name;
			slot = slotId;
			// An empty string becomes null, so toJson omits the fb key and listToJsonArray writes
			// an empty string again.
			if (bookface == string.Empty)
			{
				facebook = null;
			}
			else
			{
				facebook = bookface;
			}

		}
		public MarketSoldData(int dataFormat, JsonObject json)
		{
			if (json.containsKey(NAME_KEY))
			{
				playerName = json.getString(NAME_KEY);
			}
			else
			{
				playerName = string.Empty;
			}
			slot = json.getInt(SLOT_KEY);
			if (json.containsKey(FACEBOOK_KEY))
			{
				facebook = json.getString(FACEBOOK_KEY);
			}
		}
		/// <summary>
		/// Clears the buyer's identity but keeps the slot.
		/// </summary>
		public void empty()
		{
			facebook = null;
			playerName = string.Empty;
		}

		public JsonObject toJson()
		{
			JsonObjectBuilder jsonBuilder = PlayerMarket.getJsonFactory().createObjectBuilder();
			jsonBuilder.add(NAME_KEY, playerName);
			jsonBuilder.add(SLOT_KEY, slot);
			if (facebook != null)
			{
				jsonBuilder.add(FACEBOOK_KEY, facebook);
			}
			return jsonBuilder.build();
		}

		public static JsonArray listToJsonArray(SortedDictionary<int, MarketSoldData> list)
		{
			JsonArrayBuilder cacheItems = PlayerMarket.getJsonFactory().createArrayBuilder();
			foreach (KeyValuePair<int, MarketSoldData> item in list)
			{
				JsonArrayBuilder data = PlayerMarket.getJsonFactory().createArrayBuilder();
				// Array layout is [dictionary key, name, slot, fb]; null name or fb are written as
				// empty strings to keep four positions.
				data.add(item.Key);
				if (item.Value.playerName == null)
				{
					data.add(string.Empty);
				}
				else
				{
					data.add(item.Value.playerName);
				}
				data.add(item.Value.slot);
				if (item.Value.facebook == null)
				{
					data.add(string.Empty);
				}
				else
				{
					data.add(item.Value.facebook);
				}
				cacheItems.add(data);
			}
			return cacheItems.build();
		}

		public static SortedDictionary<int, MarketSoldData> jsonArrayToList(int dataFormat, JsonArray contents)
		{

			SortedDictionary<int, MarketSoldData> list = new SortedDictionary<int, MarketSoldData>();
			for (int i = 0; i < contents.size(); i++)
			{
				JsonArray listing = contents.getJsonArray(i);
				// The dictionary key comes from element 0 and the slot field from element 2; an
				// empty fb string turns back into null through the constructor.
				list.Add(listing.getInt(0), new MarketSoldData(listing.getString(1), listing.getInt(2), listing.getString(3)));

			}
			return list;
		}
	}

}
