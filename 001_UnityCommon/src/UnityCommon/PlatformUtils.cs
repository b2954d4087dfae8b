using System;
using System.Diagnostics;

namespace UnityCommon
{
    /// <summary>
    /// Clock readings that do not depend on the wall clock the user can change.
    /// </summary>
    public static class PlatformUtils
    {
        /// <summary>
        /// Milliseconds on the system's monotonic clock, which counts from boot.
        /// </summary>
        public static long getUpTime()
        {
            return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
        }

        /// <summary>
        /// Resolution of getUpTime in milliseconds.
        /// </summary>
        public static long getUpTimeAccuracy()
        {
            return Math.Max(1, 1000 / Stopwatch.Frequency);
        }
    }
}
