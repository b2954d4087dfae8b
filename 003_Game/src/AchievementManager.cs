using System.Collections.Generic;
using UnityEngine;
using Game.Shared;

/// <summary>
/// Reports quest progress to the platform's achievements. This build runs on the Google platform,
/// so only achievements listed for Google are reported; progress is a fraction from 0 to 1 and an
/// achievement's reported progress never goes down.
/// </summary>
public static class AchievementManager
{
    private const AchievementStaticBase.PlatformEnum DEVICE_PLATFORM = AchievementStaticBase.PlatformEnum.Google;

    private static Dictionary<string, float> reportedProgress = new Dictionary<string, float>();

    /// <summary>
    /// Starts a fresh session of reports for the loaded player.
    /// </summary>
    public static void Init()
    {
        reportedProgress.Clear();
    }

    public static void ReportAchievement(AchievementStaticBase.PlatformEnum platforms, string achievementId, float progress)
    {
        if ((platforms & DEVICE_PLATFORM) != DEVICE_PLATFORM || string.IsNullOrEmpty(achievementId))
        {
            return;
        }

        progress = Mathf.Clamp01(progress);
        float reported;
        if (reportedProgress.TryGetValue(achievementId, out reported) && reported >= progress)
        {
            return;
        }
        reportedProgress[achievementId] = progress;
        Debug.LogFormat("Achievement {0} progress {1}", achievementId, progress);
    }
}
