/*
 * Favorite monster static state, built by the base from a data format and optional JSON.
 */
using javax.json;
using Game.Shared;

namespace Game
{
	public class FavoriteMonsterStaticState : FavoriteMonsterStaticStateBase
	{
		public FavoriteMonsterStaticState(int dataFormat, JsonObject json) : base(dataFormat, json)
		{
		}
		public FavoriteMonsterStaticState(int dataFormat) : base(dataFormat)
		{
		}
	}
}
