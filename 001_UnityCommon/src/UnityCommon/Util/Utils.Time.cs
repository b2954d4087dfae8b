using System;
using System.IO;

using UnityEngine;

namespace UnityCommon.Util
{
    public static partial class Utils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds from 1970-01-01 UTC to time, which is taken as UTC.
        /// </summary>
        public static long TimeSinceEpoch(DateTime time)
        {
            return (long)(time - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Seconds as hours, minutes and seconds, "HH:MM:SS"; hours are not folded into days, so
        /// 90061 gives "25:01:01".
        /// </summary>
        public static string FormatTimeHours(long seconds)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
        }

        private static string InternalPathCache;

        /// <summary>
        /// Like GetSavePath(file, createDirs), choosing the storage: external is the persistent data
        /// path; internal is the app's private files folder on Android and the same persistent data
        /// path everywhere else, so there both give one location.
        /// </summary>
        public static string GetSavePath(string file, bool createDirs, bool external)
        {
            if (external || Application.platform != RuntimePlatform.Android)
            {
                return GetSavePath(file, createDirs);
            }

            if (InternalPathCache == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var filesDir = activity.Call<AndroidJavaObject>("getFilesDir"))
                {
                    InternalPathCache = filesDir.Call<string>("getPath");
                }
            }

            if (createDirs)
            {
                int spot = file.LastIndexOf('/');
                if (spot != -1)
                    Directory.CreateDirectory(string.Format("{0}/{1}", InternalPathCache, file.Substring(0, spot)));
            }
            return string.Format("{0}/{1}", InternalPathCache, file);
        }
    }
}
