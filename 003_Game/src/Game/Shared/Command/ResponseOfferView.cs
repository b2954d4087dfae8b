//--------------------------------------------------------------------------------
// ResponseOfferView.cs
//--------------------------------------------------------------------------------
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    /// <summary>
    /// Server response that carries the player's offers and their version id; buildJson and
    /// fromJson round-trip both under OFFERS_ID_KEY and OFFERS_KEY, and internalProcess hands them
    /// to the player state.
    /// </summary>
    public class ResponseOfferView : ServerCommandResponse
    {
        public const int commandCode = 331;

        ///////////////////////////////////////////////////////////////
        // data members

        public SortedDictionary<int, Offer> offers;
        /// <summary>
        /// Version id sent with the offer dictionary and passed along with it to player.setOffers.
        /// </summary>
        public int offersVersionId;

        ///////////////////////////////////////////////////////////////
        // methods

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "offer_view_response";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder result = base.buildJson();

            result.add(OFFERS_ID_KEY, offersVersionId);
            // The offers are written as a JSON array made by Offer.dictToJsonArray, added after
            // the base fields and the version id.
            result.add(OFFERS_KEY, Offer.dictToJsonArray(offers));

            return result;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);

            offersVersionId = json.getInt(OFFERS_ID_KEY);
            // The array is turned back into a dictionary keyed by int by Offer.jsonArrayToDict.
            offers = Offer.jsonArrayToDict(-1, json.getJsonArray(OFFERS_KEY));
        }

        /// <summary>
        /// Declared with new, so this hides the base checkValidity rather than overriding it: calls
        /// made through a base-typed reference reach the base method instead.
        /// </summary>
        protected new ServerCommand.ValidationCode checkValidity(PlayerState player)
        {
            return ServerCommand.ValidationCode.UNKNOWN_FAILURE;
        }

        /// <summary>
        /// The response grants nothing and costs nothing: reward and cost return null and
        /// diamondCost returns 0.
        /// </summary>
        public override List<InventoryEntity> reward(PlayerState player)
        {
            return null;
        }

        public override List<InventoryEntity> cost(PlayerState player)
        {
            return null;
        }

        public override int diamondCost(PlayerState player)
        {
            return 0;
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            // Logs the version and the command's when time before the offers are applied.
            GameServerState.debugPrintCommand("offer view response with version:{0} at time: {1}", new object[] { offersVersionId, when.getLong() });
            player.setOffers(offersVersionId, offers);
        }

    }   // class ResponseOfferView
}
