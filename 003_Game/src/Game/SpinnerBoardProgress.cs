/*
 * Game-side spinner board progress types that add nothing to their shared bases. Each constructor
 * passes its arguments straight to the matching base constructor: none, a random generator with a
 * database id, or a data format with JSON.
 */
using UnityEngine;

namespace Game {
    public class SpinnerBoardProgressHeader : Shared.SpinnerBoardProgressHeaderBase {
        public SpinnerBoardProgressHeader() : base() { }
        public SpinnerBoardProgressHeader(int dataFormat, javax.json.JsonObject json) : base(dataFormat, json) { }
    }

    public class SpinnerBoardProgress : Shared.SpinnerBoardProgressBase {

        public SpinnerBoardProgress(Shared.RNG rng, int databaseId) : base(rng, databaseId) { }
        public SpinnerBoardProgress(int dataFormat, javax.json.JsonObject json) : base(dataFormat, json) { }
    }
}
