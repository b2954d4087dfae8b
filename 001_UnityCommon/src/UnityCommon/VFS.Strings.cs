using System.IO;
using System.Text;

namespace UnityCommon
{
    public static partial class VFS
    {
        public delegate void LowSpaceHandler(long remaining);

        /// <summary>
        /// Raised when the save storage has less free space than ReservedSpaceMB; remaining is in
        /// bytes.
        /// </summary>
        public static event LowSpaceHandler OnLowSpace;

        private static long reservedSpaceMB = 0;

        /// <summary>
        /// Free space, in megabytes, kept back on the save storage. Setting it checks the space at
        /// once; every SaveStringToFile checks again.
        /// </summary>
        public static long ReservedSpaceMB
        {
            get { return reservedSpaceMB; }
            set
            {
                reservedSpaceMB = value;
                CheckSpace();
            }
        }

        private static void CheckSpace()
        {
            long free = VFSTools.freeDiskSpace(true);
            if (free < reservedSpaceMB * 1024 * 1024 && OnLowSpace != null)
            {
                OnLowSpace(free);
            }
        }

        /// <summary>
        /// folder may be empty; otherwise the file goes under folder/ in the alias's FileSystem.
        /// </summary>
        private static string JoinLocation(string alias, string folder, string file)
        {
            if (string.IsNullOrEmpty(folder))
                return string.Format("{0}:{1}", alias, file);
            return folder.EndsWith("/") ? string.Format("{0}:{1}{2}", alias, folder, file) : string.Format("{0}:{1}/{2}", alias, folder, file);
        }

        /// <summary>
        /// Writes data as UTF-8, replacing the file.
        /// </summary>
        public static void SaveStringToFile(string alias, string folder, string file, string data)
        {
            CheckSpace();
            using (Stream stream = OpenFile(JoinLocation(alias, folder, file), FileMode.Create))
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                writer.Write(data);
            }
        }

        /// <summary>
        /// The file's text, or null when no driver of the alias has the file.
        /// </summary>
        public static string LoadStringFromFile(string alias, string folder, string file)
        {
            string location = JoinLocation(alias, folder, file);
            if (!Exists(location))
                return null;
            using (Stream stream = OpenFile(location, FileMode.Open))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
