using System.IO;

namespace UnityCommon
{
    /// <summary>
    /// One storage location inside a FileSystem. Paths are relative to the driver's own root.
    /// </summary>
    public interface IFileSystemDriver
    {
        /// <summary>
        /// Called once per frame through VFS.Update.
        /// </summary>
        void update();

        bool exists(string file, bool isDir);

        /// <summary>
        /// Returns null when the driver cannot open the file in that mode.
        /// </summary>
        Stream openFile(string file, FileMode mode);

        T openAsset<T>(string file) where T : UnityEngine.Object;

        void deleteFile(string file);

        void deleteDirectory(string file);

        /// <summary>
        /// Files under root matching pattern, as paths relative to the driver's root.
        /// </summary>
        string[] find(string root, string pattern, bool recursive);
    }
}
