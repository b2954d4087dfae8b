using UnityEngine;

namespace metrics
{
    /// <summary>
    /// Starts the metrics service for the game under the given name, e.g. "msm2" for the live
    /// game and "msm2_dev1" for a test environment.
    /// </summary>
    public static class UnityMetricsManager
    {
        // The project ships no metrics key, so the service is started with the game name only.
        private const string GAME_KEY = "";

        public static void Init(string gameName)
        {
            SOLVEDEXMetrics.Init(gameName, GAME_KEY);
        }
    }
}
