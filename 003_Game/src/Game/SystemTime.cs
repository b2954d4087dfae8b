using System;

namespace Game {
    /// <summary>
    /// Gives a millisecond clock that follows device up time and never runs backwards.
    /// </summary>
    public class SystemTime : Shared.SystemTimeBase {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        static long lastSyncedClock = long.MinValue;


        // We also record the device up time when we synced.
        static long lastSyncedBoot = long.MinValue;

        static long lastClock = long.MinValue;
        static long skipTime = 0;

        public static long GetTimeInMs() {
            return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
        }

        // Uses the device up time to tell how much time passed since the last sync, and never goes backwards.
        public static long GetTimeSinceBoot() {
            // With lastSyncedClock at long.MinValue on the first call this subtraction overflows
            // and wraps, so the drift test fails and forces the first sync.
            long timeSinceLastSync = GetTimeInMs() - lastSyncedClock;

            long sync = timeSinceLastSync + lastSyncedClock;
            long time = UnityCommon.PlatformUtils.getUpTime();
            long bootDrift = time - lastSyncedBoot;

            // Resyncs when wall clock and up time disagree by more than 5 s plus twice the up time
            // accuracy.
            if(Math.Abs(timeSinceLastSync - bootDrift) > 5000 + 2 * UnityCommon.PlatformUtils.getUpTimeAccuracy()) {
                // The clocks have drifted too far apart, so resync.
                lastSyncedClock = sync;
                lastSyncedBoot = time;
                timeSinceLastSync = sync - lastSyncedClock;
            }

            long testClock = (lastSyncedBoot + timeSinceLastSync) + skipTime;

            if(testClock >= lastClock) {
                lastClock = testClock;
            }
            else {
                // When the computed time falls behind, skipTime grows by the gap, so later
                // readings continue from the last returned value.
                skipTime -= (testClock - lastClock);
            }

            return lastClock;
        }
    }
}
