/*
 * Game-side PlayerInfoBase subclass whose constructors forward to the base and add nothing.
 */
using Game.Shared;

namespace Game
{
    public class PlayerInfo : PlayerInfoBase
    {
        public PlayerInfo()
        {
        }
        public PlayerInfo(int dataFormat, javax.json.JsonObject json)
                : base(dataFormat, json)
        {
        }
    }
}
