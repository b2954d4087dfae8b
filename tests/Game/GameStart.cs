using System;
using System.IO;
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
            if (booted)
            {
                // Drops the game's state as the game's own reset does (ResetHelper calls OnReset),
                // so this start reads the saves as a new start of the program does.
                Engine.Reset();
                Game.GameServerState.Instance.OnReset();
            }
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

        public static void Frames(int count)
        {
            Engine.RunFrames(count);
        }
    }
}
