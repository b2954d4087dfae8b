/*
 * Tests the virtual file system, where a FileSystem holds drivers and VFS resolves
 * "alias:folder/file" paths to the FileSystem registered under that alias. The first test runs
 * once with each driver kind: it writes through VFS, then reads, finds and misses files. The
 * second stacks two drivers to see which one reads and which one writes. VFS keeps its registry
 * across tests, so each test uses a fresh alias and removes it in finally. Its files go under a
 * temporary root that Dispose deletes.
 */
using System;
using System.IO;
using UnityCommon;
using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class FileSystemTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "unitycommon-vfs-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// "raw" picks the raw driver, and any other kind gets the uncached one.
        /// </summary>
        private static IFileSystemDriver MakeDriver(string kind, string folder)
        {
            return kind == "raw" ? new RawFileSystemDriver(folder) : new UncachedFileSystemDriver(folder);
        }

        [Theory]
        [InlineData("raw")]
        [InlineData("uncached")]
        public void DriverWritesReadsFindsAndMissesFiles(string kind)
        {
            string alias = "test-" + kind + "-" + Guid.NewGuid().ToString("N");
            FileSystem fs = new FileSystem();
            fs.addDriver(MakeDriver(kind, root));
            VFS.AddFileSystem(alias, fs);
            try
            {
                using (StreamWriter writer = new StreamWriter(VFS.OpenFile(alias + ":saves/slot1.txt", FileMode.Create)))
                    writer.Write("level=3");

                Assert.True(VFS.Exists(alias + ":saves/slot1.txt"));
                Assert.True(VFS.Exists(alias + ":saves", true));
                Assert.Equal("level=3", VFS.LoadStringFromFile(alias, "saves", "slot1.txt"));
                Assert.Equal(new[] { alias + ":saves/slot1.txt" }, VFS.find(alias, "saves", "*.txt", false));
                // A separately built driver on the same folder counts as the same driver.
                Assert.True(fs.contains(MakeDriver(kind, root)));

                Assert.False(VFS.Exists(alias + ":saves/missing.txt"));
                // Missing files and an unknown alias return null rather than throwing.
                Assert.Null(VFS.OpenFile(alias + ":saves/missing.txt"));
                Assert.Null(VFS.LoadStringFromFile(alias, "saves", "missing.txt"));
                Assert.Null(VFS.OpenFile("no-such-alias:saves/slot1.txt"));
            }
            finally
            {
                VFS.RemoveFileSystem(alias);
            }
        }

        [Fact]
        public void LastDriverWinsReadsAndTakesWrites()
        {
            // Only the base folder is created and seeded. The over folder first exists when the
            // write at 147 goes through the last-added driver.
            string baseDir = Path.Combine(root, "base");
            string overDir = Path.Combine(root, "over");
            Directory.CreateDirectory(baseDir);
            File.WriteAllText(Path.Combine(baseDir, "a.txt"), "base");
            FileSystem fs = new FileSystem();
            fs.addDriver(new RawFileSystemDriver(baseDir));
            fs.addDriver(new UncachedFileSystemDriver(overDir));

            using (StreamReader reader = new StreamReader(fs.openFile("a.txt", FileMode.Open)))
                Assert.Equal("base", reader.ReadToEnd());

            using (StreamWriter writer = new StreamWriter(fs.openFile("a.txt", FileMode.Create)))
                writer.Write("over");

            // After the write, reads come from the over copy, while the base file keeps its old
            // text.
            using (StreamReader reader = new StreamReader(fs.openFile("a.txt", FileMode.Open)))
                Assert.Equal("over", reader.ReadToEnd());
            Assert.Equal("base", File.ReadAllText(Path.Combine(baseDir, "a.txt")));

            fs.deleteFile("a.txt");
            Assert.False(fs.exists("a.txt", false));
        }
    }
}
