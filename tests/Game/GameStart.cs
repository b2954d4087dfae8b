using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Starts the game as the host does: the host's setup in a run folder, then frames until the
    /// load screen reports the load complete.
    /// </summary>
    public static class GameStart
    {
        public const int MaxFrames = 3000;

        // One run folder for the test process: the game registers its save pack's folder once per
        // process (GameServerState's static constructor), as it runs once per install.
        static readonly string RunFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Environment.ProcessId);

        /// <summary>
        /// Boots on the saved state of runFolder (the folder a previous Boot returned), or on an
        /// emptied run folder when null, as a first start; returns the folder.
        /// </summary>
        static bool booted;

        public static string Boot(string runFolder = null)
        {
            Quit();
            if (runFolder == null && Directory.Exists(RunFolder))
            {
                Directory.Delete(RunFolder, true);
            }
            runFolder = RunFolder;
            booted = true;
            MainGameHost.Setup(runFolder);
            // A new start of the program also reads the per-user setting that makes the game play
            // online, in GameServerState's static initializer.
            Game.GameServerState.disableServer = !ServerSettings.serverEnabled;
            Assert.True(MainGameHost.Boot(MaxFrames, null), "the game did not finish loading");
            return runFolder;
        }

        /// <summary>
        /// Ends the running game as the program's end does: the engine quits (the game's quit
        /// handlers run, its save among them), then the game's state is dropped as the game's own
        /// reset does (ResetHelper calls OnReset), with the singletons' quitting mark as a new
        /// start of the program has it, so the next start reads the saves as a new start does.
        /// </summary>
        public static void Quit()
        {
            if (!booted)
            {
                return;
            }
            booted = false;
            Engine.Quit();
            typeof(UnityCommon.Singleton.SingletonBehaviourBase).GetField("applicationQuitting", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Engine.Reset();
            Game.GameServerState.Instance.OnReset();
        }

        public static void Frames(int count)
        {
            Engine.RunFrames(count);
        }
    }
}
