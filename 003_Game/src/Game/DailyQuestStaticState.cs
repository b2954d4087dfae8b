/*
 * Daily quest static state, built by the base from a data format and optional JSON.
 */
using javax.json;
using Game.Shared;

namespace Game
{
	public class DailyQuestStaticState : DailyQuestStaticStateBase
	{
		public DailyQuestStaticState(int dataFormat, JsonObject json) : base(dataFormat, json)
		{
		}
		public DailyQuestStaticState(int dataFormat) : base(dataFormat)
		{
		}
	}
}
