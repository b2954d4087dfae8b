/// <summary>
/// DatabaseIDGenerator for Offer records, adding nothing to the base class.
/// </summary>
public class AllOffers : DatabaseIDGenerator<Game.Shared.Offer>
{
	public AllOffers ()
	{
	}
}
