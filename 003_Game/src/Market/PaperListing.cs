/*
 * Pairs one market listing with its owner for the news paper, reading and writing both as nested
 * objects under OWNER_KEY and ITEM_KEY.
 */
namespace Market
{
	using javax.json;
	using Serializable = java.io.Serializable;

	public class PaperListing : Serializable
	{
		private const long serialVersionUID = 1L;
		protected const string OWNER_KEY = "owner";
		protected const string ITEM_KEY = "item";
		public MarketListing listing;
		public MarketOwner owner;
		public ListingStatus status;

		public PaperListing(MarketListing listing, MarketOwner owner)
		{
			this.listing = listing;
			this.owner = owner;

		}

		public PaperListing(int dataFormat, JsonObject json)
		{
			owner = new MarketOwner(dataFormat, json.getJsonObject(OWNER_KEY));
			// Uses the keyed-object form of MarketListing, not the positional array form.
			listing = new MarketListing(dataFormat, json.getJsonObject(ITEM_KEY));
		}

		public JsonObjectBuilder toJson()
		{
			JsonObjectBuilder listingJson = PlayerMarket.getJsonFactory().createObjectBuilder();
			listingJson.add(OWNER_KEY, owner.toJson());
			listingJson.add(ITEM_KEY, listing.toJson());
			return listingJson;
		}
	}
}
