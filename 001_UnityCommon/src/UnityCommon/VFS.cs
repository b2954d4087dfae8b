using System;
using System.Collections.Generic;
using System.IO;

using UnityCommon.Util;

namespace UnityCommon
{
    /// <summary>
    /// VFS is a singleton class that allows access to application files in a platform independent way. This separates logic code and data,
    /// for example: maybe game data is stored on Local File System, but you want to allow game editors to also access those files - with VFS
    /// you can literally just call VFS.OpenFile("GameEditors:[gameevent]") which will prefix the path with GameEditors, which will mount to a local
    /// file system that points to wherever game data is, therefore allowing you to write utilities that require your game data to be in a specific
    /// folder, although the game data is stored elsewhere.
    /// 
    /// This class holds a collection of FileSystems - and allows accessing them using dynamically created keys. By default the key <see cref="DEFAULT_SYSTEM"/>
    /// can be used to access the VFS.<see cref="Default"/> which is a <see cref="FileSystem"/> that merges together data and user files
    /// </summary>
    public static partial class VFS
    {
		#region Helper Classes and Structs
        /// <summary>
        /// Splits a location
        /// for example, provided with: "GameEditors:[gameevent]", it will return "GameEditors" via the alias parameter, and "[gameevent]" via the path parameter
        /// </summary>
        /// <param name="location">The location to split</param>
        /// <param name="alias">returns the FileSystem name</param>
        /// <param name="path">Returns the actual file path</param> 
		public static void SplitLocation(string location, out string alias, out string path)
		{
			// Only the first ':' splits, so "save:a:b" gives alias "save" and path "a:b". With no
			// ':' the default system is used.
			int splitSpot = location.IndexOf(':');
			alias = (splitSpot == -1) ? DEFAULT_SYSTEM : location.Substring(0, splitSpot);
			path = (splitSpot == -1) ? location : location.Substring(splitSpot + 1);
		}

        /// <summary>
        /// When a FileMonitored file is opened with FileMode.Write, this callback will be triggered
        /// </summary>
        /// <param name="file">the name of the file being monitored</param>
        public delegate void FileMonitor(string file);
        #endregion
        /// <summary>
        /// DEFAULT_SYSTEM is used when no file system for path is specified. If not overridden, then /Resources/ and /App Bundle is used via the Default FileSystem mapping
        /// </summary>
        public const string DEFAULT_SYSTEM = "file";

        /// <summary>
        /// Guards both dictionaries and allSystems_; every public entry point takes it.
        /// </summary>
        private static object fileSystemLock = new object();

        /// <summary>
        /// A list of all FileSystems mapped via an alias
        /// </summary>
        private static Dictionary<string, FileSystem> fileSystems_;

        /// <summary>
        /// A list of callbacks that monitors file accesses
        /// </summary>
        private static Dictionary<string, List<FileMonitor>> fileMonitors_;
        private static List<FileSystem> allSystems_ = new List<FileSystem>();

        static VFS()
        {
            lock (fileSystemLock)
            {
                fileSystems_ = new Dictionary<string, FileSystem>();
                fileMonitors_ = new Dictionary<string, List<FileMonitor>>();
            }
            // default setup of file systems appropriate for each platform
            Default = new FileSystem();
            // Drivers added later win lookups, so the bundle/Resources driver is checked before
            // the streaming-assets folder.
            Default.addDriver(new RawFileSystemDriver(Utils.GetResourceDir()));
            Default.addDriver(new AssetBundleSystemDriver(string.Empty));			
			AddFileSystem(DEFAULT_SYSTEM, Default);
			FileSystem fs = new FileSystem();
			// "save" and "cache" both point at the persistent data path and differ only in driver
			// type.
			fs.addDriver(new RawFileSystemDriver(Utils.GetSavePath(string.Empty, false)));
			AddFileSystem("save", fs);
			FileSystem cachedDrive = new FileSystem();
			cachedDrive.addDriver(new UncachedFileSystemDriver(Utils.GetSavePath(string.Empty, false)));
			AddFileSystem("cache", cachedDrive);
            // Hooks Update into the per-frame forwarder; outside play mode StaticUpdater has no
            // instance and this registration is dropped.
            StaticUpdater.Add("VFS", new StaticUpdater.StaticUpdate(Update));
        }

        /// <summary>
        /// The Default <see cref="FileSystem"/>
        /// </summary>
        public static FileSystem Default { get; set; }

        public static void Update()
        {
            lock (fileSystemLock)
            {
                for (int i = 0; i < allSystems_.Count; ++i)
                    allSystems_[i].update();
            }
        }

        /// <summary>
        /// Adds a new <see cref="FileSystem"/> to the collection using the specified alias
        /// </summary>
        /// <param name="alias">the key to mount the <see cref="FileSystem"/> to</param>
        /// <param name="fs">The <see cref="FileSystem"/> to add</param>
        public static void AddFileSystem(string alias, FileSystem fs)
        {
            lock (fileSystemLock)
            {
                // Re-using an alias replaces the mapping, but the old FileSystem stays in
                // allSystems_ and keeps getting updated.
                fileSystems_[alias] = fs;
                allSystems_.Add(fs);
            }
        }

        /// <summary>
        /// Gets a <see cref="FileSystem"/> given an alias string. Arg 2 is DEPRECATED!
        /// </summary>
        /// <param name="alias">the alias the <see cref="FileSystem"/> being retrieved was mounted to</param>
        /// <returns>Null if the alias isn't mounted, else a valid <see cref="FileSystem"/></returns>
        public static FileSystem GetFileSystem(string alias, bool ignoreError = false)
        {
            lock (fileSystemLock)
            {
                if (!fileSystems_.ContainsKey(alias)) return null;

                return fileSystems_[alias];
            }
        }

        /// <summary>
        /// Unmounts an aliased <see cref="FileSystem"/>
        /// </summary>
        /// <param name="alias">The alias to remove</param>
        public static void RemoveFileSystem(string alias)
        {
            lock (fileSystemLock)
            {
                // Throws KeyNotFoundException if the alias is not mounted.
                allSystems_.Remove(fileSystems_[alias]);
                fileSystems_.Remove(alias);
            }
        }

        public static void RemoveFileSystem(FileSystem fs)
        {
            lock (fileSystemLock)
            {
                foreach (var kv in fileSystems_)
                {
                    if (kv.Value == fs)
                    {
                        allSystems_.Remove(fs);
                        fileSystems_.Remove(kv.Key);
                        // Returns right away because removing from the dictionary during foreach
                        // would break the enumeration; only the first alias mapped to fs is
                        // removed.
                        return;
                    }
                }
            }
        }


        public static Stream OpenFile(string location, FileMode mode = FileMode.Open)
        {
            string alias;
            string path;
            SplitLocation(location, out alias, out path);
            lock (fileSystemLock)
            {
                if (!fileSystems_.ContainsKey(alias))
                {
                    UnityEngine.SOLVEDEXDebug.LogError(string.Format("Cannot open file: {0} => FileSystem \"{1}\" does not exist", path, alias));
                    return null;
                }

                // Monitors fire only for Create and CreateNew, before the file is opened, and run
                // while the lock is held.
                switch (mode)
                {
                    case FileMode.CreateNew:
                    case FileMode.Create:
                        // check monitors before opening file
                        if (fileMonitors_.ContainsKey(location))
                        {
                            foreach (FileMonitor f in fileMonitors_[location])
                                f(location);
                        }
                        else if (alias.Equals(DEFAULT_SYSTEM) && fileMonitors_.ContainsKey(path))
                        {
                            foreach (FileMonitor f in fileMonitors_[path])
                                f(path);
                        }
                        break;
                }
                return fileSystems_[alias].openFile(path, mode);
            }
        }

        public static T OpenAsset<T>(string location) where T : UnityEngine.Object
        {
            string alias;
            string path;
            SplitLocation(location, out alias, out path);
            lock (fileSystemLock)
            {
                if (!fileSystems_.ContainsKey(alias))
                {
                    UnityEngine.SOLVEDEXDebug.LogError(string.Format("Cannot open file: {0} => FileSystem \"{1}\" does not exist", path, alias));
                    return null;
                }
                return fileSystems_[alias].openAsset<T>(path);
            }
        }


        public static void DeleteFile(string location)
        {
            string alias;
            string path;
            SplitLocation(location, out alias, out path);
            lock (fileSystemLock)
            {
                // Unlike OpenFile, an unknown alias here throws rather than logging and returning
                // null.
                fileSystems_[alias].deleteFile(path);
            }
        }

        public static void DeleteDirectory(string location)
        {
            string alias;
            string path;
            SplitLocation(location, out alias, out path);
            lock (fileSystemLock)
            {
                fileSystems_[alias].deleteDirectory(path);
            }
        }


        public static bool Exists(string location, bool isDir = false)
        {
            string alias;
            string path;
            SplitLocation(location, out alias, out path);
            lock (fileSystemLock)
            {
                return fileSystems_[alias].exists(path, isDir);
            }
        }


        public static string[] find(string alias, string root, string pattern, bool recursive)
        {
            lock (fileSystemLock)
            {
                // Null or empty alias means the default system. Results come back as "alias:path"
                // so they can be passed straight to OpenFile.
                if (alias == null || alias.Equals(String.Empty)) alias = DEFAULT_SYSTEM;

                string[] files = fileSystems_[alias].find(root, pattern, recursive);
                for (int i = 0; i < files.Length; i++)
                    files[i] = string.Format("{0}:{1}", alias, files[i]);
                return files;
            }
        }


        public static int AddMonitor(string file, FileMonitor monitor)
        {
            lock (fileSystemLock)
            {
                if (!fileMonitors_.ContainsKey(file))
                    fileMonitors_[file] = new List<FileMonitor>();
                List<FileMonitor> fileMonitor = fileMonitors_[file];
                fileMonitor.Add(monitor);
                // The returned index shifts when an earlier monitor is removed, so removing by a
                // stale index can drop a different monitor.
                return fileMonitor.Count - 1;
            }
        }

        public static void RemoveMonitor(string file, int index)
        {
            lock (fileSystemLock)
            {
                if (!fileMonitors_.ContainsKey(file)) return;
                List<FileMonitor> fileMonitor = fileMonitors_[file];
                if (index < fileMonitor.Count) fileMonitor.RemoveAt(index);
            }
		}
	}
}
