/*
 * Counts items that regrow over time up to a cap, from one stored start time. The count is elapsed
 * seconds divided by a fixed interval, the average of the minimum and maximum spawn times, then
 * clamped. Collecting or forcing a spawn moves the start time rather than storing a count. The
 * timer can be saved as JSON or as two ints.
 */
using javax.json;
using Game.Shared;

namespace Game.Shared
{
    public class LimitedCollectionTimer
    {
        public const string LIMITED_TIMER_KEY = "limited_timer";

        private int maxCount;
        private int spawnSeconds; // no randomness, for indication purposes

        private int minSpawnTime;
        private int maxSpawnTime;
        private ServerTime timer;

        public LimitedCollectionTimer(int maxCount, int minSpawnTime, int maxSpawnTime, ServerTime start)
        {
            this.maxCount = maxCount;
            // Integer average, for example 60 and 120 give 90 seconds per item.
            this.spawnSeconds = (minSpawnTime + maxSpawnTime) / 2;
            this.timer = new ServerTime(start);
        }

        public LimitedCollectionTimer(int maxCount, int minSpawnTime, int maxSpawnTime, JsonObject json)
        {
            this.maxCount = maxCount;
            this.spawnSeconds = (minSpawnTime + maxSpawnTime) / 2;
            this.timer = new ServerTime(LIMITED_TIMER_KEY, json);
        }

        /// <summary>
        /// Packs the timer into a new two-int buffer; read restores it from the same layout.
        /// </summary>
        public int[] write()
        {
            int[] buf = new int[2];
            write(buf);
            return buf;
        }

        public void write(int[] buf)
        {
            timer.write2ints(buf);
        }

        public void read(int[] buf)
        {
            timer.read2ints(buf);
        }

        public JsonObjectBuilder toJson()
        {
            JsonObjectBuilder obj = GameServerStateBase.getJsonFactory().createObjectBuilder();
            timer.SaveToJson(LIMITED_TIMER_KEY, obj);
            return obj;
        }

        /// <summary>
        /// Whole intervals since the start, clamped to 0..maxCount; with a 90-second interval and
        /// 200 seconds elapsed the count is 2.
        /// </summary>
        public int currentCount(ServerTime currentTime)
        {
            int ret = (int)(timer.elapsedSeconds(currentTime) / spawnSeconds);
            if (ret > maxCount)
            {
                ret = maxCount;
            }
            if (ret < 0)
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Uses the unclamped count; 200 seconds elapsed at 90 per item gives 3*90-200 = 70.
        /// Returns -1 once the cap is reached, since nothing more will spawn.
        /// </summary>
        public long secondsToNextSpawn(ServerTime currentTime)
        {
            int currentCount = (int)(timer.elapsedSeconds(currentTime) / spawnSeconds);
            if (currentCount < maxCount)
            {
                return ((currentCount + 1) * spawnSeconds) - timer.elapsedSeconds(currentTime);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Moving the start back one interval makes one more item due now.
        /// </summary>
        public void forceSpawn(ServerTime currentTime)
        {
            timer.addSeconds(-spawnSeconds);
        }

        /// <summary>
        /// Returns false with nothing to take. At the cap, the start is first reset to exactly
        /// maxCount intervals ago, so time beyond the cap does not linger; then it moves forward
        /// one interval. With cap 3, 90 per item and 500 seconds elapsed: reset gives 270, then
        /// 180, so the count becomes 2.
        /// </summary>
        public bool collectOne(ServerTime currentTime)
        {
            int count = currentCount(currentTime);
            if (count == 0)
            {
                return false;
            }
            else if (count == maxCount)
            {
                timer.internalSetTime(currentTime.getLong());
                timer.addSeconds(-maxCount * spawnSeconds);
            }

            timer.addSeconds(spawnSeconds);
            return true;
        }
    }
}
