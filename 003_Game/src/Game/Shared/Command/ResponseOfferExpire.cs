/*
 * Response command, code 335, that names an expired offer ID and the updated offers version
 * number, both as integers. fromJson reads them back, and internalProcess logs the removal and
 * passes both to player.removeOffer. Reward and cost are null, and the diamond cost is zero.
 */
using System.Collections.Generic;
using Game.Shared.Command;
using javax.json;

namespace Game.Shared.Command
{
  public class ResponseOfferExpire : ServerCommandResponse
  {
    public const int commandCode = 335;
    /// <summary>
    /// This key is local to this class, while the version number uses the shared OFFERS_ID_KEY.
    /// </summary>
    protected const string EXPIRED_OFFER_ID_KEY = "expired_offer_id";

    public int updatedOffersVersionId;
    public int expiredOfferId;


    public ResponseOfferExpire()
    {
    }

    public override int commandType() {return commandCode;}

    public override string commandName() {return "offer_expire_response";}

    public override JsonObjectBuilder buildJson()
    {
      JsonObjectBuilder builder = base.buildJson();
      builder.add(OFFERS_ID_KEY, updatedOffersVersionId);
      builder.add(EXPIRED_OFFER_ID_KEY, expiredOfferId);
      return builder;
    }

    public override void fromJson(JsonObject json)
    {
      base.fromJson(json);
      this.updatedOffersVersionId = json.getInt(OFFERS_ID_KEY);

      this.expiredOfferId = json.getInt(EXPIRED_OFFER_ID_KEY);
    }

    /// <summary>
    /// Declared with new, so it hides the base checkValidity rather than overriding it, and a call
    /// through a ServerCommandResponse reference does not reach this method.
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
      GameServerState.debugPrintCommand("removing offer ID:{0} at time: {1}",
                                               this.expiredOfferId, this.when.getLong());
      // The version number and the expired ID are passed together, in that order.
      player.removeOffer(updatedOffersVersionId, this.expiredOfferId);
    }
  }
}
