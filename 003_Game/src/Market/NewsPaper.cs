/*
 * Builds a market news paper, an ordered list of PaperListing ads that pair a listing with its
 * owner. It reads either of two JSON layouts: an array of ad objects under ADS_KEY, or one
 * parallel array per field. toJson picks the layout from the client version number. Both
 * directions can drop ads whose item id is absent from the static item list.
 */
namespace Market
{
	using System.Collections.Generic;

	using GameServerState = Game.GameServerState;
	using javax.json;

	public class NewsPaper
	{
		[System.ObsoleteAttribute]
		protected const string ADS_KEY = "ads"; // older clients get the news paper as json array inside a json object

		protected const string USERIDS_KEY = "users";
		protected const string NAMES_KEY = "names";
		protected const string SLOTS_KEY = "slots";
		protected const string ITEMS_KEY = "items";
		protected const string COUNTS_KEY = "counts";
		protected const string PRICES_KEY = "prices";

		public List<PaperListing> ads;

		public NewsPaper()
		{
			ads = new List<PaperListing>();
		}

		public NewsPaper(int dataFormat, JsonObject json) : this(dataFormat, json, false)
		{}


		public NewsPaper(int dataFormat, JsonObject json, bool removeInvalids)
		{
			ads = new List<PaperListing>();
			// The presence of ADS_KEY selects the object-per-ad layout; otherwise all six column
			// arrays are required.
			if (json.containsKey(ADS_KEY))
			{
				JsonArray items = json.getJsonArray(ADS_KEY);
				for (int i = 0; i < items.size(); i++)
				{
					PaperListing listing = new PaperListing(dataFormat, items.getJsonObject(i));
					if (!removeInvalids || GameServerState.Instance.getStaticData().itemList().ContainsKey(listing.listing.itemId))
					{
						ads.Add(listing);
					}
				}

			}
			// Column-wise format: one array per field
			else
			{
				// Order important: These must be in the desired sort order to be compatible with existing CT results
				JsonArray jsonUserIDs = json.getJsonArray(USERIDS_KEY);
				JsonArray jsonNames = json.getJsonArray(NAMES_KEY);
				JsonArray jsonSlots = json.getJsonArray(SLOTS_KEY);
				JsonArray jsonItems = json.getJsonArray(ITEMS_KEY);
				JsonArray jsonCounts = json.getJsonArray(COUNTS_KEY);
				JsonArray jsonPrices = json.getJsonArray(PRICES_KEY);

				// The user id column sets the row count, so every other column must be at least
				// that long.
				for (int i = 0; i < jsonUserIDs.size(); i++)
				{
					MarketOwner owner = new MarketOwner();
					owner.user = jsonUserIDs.getString(i);
					owner.playerName = jsonNames.getString(i);
					// The column layout has no advertise column, so these listings get 0.
					MarketListing listing = new MarketListing(jsonSlots.getInt(i), jsonItems.getInt(i), jsonCounts.getInt(i), jsonPrices.getInt(i), 0);
					PaperListing sale = new PaperListing(listing, owner);
					if (!removeInvalids || GameServerState.Instance.getStaticData().itemList().ContainsKey(listing.itemId))
					{
						ads.Add(sale);
					}
				}
			}
		}

		public JsonObject toJson(int clientVersion)
		{
			return toJson(clientVersion, false);
		}

		public JsonObject toJson(int clientVersion, bool removeInvalids)
		{

			JsonBuilderFactory builderFactory = PlayerMarket.getJsonFactory();
			JsonObjectBuilder cacheData = builderFactory.createObjectBuilder();

			// Example: version 8141 gets the ADS_KEY layout and 8142 gets the columns;
			// removeInvalids is applied only in the column branch.
			if (clientVersion <= 8141)
			{
				// Older clients use json array to json object
				JsonArrayBuilder ads = builderFactory.createArrayBuilder();
				foreach (PaperListing listing in this.ads)
				{
					ads.add(listing.toJson());
				}
				cacheData.add(ADS_KEY, ads);

			}
			else
			{
				// Newer clients use one array per field
				// Order important: These must be in the desired sort order to be compatible with existing CT results
				JsonArrayBuilder jsonUserIDs = builderFactory.createArrayBuilder();
				JsonArrayBuilder jsonNames = builderFactory.createArrayBuilder();
				JsonArrayBuilder jsonSlots = builderFactory.createArrayBuilder();
				JsonArrayBuilder jsonItems = builderFactory.createArrayBuilder();
				JsonArrayBuilder jsonCounts = builderFactory.createArrayBuilder();
				JsonArrayBuilder jsonPrices = builderFactory.createArrayBuilder();

				for (int i = 0; i < ads.Count; i++)
				{
					PaperListing listing = ads[i];
					//if we need to remove invalidated itemDefinitions.
					if (!removeInvalids || GameServerState.Instance.getStaticData().itemList().ContainsKey(listing.listing.itemId))
					{
						// Null owner fields become empty strings so every column keeps one entry
						// per kept ad.
						if (listing.owner.user != null)
						{
							jsonUserIDs.add(listing.owner.user);
						}
						else
						{
							jsonUserIDs.add(string.Empty);
						}
						if (listing.owner.playerName != null)
						{
							jsonNames.add(listing.owner.playerName);
						}
						else
						{
							jsonNames.add(string.Empty);
						}
						jsonSlots.add(listing.listing.marketSlot);
						jsonItems.add(listing.listing.itemId);
						jsonCounts.add(listing.listing.count);
						// Advertise values are not written in the column layout.
						jsonPrices.add(listing.listing.price);
					}
				}

				cacheData.add(USERIDS_KEY, jsonUserIDs);
				cacheData.add(NAMES_KEY, jsonNames);
				cacheData.add(SLOTS_KEY, jsonSlots);
				cacheData.add(ITEMS_KEY, jsonItems);
				cacheData.add(COUNTS_KEY, jsonCounts);
				cacheData.add(PRICES_KEY, jsonPrices);
			}
			return cacheData.build();
		}
	}
}
