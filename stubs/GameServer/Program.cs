// Stand-in for the game's server: GameServer PORT ACCOUNTS_FOLDER listens on
// http://127.0.0.1:PORT/ and keeps each account as a JSON file in ACCOUNTS_FOLDER, until stopped.
using System;
using System.IO;
using UnityEngine;

namespace GameServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: GameServer PORT ACCOUNTS_FOLDER");
                return 1;
            }
            // The engine's folders are the program's own; its Resources hold the version file the
            // host ships.
            Engine.SetDataFolder(AppContext.BaseDirectory);
            Engine.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "data", "Resources");
            GameServer server = new GameServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("game server stand-in on " + server.Address + ", accounts in " + Path.GetFullPath(args[1]));
            server.Run();
            return 0;
        }
    }
}
