/*
 * Server response that delivers one new coupon together with the coupon list's new version number.
 * The coupon travels as a JSON object under DATA_KEY and is rebuilt as a Unity ScriptableObject on
 * reading. Processing hands both values to GameServerState.addCoupon.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared.Command {
    public class ResponseCouponAdd : ServerCommandResponse {
        public const int commandCode = 333;
        public Offer coupon;
        /// <summary>
        /// Written under COUPONS_ID_KEY, the same key GameCouponView uses for its version number.
        /// </summary>
        public int updatedCouponsVersionId;

        public ResponseCouponAdd() : base() {
        }

        #region Serializers

        public override int commandType() {
            return ResponseCouponAdd.commandCode;
        }

        public override string commandName() {
            return "coupon_add_response";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            // coupon must be set before serialization; the default constructor leaves it null.
            json.add(DATA_KEY, this.coupon.toJson());
            json.add(COUPONS_ID_KEY, this.updatedCouponsVersionId);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            this.updatedCouponsVersionId = json.getInt(COUPONS_ID_KEY);
            // ScriptableObject subclasses are created through ScriptableObject.CreateInstance, not
            // with new, before their fields are filled from JSON.
            this.coupon = (Offer)ScriptableObject.CreateInstance(typeof(Offer));
            this.coupon.fromJson(-1, json.getJsonObject(DATA_KEY));
        }

        #endregion

        #region Server Reward

        public override IList<InventoryEntity> reward(PlayerState player) {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player) {
            return null;
        }

        public override int diamondCost(PlayerState player) {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            GameServerState.debugPrintCommand("adding new coupon ID:{0} at time:{1}",
                this.coupon.getDatabaseID(), this.when.getLong());
            GameServerState.Instance.addCoupon(this.updatedCouponsVersionId, this.coupon);
        }

        #endregion
    }
}
