// Starts the game headless: host RUN_FOLDER [MAX_FRAMES] [--online PORT]. Prints the load screen's
// status texts, then the HUD's coins, diamonds and level and the island loaded. --online PORT makes
// the run folder's game play online against the game server at http://127.0.0.1:PORT/.
using System;
using System.Collections.Generic;
using Game;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        List<string> positional = new List<string>(args);
        int online = positional.IndexOf("--online");
        string port = online >= 0 && online + 1 < positional.Count ? positional[online + 1] : null;
        if (online >= 0)
        {
            positional.RemoveRange(online, port != null ? 2 : 1);
        }
        string runFolder = positional.Count > 0 ? positional[0] : "run";
        int maxFrames = positional.Count > 1 ? int.Parse(positional[1]) : 3000;
        MainGameHost.Setup(runFolder);
        if (port != null)
        {
            MainGameHost.PlayOnline(int.Parse(port));
        }
        bool loaded = MainGameHost.Boot(maxFrames, delegate(string text) { Console.WriteLine("status: " + text); });
        if (!loaded)
        {
            Console.WriteLine("the game did not finish loading within " + maxFrames + " frames");
            return 1;
        }
        // The HUD counts its coins and diamonds up over at most a second.
        Engine.RunFrames(2 * Engine.FramesPerSecond);
        HUDScript hud = UIManager.Instance.hud;
        Console.WriteLine("coins: " + hud.coinsLabel.text);
        Console.WriteLine("diamonds: " + hud.diamondLabel.text);
        Console.WriteLine("level: " + hud.levelLabel.text);
        IslandDataContainer current = GameStateManager.Instance.GetCurrentIsland();
        if (current == null)
        {
            // A player who has finished the tutorial starts a day with a spin on the star chart.
            Console.WriteLine("star chart loaded");
        }
        else
        {
            Island island = GameServerState.Instance.getActivePlayer().getIslandByID(current.getDatabaseID());
            int objects = 0;
            foreach (WorldEntity entity in island.getInstanceItems())
            {
                objects++;
            }
            Console.WriteLine("island: " + current.IslandInfo.getIslandName() + " (" + objects + " objects)");
            Console.WriteLine("island grid entities loaded: " + MainGameHost.IslandLoaded);
        }
        Engine.RunFrames(5);
        // The run ends as the player's program is closed: the engine quits (the game saves).
        Application.Quit();
        return 0;
    }
}
