/*
 * Converts Unix millisecond times between UTC and a fixed set of time zones keyed by string hash
 * codes, with daylight saving decided by a per-year window. Each zone maps to a pair of hour
 * offsets, standard first and daylight second. The window runs from the second Sunday of March to
 * the first Sunday of November, both at 02:00:01, and is computed once per year and cached.
 * utcToTZ records the offset it applied so that tzToUTC can subtract it back.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
    public class TimeUtils
    {
        /// <summary>
        /// Pairs a millisecond Unix time with the whole-hour offset already applied to it; offset 0
        /// means UTC.
        /// </summary>
        public class UnixTimeTZ
        {
            public long time;
            public int offset;

            public UnixTimeTZ(long time) {
                this.time = time;
                this.offset = 0;
            }

            public UnixTimeTZ(long time, int offset) {
                this.time = time;
                this.offset = offset;
            }
        }

        protected static readonly DateTime EPOCH                = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Zone ids are string.GetHashCode values, which are not guaranteed to match across
        /// runtimes or processes, so they serve as in-memory dictionary keys.
        /// </summary>
        public static readonly int TZ_UNIVERSAL_TIME            = "Universal Time".GetHashCode();
        public static readonly int TZ_PACIFIC_STANDARD_TIME     = "Pacific Standard Time".GetHashCode();

        protected class DSTEntry
        {
            public long startTime;
            public long endTime;
        }

        private static Dictionary<int, int[]> TZ_OFFSETS = new Dictionary<int, int[]>();
        private static Dictionary<int, DSTEntry> DST_START_END_VALUES = new Dictionary<int, DSTEntry>();

        static TimeUtils()
        {
            // Universal Time gets {0, 0}, so both branches of the conversions leave the time
            // unchanged.
            TZ_OFFSETS[TZ_UNIVERSAL_TIME] = new int[2];
            TZ_OFFSETS[TZ_PACIFIC_STANDARD_TIME] = new int[] { -8, -7 };

            // Pre-fills the cache for these years; any other year is computed on first use.
            for(int year = 2015; year <= 2025; year++)
            {
                GetDSTEntry(year);
            }
        }

        public static long DateTimeToUnix(DateTime dateTime)
        {
            return (long)(dateTime - EPOCH).TotalMilliseconds;
        }

        public static DateTime UnixToDateTime(long unix)
        {
            DateTime temp = EPOCH.AddMilliseconds(unix);
            return temp;
        }

        protected static DSTEntry GetDSTEntry(int year)
        {
            if(DST_START_END_VALUES.ContainsKey(year))
            {
                return DST_START_END_VALUES[year];
            }

            DSTEntry entry = new DSTEntry();

            // find the 2nd sunday of march
            DateTime startTime = new DateTime(year, 3, 1, 2, 0, 1);
            int sundays = 0;

            while(true)
            {
                // Counting starts on March 1 itself, so a Sunday March 1 is the first Sunday; in
                // 2020 March 1 is a Sunday and the window opens March 8.
                if(startTime.DayOfWeek == DayOfWeek.Sunday)
                {
                    sundays++;

                    if (sundays == 2)
                        break;
                }

                startTime = startTime.AddDays(1);
            }

            // The DateTime has unspecified kind, and subtracting EPOCH ignores kind, so 02:00:01
            // on that date is stored as if it were UTC. Callers compare it against times already
            // shifted by a zone offset.
            entry.startTime = DateTimeToUnix(startTime);

            // find the 1st sunday of november

            DateTime endTime = new DateTime(year, 11, 1, 2, 0, 1);
            sundays = 0;

            while (true)
            {
                if (endTime.DayOfWeek == DayOfWeek.Sunday)
                {
                    sundays++;

                    if (sundays == 1)
                        break;
                }

                endTime = endTime.AddDays(1);
            }

            entry.endTime = DateTimeToUnix(endTime);

            // Caches the entry so each year is computed only once.
            return DST_START_END_VALUES[year] = entry;
        }

        /// <summary>
        /// An unknown tzId throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static UnixTimeTZ utcToTZ(UnixTimeTZ time, int tzId)
        {
            // Shifting by the standard offset first puts the time on the zone's wall clock, where
            // the DST bounds live, and also picks the year. For example, Pacific 2020-03-08
            // 10:00:01 UTC minus 8 h is 02:00:01, inside the window, so the result is UTC minus 7
            // h with offset -7.
            long utcAdjusted = time.time + TZ_OFFSETS[tzId][0] * 60 * 60 * 1000;
            DateTime utcTime = UnixToDateTime(utcAdjusted);

            DSTEntry dstEntry = GetDSTEntry(utcTime.Year);

            // The start bound is inclusive and the end bound exclusive.
            if(utcAdjusted >= dstEntry.startTime && utcAdjusted < dstEntry.endTime)
            {
                return new UnixTimeTZ(time.time + TZ_OFFSETS[tzId][1] * 60 * 60 * 1000, TZ_OFFSETS[tzId][1]);
            }
            else
            {
                return new UnixTimeTZ(time.time + TZ_OFFSETS[tzId][0] * 60 * 60 * 1000, TZ_OFFSETS[tzId][0]);
            }
        }

        public static UnixTimeTZ utcToTZ(long time, int tzId)
        {
            return utcToTZ(new UnixTimeTZ(time, 0), tzId);
        }

        public static UnixTimeTZ tzToUTC(UnixTimeTZ tzTime)
        {
            // Undoes whatever offset was recorded, with no window lookup.
            return new UnixTimeTZ(tzTime.time - (tzTime.offset * 60 * 60 * 1000), 0);
        }

        /// <summary>
        /// This overload tests the window against the zone time itself, and tzId must be a key in
        /// TZ_OFFSETS.
        /// </summary>
        public static UnixTimeTZ tzToUTC(long tzTime, int tzId)
        {
            DateTime utcTime = UnixToDateTime(tzTime);

            DSTEntry dstEntry = GetDSTEntry(utcTime.Year);

            if (tzTime >= dstEntry.startTime && tzTime < dstEntry.endTime)
            {
                return new UnixTimeTZ(tzTime - TZ_OFFSETS[tzId][1] * 60 * 60 * 1000, 0);
            }
            else
            {
                return new UnixTimeTZ(tzTime - TZ_OFFSETS[tzId][0] * 60 * 60 * 1000, 0);
            }
        }
    }
}
