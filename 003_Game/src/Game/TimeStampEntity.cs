/*
 * A time-stamp entity that stores only the id of its static definition. It resolves the
 * TimeStampStatic from the game server's static data on first access and caches it. getDatabaseID
 * returns that static id, and getStaticData goes through the same cached property.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Game {
    [System.Serializable]
    public class TimeStampEntity : Shared.TimeStampEntityBase {
        private     TimeStampStatic staticData_ = null;

        [SerializeField][ShowInInspector][ReadOnly][LabelText("StaticID")]
        private int staticID;

        public TimeStampEntity(int staticItemId, Shared.ServerTime time) : base(time) {
            this.staticID = staticItemId;
        }

        public override TimeStampStatic getStaticData() {
            return staticData;
        }

        public override int getDatabaseID() {
            return staticID;
        }

        [ShowInInspector]
        public TimeStampStatic     staticData {
            get {
                // The cache is filled whenever it is still null, so if the lookup yields null, the
                // next access looks it up again.
                if (staticData_ == null) {
                    staticData_ = GameServerState.Instance.getStaticData().timeStamp(staticID);
                }

                return staticData_;
            }

            // Setting the value keeps staticID in step with the cached asset.
            private set {
                staticData_ = value;
                staticID = value.getDatabaseID();
            }
        }
    }
}
