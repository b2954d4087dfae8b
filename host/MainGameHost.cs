// The start: does the engine's part for the MainGame scene. It maps the engine's folders under a run
// folder, ships the static catalogue into the streaming assets folder, the local DLC bundles
// and the Resources assets into the data folder, creates the scene's objects
// (described in data/Scenes/MainGame.json) and runs the frame loop
// until the game reports its load complete and the island is loaded.
using System;
using System.IO;
using UnityEngine;

public static class MainGameHost
{
    public const string SceneName = "MainGame";

    public static bool LoadComplete { get; private set; }

    // Set when the island's grid reports all its entities loaded (GameStartLoadScreen.onIslandLoadComplete).
    public static bool IslandLoaded { get; private set; }

    /// <summary>
    /// Sets the folders under runFolder and registers the MainGame scene's setup.
    /// </summary>
    public static void Setup(string runFolder)
    {
        Engine.Reset();
        Engine.SetDataFolder(runFolder);
        string catalogue = Path.Combine(AppContext.BaseDirectory, "data", AllData.DATA_FILE_NAME);
        File.Copy(catalogue, Path.Combine(Application.streamingAssetsPath, AllData.DATA_FILE_NAME), true);
        // The local asset bundles (manifest, master lookup data, assets) that GlobalLookupManager reads.
        string dlc = Path.Combine(Application.dataPath, "DLC");
        Directory.CreateDirectory(dlc);
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", "DLC")))
        {
            File.Copy(file, Path.Combine(dlc, Path.GetFileName(file)), true);
        }
        // The build's Resources assets that hold values (the client version).
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", "Resources")))
        {
            File.Copy(file, Path.Combine(Engine.ResourcesFolder, Path.GetFileName(file)), true);
        }
        LoadComplete = false;
        IslandLoaded = false;
        GameStartLoadScreen.onGameStartLoadComplete -= OnLoadComplete;
        GameStartLoadScreen.onGameStartLoadComplete += OnLoadComplete;
        GameStartLoadScreen.onIslandLoadComplete -= OnIslandLoaded;
        GameStartLoadScreen.onIslandLoadComplete += OnIslandLoaded;
        // The scene's objects and their inspector values (GameStartLoadScreen, GameServerSingleton,
        // GameStateStartUp, UIManager with the HUD, the NGUI root with its UI camera).
        Engine.RegisterScene(SceneName, Path.Combine(AppContext.BaseDirectory, "data", "Scenes", SceneName + ".json"));
    }

    /// <summary>
    /// Writes the per-user setting ServerSettings.serverEnabled on (the ProjectUserSettings asset
    /// in the run folder's Resources) and server.txt in its streaming assets, pointing the game
    /// at the game server on this machine's port; call after Setup. The run folder then plays
    /// online on every start.
    /// </summary>
    public static void PlayOnline(int port)
    {
        File.WriteAllText(Path.Combine(Engine.ResourcesFolder, "ProjectUserSettings.json"), "{ \"boolValues\": { \"ServerSettings.serverEnabled\": true } }\n");
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "server.txt"), "server=http://127.0.0.1:" + port + "/\n");
    }

    static void OnLoadComplete()
    {
        LoadComplete = true;
    }

    static void OnIslandLoaded()
    {
        IslandLoaded = true;
    }

    /// <summary>
    /// Loads the MainGame scene and runs frames until the load completes and the island is
    /// loaded (GameStateManager's current island), or the star chart (where a player who has
    /// finished the tutorial starts on a day with a spin), or maxFrames pass;
    /// status gets each load-status text the load screen shows.
    /// </summary>
    public static bool Boot(int maxFrames, Action<string> status)
    {
        Engine.LoadScene(SceneName);
        GameStartLoadScreen screen = UnityEngine.Object.FindObjectOfType<GameStartLoadScreen>();
        string shown = null;
        return Engine.RunUntil(delegate
        {
            string text = screen.LoadGameUIStatusLabel != null ? screen.LoadGameUIStatusLabel.text : null;
            if (status != null && !string.IsNullOrEmpty(text) && text != shown)
            {
                status(text);
            }
            shown = text;
            return LoadComplete && (GameStateManager.Instance.GetCurrentIsland() != null || UnityEngine.Object.FindObjectsOfType<ZodiacMiniGame>().Length > 0);
        }, maxFrames);
    }
}
