/*
 * Identifies a market's owner by user id and player name and converts that pair to and from JSON.
 * Missing keys on load and null fields on save both become empty strings.
 */
using System;

namespace Market
{

	using java.io;

	using javax.json;

	public class MarketOwner : Serializable
	{
		private const long serialVersionUID = 1L;

		protected const string USER_KEY = "user";
		protected const string NAME_KEY = "name";

		public string user;
		public string playerName;

		public MarketOwner()
		{
			this.user = string.Empty;
			this.playerName = string.Empty;
		}

		public MarketOwner(string userName, string playerName)
		{
			this.user = userName;
			this.playerName = playerName;
		}

		public MarketOwner(int dataFormat, JsonObject json)
		{

			// A missing key yields an empty string rather than null, so a partly filled object
			// still loads.
			if (json.containsKey(USER_KEY))
			{
				user = json.getString(USER_KEY);
			}
			else
			{
				user = string.Empty;
			}
			if (json.containsKey(NAME_KEY))
			{
				this.playerName = json.getString(NAME_KEY);
			}
			else
			{
				this.playerName = string.Empty;
			}
		}

		public JsonObject toJson()
		{
			JsonObjectBuilder jsonBuilder = PlayerMarket.getJsonFactory().createObjectBuilder();
			// Null fields are written as empty strings, so the output always carries both keys.
			if (user != null)
			{
				jsonBuilder.add(USER_KEY, user);
			}
			else
			{
				jsonBuilder.add(USER_KEY, string.Empty);
			}
			if (playerName != null)
			{
				jsonBuilder.add(NAME_KEY, playerName);
			}
			else
			{
				jsonBuilder.add(NAME_KEY, string.Empty);
			}
			return jsonBuilder.build();
		}
	}

}
