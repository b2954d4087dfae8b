/*
 * Serializes a ServerCommand, code 330 and name "offer_view", that carries one offers version
 * number under OFFERS_ID_KEY. It passes validation for any player state, reports null reward and
 * cost lists and a diamond cost of zero, and its internalProcess changes nothing.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
  public class GameOfferView : ServerCommand
  {
    public const int commandCode = 330;

    /// <summary>
    /// Only fromJson assigns versionId, so a command made with either constructor serializes 0
    /// until it has been filled from JSON.
    /// </summary>
    private int versionId;

    public GameOfferView(ServerTime when) : base(when) {}
    public GameOfferView(){}

    public override int commandType() {return commandCode;}

    public override string commandName() {return "offer_view";}

    public override JsonObjectBuilder buildJson()
    {
      JsonObjectBuilder builder = base.buildJson();

      builder.add(OFFERS_ID_KEY, this.versionId);

      return builder;
    }

    public override void fromJson(JsonObject json)
    {
      base.fromJson(json);

      this.versionId = json.getInt(OFFERS_ID_KEY);
    }

    protected override ValidationCode checkValidity(PlayerState player)
    {
      return ValidationCode.SUCCESS;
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
    }
  }
}
