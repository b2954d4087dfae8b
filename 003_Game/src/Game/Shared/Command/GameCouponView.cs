/*
 * Defines the coupon view command, which carries a single coupon version number to JSON and back
 * and otherwise leaves the player alone. Validation unconditionally succeeds, it has no reward,
 * item cost or diamond cost, and its processing step is empty.
 */
using System.Collections.Generic;

namespace Game.Shared.Command {
    /**
     * Called any time the user resyncs with the server, should always return the up to date coupon list.
     * */
    public class GameCouponView : UnauthenticatedServerCommand {
        public const int commandCode = 330;
        /// <summary>
        /// Version number of the coupon list the sender holds. It is written and read under
        /// COUPONS_ID_KEY, and stays at zero when the command is built with either constructor.
        /// </summary>
        private int couponsVersionId;

        public GameCouponView(ServerTime when) : base(when) {
        }

        public GameCouponView() : base() { }

        #region Serializers

        public override int commandType() {
            return GameCouponView.commandCode;
        }

        public override string commandName() {
            return "coupon_view";
        }

        public override javax.json.JsonObjectBuilder buildJson() {
            javax.json.JsonObjectBuilder json = base.buildJson();
            json.add(COUPONS_ID_KEY, this.couponsVersionId);
            return json;
        }

        public override void fromJson(javax.json.JsonObject json) {
            base.fromJson(json);
            // getInt is called with no containsKey check, unlike the optional advertise field in
            // the market commands, so the key is required in the payload.
            this.couponsVersionId = json.getInt(COUPONS_ID_KEY);
        }

        #endregion

        #region Server Validation and Reward

        protected override ValidationCode checkValidity(PlayerState player) {
            return ValidationCode.SUCCESS;
        }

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

        }

        #endregion
    }
}
