
/*
 * Carries an md5 string, a version string and session and sequence indices to and from JSON. md5
 * and version are optional in both directions: absent keys leave null, and null fields are omitted
 * on write.
 */
using javax.json;


using UnityEngine;
using UnityEngine.Assertions;


namespace Game.Shared {
	public class StateSync {
		protected const string MD5_KEY = "md5";
		protected const string VERSION_KEY = "version";
		protected const string SESSION_INDEX_KEY = "session";
		protected const string SEQUENCE_INDEX_KEY = "sequence";

		public string md5;
		public string version;
		/// <summary>
		/// Both indices default to 0 with the parameterless constructor.
		/// </summary>
		public int sessionIndex;
		public int sequenceIndex;

		public StateSync() {
		}

		public StateSync(JsonObject json) {
			if (json.containsKey(MD5_KEY)) {
				this.md5 = json.getString(MD5_KEY);
			}

			if (json.containsKey(VERSION_KEY)) {
				this.version = json.getString(VERSION_KEY);
			}

			// Session and sequence are read unconditionally, with no fallback values.
			this.sessionIndex = json.getInt(SESSION_INDEX_KEY);
			this.sequenceIndex = json.getInt(SEQUENCE_INDEX_KEY);
		}

		public JsonObject toJson() {
			JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

			if (md5 != null) {
				builder.add(MD5_KEY, this.md5);
			}
			if (version != null) {
				builder.add(VERSION_KEY, this.version);
			}

			// Both indices are always written, even when still 0.
			builder.add(SESSION_INDEX_KEY, this.sessionIndex);
			builder.add(SEQUENCE_INDEX_KEY, this.sequenceIndex);

			return builder.build();
		}

	}
}
