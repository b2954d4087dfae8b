/*
 * Thin subclass of VoterBoxBase whose constructors pass straight to the base.
 */
using Game.Shared;
using javax.json;

namespace Game {
	public class VoterBox : VoterBoxBase {
		public VoterBox() {
			// Default constructor
		}

		public VoterBox(int dataFormat, JsonObject json) : base(dataFormat, json) {
		}
	}
}
