// The start: does the engine's part for the MainGame scene. It maps the engine's folders under a run
// folder, ships the static catalogue into the streaming assets folder, creates the scene's objects
// (GameStartLoadScreen, GameServerSingleton, GameStateStartUp, UIManager) and runs the frame loop
// until the game reports its load complete.
using System;
using System.IO;
using UnityEngine;

public static class MainGameHost
{
    public const string SceneName = "MainGame";

    public static bool LoadComplete { get; private set; }

    /// <summary>
    /// Sets the folders under runFolder and registers the MainGame scene's setup.
    /// </summary>
    public static void Setup(string runFolder)
    {
        Engine.Reset();
        Engine.SetDataFolder(runFolder);
        string catalogue = Path.Combine(AppContext.BaseDirectory, "data", AllData.DATA_FILE_NAME);
        File.Copy(catalogue, Path.Combine(Application.streamingAssetsPath, AllData.DATA_FILE_NAME), true);
        LoadComplete = false;
        GameStartLoadScreen.onGameStartLoadComplete -= OnLoadComplete;
        GameStartLoadScreen.onGameStartLoadComplete += OnLoadComplete;
        Engine.RegisterScene(SceneName, CreateSceneObjects);
    }

    static void OnLoadComplete()
    {
        LoadComplete = true;
    }

    /// <summary>
    /// The scene's objects, as the MainGame scene holds them; their inspector-set references are
    /// blank placeholders.
    /// </summary>
    static void CreateSceneObjects()
    {
        Placeholder.CreateGameObject("UIManager").AddComponent<UIManager>();
        Placeholder.CreateGameObject("GameServerSingleton").AddComponent(Type.GetType("GameServerSingleton, Game"));
        Placeholder.CreateGameObject("GameStateStartUp").AddComponent<GameStateStartUp>();
        Placeholder.CreateGameObject("GameStartLoadScreen").AddComponent<GameStartLoadScreen>();
    }

    /// <summary>
    /// Loads the MainGame scene and runs frames until the load completes or maxFrames pass;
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
            return LoadComplete;
        }, maxFrames);
    }
}
