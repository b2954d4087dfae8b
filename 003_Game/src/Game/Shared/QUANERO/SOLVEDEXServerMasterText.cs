using System;

namespace Game.Shared.QUANERO
{
	using System.Collections.Generic;

	/**
	 * This class is used to store all strings used in the game within a single database entry
	 */
	using javax.json;

	/// <summary>
	/// All localized strings of one entry, keyed by language code, plus a "timestamp" field sharing
	/// the same top-level object.
	/// </summary>
	public class SOLVEDEXServerMasterText
	{

		// Identifiers used for searching from using json
		protected const string TIMESTAMP_KEY = "timestamp";

		// This class is used for convenience to store the information within this type of message item
		public class LanguageData
		{
			public System.Collections.Generic.SortedDictionary<string, string> data = new System.Collections.Generic.SortedDictionary<string, string>();

			public LanguageData()
			{
			}

			// Return the string related to the input key
			public string getString(string key)
			{
				if (!data.ContainsKey(key))
				{
					return null;
				}

				return data[key];
			}
		}

		// All localized versions of this text item
		public System.Collections.Generic.SortedDictionary<string, SOLVEDEXServerMasterText.LanguageData> languages = new System.Collections.Generic.SortedDictionary<string, SOLVEDEXServerMasterText.LanguageData>();
		protected int timestamp = 0;

		/**
		 * Construct this based on a JsonObject
		 * @param json the jsonObject to draw values from
		 */
		public SOLVEDEXServerMasterText(int dataFormat, JsonObject quaneroJson)
		{

			// Every top-level key except "timestamp" is treated as a language whose value is a
			// string map; any other non-object value makes the read fail.
			foreach (string language in quaneroJson.keySet())
			{
				if (language.CompareTo(TIMESTAMP_KEY) == 0)
				{
					timestamp = quaneroJson.getInt(language);
					continue;
				}

				JsonObject jsonLanguageData = quaneroJson.getJsonObject(language);
				LanguageData newInfo = new LanguageData();
				foreach (string key in jsonLanguageData.keySet())
				{
					// Add throws on duplicate keys, but keys inside one JSON object are already
					// unique.
					newInfo.data.Add(key, jsonLanguageData.getString(key));
				}
				languages.Add(language, newInfo);

			}
		}

		/**
		 * @return the timestamp of this master text entry, as a UTC seconds since 1970 entry.
		 */
		public int getTimestamp()
		{
			return timestamp;
		}

		/**
		 * Set the timestamp of this master text entry, as a UTC seconds since 1970 entry.
		 */
		public void setTimestamp(int time)
		{
			timestamp = time;
		}

		/**
		 * Generate a json from this class
		 */
		public JsonObjectBuilder toJson()
		{
			JsonObjectBuilder json = GameServerStateBase.getJsonFactory().createObjectBuilder();
			json.add(TIMESTAMP_KEY, timestamp);
			foreach (string language in languages.Keys)
			{

				JsonObjectBuilder jsonLanguageData = GameServerStateBase.getJsonFactory().createObjectBuilder();
				LanguageData info = languages[language];
				foreach (string key in info.data.Keys)
				{
					jsonLanguageData.add(key, info.data[key]);
				}
				json.add(language, jsonLanguageData);
			}
			return json;

		}

		/**
		 * Return all languages contained in this entry
		 * @return the list of language keys as strings
		 */
		public string[] getLanguages()
		{
			int c = 0;
			string[] langs = new string[languages.Count];
			foreach (string name in languages.Keys)
			{
				langs[c++] = name;
			}
			return langs;
		}

		/**
		 * Return the string in the requested language
		 * @param key the key to find a message in
		 * @param language the language key
		 * @return the string in the requested language, or null if the language is unknown
		 */
		public string getString(string key, string language)
		{
			if (!languages.ContainsKey(language))
			{
				return null;
			}
			LanguageData data = languages[language];
			return data.getString(key);
		}

		/**
		 * Return the string in every language of this entry
		 * @param key the key to find a message in. If null, every language maps to an empty string.
		 * @return the strings keyed by language
		 */
		public SortedDictionary<string, string> getStringInAllLanguages(string key)
		{
			SortedDictionary<string, string> returnStrings = new SortedDictionary<string, string>();
			if (key == null)
			{
				foreach (string language in languages.Keys)
				{
					returnStrings.Add(language, string.Empty);
				}
				return returnStrings;
			}
			foreach (string language in languages.Keys)
			{
				LanguageData data = languages[language];
				returnStrings.Add(language, data.getString(key));
			}

			return returnStrings;
		}

		// Backwards compatibility for clients that use numeric keys.
		public string getString(int oldKey, string language)
		{
			switch (oldKey)
			{
				case 53:
					return getString("ADMIN_MESSAGE_BROKEN", language);
				case 26:
					return getString("TEST_ADMIN_SUBJECT_001", language);
				case 54:
					return getString("TEST_ADMIN_SUBJECT_005", language);
				//tapjoy and purchase
				case 38:
					return getString("SUBJECT_TAPJOY_REWARD", language);
				case 40:
					return getString("MESSAGE_REWARD_TEXT", language);
				case 41:
					return getString("SUBJECT_PURCHASE_RECEIPT", language);
				case 42:
					return getString("MESSAGE_PURCHASE_RECEIPT", language);
				case 58:
					return getString("SUBJECT_SUPERSONIC_REWARD", language);
				case 59:
					return getString("SUBJECT_ADCOLONY_REWARD", language);
			}
			return string.Empty;
		}

		// Backwards compatibility for client strings with numeric keys.
		public SortedDictionary<string, string> getStringInAllLanguages(int oldKey)
		{
			switch (oldKey)
			{
				case 53:
					return getStringInAllLanguages("ADMIN_MESSAGE_BROKEN");
				case 26:
					return getStringInAllLanguages("TEST_ADMIN_SUBJECT_001");
				case 54:
					return getStringInAllLanguages("TEST_ADMIN_SUBJECT_005");
				//tapjoy and purchase
				case 38:
					return getStringInAllLanguages("SUBJECT_TAPJOY_REWARD");
				case 40:
					return getStringInAllLanguages("MESSAGE_REWARD_TEXT");
				case 41:
					return getStringInAllLanguages("SUBJECT_PURCHASE_RECEIPT");
				case 42:
					return getStringInAllLanguages("MESSAGE_PURCHASE_RECEIPT");
				case 58:
					return getStringInAllLanguages("SUBJECT_SUPERSONIC_REWARD");
				case 59:
					return getStringInAllLanguages("SUBJECT_ADCOLONY_REWARD");
			}
			return new SortedDictionary<string, string>();
		}

	}

}
