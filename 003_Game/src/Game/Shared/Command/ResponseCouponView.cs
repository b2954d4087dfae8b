/*
 * Server response that delivers the current coupon set with its version number and installs both
 * into GameServerState when processed. The coupons are kept as a SortedDictionary of Offer and
 * converted to and from a JSON array by Offer's helpers, stored beside the version under
 * COUPONS_ID_KEY.
 */
namespace Game.Shared.Command
{
    using System.Collections.Generic;
    using javax.json;
    using Game.Shared;

    public class ResponseCouponView : ServerCommandResponse
    {
        public const int commandCode = 331;
        public SortedDictionary<int, Offer> coupons;
        public int couponsVersionId;

        public ResponseCouponView()
        {
        }

        public override int commandType() => 
            331;

        public override string commandName() => 
            "coupon_view_response";

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            builder.add(COUPONS_ID_KEY, this.couponsVersionId);
            builder.add(COUPONS_KEY, Offer.dictToJsonArray(this.coupons));
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            this.couponsVersionId = json.getInt(COUPONS_ID_KEY);
            // Both keys are read with javax.json getters, which fail when a key is missing; the
            // array is rebuilt into a dictionary by Offer.jsonArrayToDict.
            this.coupons = Offer.jsonArrayToDict(-1, json.getJsonArray(COUPONS_KEY));
        }

        public override IList<InventoryEntity> reward(PlayerState player) => 
            null;

        public override List<InventoryEntity> cost(PlayerState player) => 
            null;

        public override int diamondCost(PlayerState player) => 
            0;

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            GameServerState.debugPrintCommand("coupon view response with version:{0} at time: {1}", new object[] { this.couponsVersionId, this.when.getLong() });
            // The version and the coupon set are handed over together in a single setCoupons call.
            GameServerState.Instance.setCoupons(this.couponsVersionId, this.coupons);
        }
    }
}
