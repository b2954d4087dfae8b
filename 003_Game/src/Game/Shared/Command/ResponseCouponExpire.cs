/*
 * Server response announcing that a coupon has expired. It carries the expired coupon's id and the
 * coupon list's new version number as plain ints in the JSON. Processing logs the id and removes
 * that coupon through GameServerState.removeCoupon.
 */
using System.Collections.Generic;

namespace Game.Shared.Command {
    public class ResponseCouponExpire : ServerCommandResponse {
        /// <summary>
        /// Declared in this class, while COUPONS_ID_KEY comes from a base type.
        /// </summary>
        protected const string EXPIRED_COUPON_ID_KEY = "expired_coupon_id";

        public const int commandCode = 335;
        public int updatedCouponsVersionId;
        public int expiredCouponId;

        public ResponseCouponExpire() : base() {
        }

        #region Serializers

        public override int commandType() {
            return ResponseCouponExpire.commandCode;
        }

        public override string commandName() {
            return "coupon_expire_response";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(COUPONS_ID_KEY, this.updatedCouponsVersionId);
            json.add(EXPIRED_COUPON_ID_KEY, this.expiredCouponId);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.updatedCouponsVersionId = json.getInt(COUPONS_ID_KEY);
            // Both keys are read with getInt and no presence check, so each is required in the
            // payload.
            this.expiredCouponId = json.getInt(EXPIRED_COUPON_ID_KEY);
        }

        #endregion

        #region Server Reward

        public override System.Collections.Generic.IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player) {
            return null;
        }

        public override int diamondCost(PlayerState player) {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            GameServerState.debugPrintCommand("removing coupon ID:{0} at time: {1}",
                this.expiredCouponId, this.when.getLong());
            GameServerState.Instance.removeCoupon(this.expiredCouponId);
        }

        #endregion
    }
}
