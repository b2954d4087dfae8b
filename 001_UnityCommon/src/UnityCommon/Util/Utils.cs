using System.Globalization;
using System.IO;

using UnityEngine;

namespace UnityCommon.Util
{
    //
    // This class holds useful functions that aren't tied to a specific purpose
    //
    public static partial class Utils
    {
        /// <summary>
        /// Gets the platform-specific save directory with specified file name appended.
        /// </summary>
        /// <param name="file">File name</param>
        /// <returns>Platform specific file path</returns>
        static private string PersistentPathCache;

        public static string GetSavePath(string file)
        {
            return GetSavePath(file, true);
        }

        /// <summary>
        /// The directory part of file (everything before the last '/') is created under the
        /// persistent path; a file with no '/' creates nothing.
        /// </summary>
        public static string GetSavePath(string file, bool createDirs)
        {
            // this can't be called from any thread other than the main thread.
            // but for some reason, the android can call this from another thread, so we have to do this.
            if (PersistentPathCache == null)
                PersistentPathCache = Application.persistentDataPath;

            if (createDirs)
            {
                int spot = file.LastIndexOf('/');
                if (spot != -1)
                {
                    var subDir = file.Substring(0, spot);
                    Directory.CreateDirectory(string.Format("{0}/{1}", PersistentPathCache, subDir));
                }
            }
            // For example GetSavePath("saves/a.xml") yields "<persistent>/saves/a.xml". An empty
            // file yields "<persistent>/".
            return string.Format("{0}/{1}", PersistentPathCache, file);
        }

        /// <summary>
        /// Matching is exact and case-sensitive against the enum member names; no match returns
        /// defaultValue.
        /// </summary>
        public static T GetEnumFromString<T>(string c, T defaultValue)
        {
            T[] enums = System.Enum.GetValues(typeof(T)) as T[];
            foreach (T e in enums)
            {
                if (c == e.ToString())
                    return e;
            }

            return defaultValue;
        }

        public static T GetEnumFromInt<T>(int value, T defaultValue)
        {
            // Values not declared in T, including combined flag values that are not declared
            // members, return defaultValue.
            if (System.Enum.IsDefined(typeof(T), value))
                return (T) System.Enum.ToObject(typeof(T), value);

            return defaultValue;
        }

        // PLS do not pass in enum where first value is meant to be no provided
        public static T GetFirstEnum<T>()
        {
            T[] enums = System.Enum.GetValues(typeof(T)) as T[];

            // Throws if T has no members.
            return enums[0];
        }

        public static T GetEnumFromString<T>(string c)
        {
            // With no match this returns the zero value of T, which may not be a declared member.
            return GetEnumFromString<T>(c, default(T)); // default(T) returns 0 as it is an enum type
        }

        public static string GetResourceDir()
        {
            return Application.streamingAssetsPath + "/";
        }

        // returns a random integer between min and max, min is inclusive, max is exclusive
        public static int RandomInt(int min, int max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// For example RandomFile("hit", 1, 4) yields "hit1", "hit2" or "hit3", since max is
        /// exclusive.
        /// </summary>
        public static string RandomFile(string base_, int min, int max)
        {
            return string.Format("{0}{1}", base_, RandomInt(min, max));
        }

        public static string StripExtension(string filename)
        {
            // Only the last dot is removed, so "a.tar.gz" becomes "a.tar"; a dot in a directory
            // name is also treated as the extension.
            int dot = filename.LastIndexOf('.');
            return dot != -1 ? filename.Substring(0, dot) : filename;
        }

        public static bool IsNullOrWhiteSpace(string s)
        {
            // this is nice, but android, ios, and windows phone don't support it.
            return string.IsNullOrEmpty(s) || s.Trim().Length == 0;
        }

        public static float ParseFloat(string s)
        {
            // Parsing uses the invariant culture so a '.' decimal point works whatever the device
            // locale is. It throws on bad input.
            return float.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static double ParseDouble(string s)
        {
            return double.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static bool IsGoodGraphics
        {
            get
            {
                if (Application.isEditor)
                    return true;

                return false;
            }
        }
    }
}
