/*
 * Holds a device's identity for authentication, made of an id string, a platform string and a map
 * of further identifiers, and converts it to and from a JSON object. Each field is optional. The
 * JSON constructor sets only the keys that are present, and toJson writes only the fields that are
 * non-null, so absent fields stay absent across a round trip. The class implements
 * java.io.Serializable with a fixed serialVersionUID.
 */
using System;
using System.Collections.Generic;

using javax.json;

namespace Game.Shared
{
	public class AuthDevice : java.io.Serializable
	{
		private const long serialVersionUID = 1L;

		protected const string DEVICE_KEY = "solvedex_device_id";
		protected const string PLATFORM_KEY = "platform";
		protected const string IDS_KEY = "device_identifiers";

		// Constructors.

		public AuthDevice(string deviceID, string platform, Dictionary<string, string> identifiers)
		{
			solvedexDeviceId = deviceID;
			this.platform = platform;
			deviceIdentifiers = identifiers;
		}

		public AuthDevice(JsonObject json)
		{
			if (json.containsKey(DEVICE_KEY))
			{
				solvedexDeviceId = json.getString(DEVICE_KEY);
			}
			if (json.containsKey(PLATFORM_KEY))
			{
				platform = json.getString(PLATFORM_KEY);
			}
			if (json.containsKey(IDS_KEY))
			{
				// Builds a fresh map from the nested JSON object, whose keys are unique, so Add
				// never meets a repeated key here.
				deviceIdentifiers = new Dictionary<string, string>();
				JsonObject ids = json.getJsonObject(IDS_KEY);
				foreach(string key in ids.keySet())
				{
					deviceIdentifiers.Add(key, ids.getString(key));
				}
			}
		}

		// JSON.

		public JsonObject toJson()
		{
			JsonObjectBuilder json = PlayerInfoBase.GetJsonFactory().createObjectBuilder();
			if (solvedexDeviceId != null)
			{
				json.add(DEVICE_KEY, solvedexDeviceId);
			}
			if (platform != null)
			{
				json.add(PLATFORM_KEY, platform);
			}
			if (deviceIdentifiers != null)
			{
				JsonObjectBuilder ids = PlayerInfoBase.GetJsonFactory().createObjectBuilder();
				foreach (var pair in deviceIdentifiers)
				{
					ids.add(pair.Key, pair.Value);
				}
				json.add(IDS_KEY, ids);
			}
			return json.build();
		}

		public string solvedexDeviceId { get; private set; }
		public string platform { get; private set; }
		public Dictionary<string, string> deviceIdentifiers { get; private set; }

		public bool hasDeviceIdentifiers()
		{
			// True only when the map exists and has at least one entry, so an empty identifiers
			// object read from JSON still counts as none.
			return deviceIdentifiers != null && deviceIdentifiers.Count > 0;
		}
	}
}
