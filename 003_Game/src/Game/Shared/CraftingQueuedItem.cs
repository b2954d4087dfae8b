/*
 * One queue entry: a recipe id and its duration in seconds after any time modifier, stored in JSON
 * under recipe and total; the JSON constructor does not use dataFormat.
 */
namespace Game.Shared
{
public class CraftingQueuedItem
{
	protected const string RECIPE_KEY = "recipe";
	protected const string TOTAL_TIME_KEY = "total";

	public int recipeId;
	public int totalTime;

	public CraftingQueuedItem( int recipeID, int totalTime)
	{
		this.recipeId = recipeID;
		this.totalTime = totalTime;
	}
	public CraftingQueuedItem( int dataFormat, javax.json.JsonObject json)
	{
		this.recipeId = json.getInt(RECIPE_KEY);
		this.totalTime = json.getInt(TOTAL_TIME_KEY);
	}
	public javax.json.JsonObject toJson()
	{
		javax.json.JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
		builder.add(RECIPE_KEY, this.recipeId);
		builder.add(TOTAL_TIME_KEY, this.totalTime);

		return builder.build();
	}
}
}
