/*
 * Game-side storage metadata with no added members; both constructors pass straight through to the
 * shared base.
 */
using UnityEngine;

namespace Game {
    public class StorageMeta : Shared.StorageMetaBase {
        public StorageMeta(int dataFormat, javax.json.JsonObject json) : base(dataFormat, json) {
        }

        public StorageMeta(int instance, int island) : base(instance, island) {
        }
    }
}
