using System.IO;

using UnityCommon.Util;

namespace UnityCommon
{
    /// <summary>
    /// Disk space of the storage that holds save data, in bytes.
    /// </summary>
    public static class VFSTools
    {
        /// <summary>
        /// external picks the storage as Utils.GetSavePath does.
        /// </summary>
        public static long freeDiskSpace(bool external)
        {
            return Drive(external).AvailableFreeSpace;
        }

        public static long totalDiskSpace(bool external)
        {
            return Drive(external).TotalSize;
        }

        private static DriveInfo Drive(bool external)
        {
            string path = Path.GetFullPath(Utils.GetSavePath(string.Empty, false, external));
            DriveInfo best = null;
            // The drive is the mounted volume with the longest root that the path lies under.
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName;
                if (path.StartsWith(root) && (best == null || root.Length > best.RootDirectory.FullName.Length))
                    best = drive;
            }
            return best;
        }
    }
}
