/*
 * Response command, code 333, that carries a new Offer and the offers version number that follows
 * it. fromJson rebuilds the Offer from the DATA_KEY object. internalProcess logs the offer ID and
 * hands the version and the offer to player.addOffer. It reports no reward or cost and a diamond
 * cost of zero.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
  public class ResponseOfferAdd : ServerCommandResponse
  {
    public const int commandCode = 333;

    public Offer offer;
    public int updatedOffersVersionId;

    public ResponseOfferAdd()
    {
    }

    public override int commandType() {return commandCode;}

    public override string commandName() {return "offer_add_response";}

    public override JsonObjectBuilder buildJson()
    {
      JsonObjectBuilder builder = base.buildJson();
      // offer must be set before buildJson runs, because it is serialized through offer.toJson.
      builder.add(DATA_KEY, offer.toJson());
      builder.add(OFFERS_ID_KEY, updatedOffersVersionId);
      return builder;
    }

    public override void fromJson(JsonObject json)
    {
      base.fromJson(json);
      this.updatedOffersVersionId = json.getInt(OFFERS_ID_KEY);
      offer = new Offer(-1, json.getJsonObject(DATA_KEY));
    }

    /// <summary>
    /// Declared with new, so this method hides the base checkValidity instead of overriding it, and
    /// calls through a base-typed reference reach the base version.
    /// </summary>
    protected new ValidationCode checkValidity(PlayerState player)
    {
      return ValidationCode.UNKNOWN_FAILURE;
    }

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
      GameServerState.debugPrintCommand("adding new offer ID:{0} at time:{1}", this.offer.getDatabaseID(),
                                                                                this.when.getLong());
      player.addOffer(updatedOffersVersionId, this.offer);
    }
  }
}
