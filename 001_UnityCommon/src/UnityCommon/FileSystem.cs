using System.Collections.Generic;
using System.IO;


namespace UnityCommon
{
    /// <summary>
    /// A FileSystem is a collection of Drivers. Then when you call FileSystem.openFile, the system will traverse each driver it contains until it finds a driver that contains the file
    /// this allows you to setup fallback locations for data. For example, you could write code like the following:
    /// 
    /// var fs = new FileSystem();
    /// // add the most appropriate place to find level data
    /// fs.addDriver(new RawFileSystemDriver("levels/"));
    /// // if not found, look in the game bundle
    /// fs.addDriver(new AssetBundleSystemDriver("mario_bros.assetbundle"));
    /// // if not present there, look in the user's save directory - they may have downloaded something
    /// fs.addDriver(new RawFileSystemDriver(Utils.GetSavePath(string.Empty)));
    /// 
    /// var file = fs.openFile("level4.bytes", FileMode.Open);
    /// </summary>
    public class FileSystem
    {
        /// <summary>
        /// Guards drivers_; each method holds it while calling into the drivers.
        /// </summary>
        private object driversLock = new object();
        /// <summary>
        /// Contains all the drivers within this FileSystem
        /// </summary>
        private List<IFileSystemDriver> drivers_ = new List<IFileSystemDriver>();

        /// <summary>
        /// Adds a driver to use when resolving paths via open or exists
        /// </summary>
        /// <param name="driver">The IFileSystemDriver to use</param>
        public void addDriver(IFileSystemDriver driver)
        {
            lock (driversLock)
                drivers_.Add(driver);
        }

        /// <summary>
        /// Removes a driver from the resolution
        /// </summary>
        /// <param name="driver">The IFileSystemDriver to remove</param>
        public void removeDriver(IFileSystemDriver driver){
            lock (driversLock)
                drivers_.Remove(driver);
        }

        /// <summary>
        /// Opens a file on the system in the specified mode - refer to IFileSystemDriver.exists to find out what happens when a path is searched for
        /// </summary>
        /// <param name="file"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Stream openFile(string file, FileMode mode)
        {
            lock (driversLock)
            {
                // Drivers are searched last-added first, so later drivers override earlier ones
                // for reads.
                switch (mode)
                {
                    case FileMode.Open:
                    case FileMode.OpenOrCreate:
                        // when opening, by default we overwrite.
                        for (int i = drivers_.Count - 1; i >= 0; i--)
                        {
                            IFileSystemDriver driver = drivers_[i];
                            if (driver.exists(file, false))
                                return driver.openFile(file, mode);
                        }
                        if (mode == FileMode.OpenOrCreate)
                            goto default;
                        break;
                    // Writes go only to the last driver added; if that driver cannot write, the
                    // result is null.
                    default:
                        {
                            // call the open on the last driver to open with the specified mode
                            if (drivers_.Count > 0)
                                return drivers_[drivers_.Count - 1].openFile(file, mode);
                        }
                        break;
                }
            }

            // Also reached when no driver has the file or the FileSystem has no drivers.
            return null;
        }

        /// <summary>
        /// Opens a file on the system - refer to IFileSystemDriver.exists to find out what happens when a path is searched for
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public T openAsset<T>(string file) where T : UnityEngine.Object
        {
            lock (driversLock)
            {
                for (int i = drivers_.Count - 1; i >= 0; i--)
                {
                    IFileSystemDriver driver = drivers_[i];
                    if (driver.exists(file, false))
                        return driver.openAsset<T>(file);
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes a file from the filesystem
        /// </summary>
        /// <param name="file"></param>
        public void deleteFile(string file)
        {
            lock (driversLock)
            {
                // Deletion is sent to every driver, so the file is removed from all layers; a
                // driver that throws stops the rest.
                foreach (IFileSystemDriver driver in drivers_)
                    driver.deleteFile(file);
            }
        }

        /// <summary>
        /// Deletes a directory from the filesystem
        /// </summary>
        /// <param name="file"></param>
        public void deleteDirectory(string file)
        {
            lock (driversLock)
            {
                foreach (IFileSystemDriver driver in drivers_)
                    driver.deleteDirectory(file);
            }
        }

        /// <summary>
        /// Checks if a file exists
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool exists(string file, bool isDir)
        {
            lock (driversLock)
            {
                bool val = false;
                // True if any driver has the path; every driver is asked, with no early exit.
                foreach (IFileSystemDriver driver in drivers_)
                    val |= driver.exists(file, isDir);
                return val;
            }
        }

        public bool contains(IFileSystemDriver driver)
        {
            lock (driversLock)
                return drivers_.Contains(driver);
        }

        public string[] find(string root, string pattern, bool recursive)
        {
            lock (driversLock)
            {
                // keep a list with no dupes
                List<string> result = new List<string>();
                // Results from later drivers come first, and duplicates found in earlier drivers
                // are skipped. The Contains check makes this quadratic in the number of files.
                for (int i = drivers_.Count - 1; i >= 0; i--)
                {
                    IFileSystemDriver driver = drivers_[i];
                    string[] drive_result = driver.find(root, pattern, recursive);
                    for (int j = 0; j < drive_result.Length; j++)
                    {
                        if (result.Contains(drive_result[j]))
                            continue;
                        result.Add(drive_result[j]);
                    }
                }
                return result.ToArray();
            }
        }

        public void update()
        {
            lock (driversLock)
            {
                for (int i = 0; i < drivers_.Count; i++)
                    drivers_[i].update();
            }
        }
    }
}
