/*
 * Thin WorldEntityBase subclass whose constructors forward to the base.
 */
using javax.json;
using Game.Shared;

namespace Game {
	public class WorldEntity : WorldEntityBase {
		/// <summary>
		/// Protected, so only subclasses can use the parameterless form.
		/// </summary>
		protected WorldEntity() {
			// Default constructor
		}

		public WorldEntity(int dataFormat, JsonObject json, int islandID) : base(dataFormat, json, islandID) {
		}

		public WorldEntity(int databaseId, int instanceID) : base(databaseId, instanceID) {
		}
	}
}
