// Stand-in for the auth client plugin's game data types (namespace AuthClient): the per-account
// values the game hands to the sign-in service.
using System.Collections.Generic;

namespace AuthClient
{
    public class UserGameData
    {
        public string userGameId;
        public List<GameData> gameData;
    }

    public class GameData
    {
        public string key;
        public string value;
        public bool visible;

        public GameData(string key, string value, bool visible = true)
        {
            this.key = key;
            this.value = value;
            this.visible = visible;
        }
    }
}
