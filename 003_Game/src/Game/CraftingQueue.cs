/*
 * Crafting queue; the empty constructor creates a new RNG, the JSON one doesn't.
 */
using javax.json;
using Game.Shared;

namespace Game
{
	public class CraftingQueue : CraftingQueueBase
	{
		public CraftingQueue() : base()
		{
			rng = new Shared.RNG();
		}
		public CraftingQueue(int dataFormat, JsonObject json) : base(dataFormat, json)
		{
		}
	}
}
