namespace Market
{
	/// <summary>
	/// Client-side state of a newspaper ad. A new PaperListing starts as LISTED; the client marks
	/// the player's own ads SOLD once its market no longer holds the same listing in that slot.
	/// </summary>
	public enum ListingStatus
	{
		LISTED,
		SOLD
	}
}
