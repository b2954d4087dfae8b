/*
 * Tests XmlHelper's typed attribute reads and writes and its saving and loading of documents
 * through VFS. The constructor registers a fresh alias over a new temporary folder, and Dispose
 * removes the alias and deletes the folder, so every test starts with an empty file system. The
 * tests cover a full round trip of every type, the accepted spellings of a bool, numbers that fall
 * back to a default, and files that are missing or broken.
 */
using System;
using System.IO;
using System.Xml;
using sys;
using UnityCommon;
using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class XmlHelperTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "unitycommon-xml-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// VFS is shared by every test, so each instance takes its own GUID alias.
        /// </summary>
        private readonly string alias = "xml-" + Guid.NewGuid().ToString("N");

        public XmlHelperTests()
        {
            FileSystem fs = new FileSystem();
            fs.addDriver(new RawFileSystemDriver(root));
            VFS.AddFileSystem(alias, fs);
        }

        public void Dispose()
        {
            VFS.RemoveFileSystem(alias);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// Builds a throwaway document whose root is a single "item" element carrying one
        /// attribute.
        /// </summary>
        private static XmlElement Element(string attribute, string value)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = XmlHelper.AddElement(doc, doc, "item");
            XmlHelper.WriteString(element, attribute, value);
            return element;
        }

        [Fact]
        public void SavedValuesLoadBackThroughVfs()
        {
            XmlDocument doc = new XmlDocument();
            // Nests item under save, which is the path later passed to GetElement and GetElements.
            XmlElement item = XmlHelper.AddElement(doc, XmlHelper.AddElement(doc, doc, "save"), "item");
            XmlHelper.WriteFloat(item, "f", 1.5f);
            XmlHelper.WriteDouble(item, "d", 0.25);
            XmlHelper.WriteInt(item, "i", -7);
            // 4000000000 is past int's range, and 1 << 40 is 1099511627776, past 32 bits, so these
            // check that the full width survives.
            XmlHelper.WriteUInt(item, "u", 4000000000u);
            XmlHelper.WriteLong(item, "l", 1L << 40);
            XmlHelper.WriteBool(item, "b", true);
            XmlHelper.WriteString(item, "s", "monster");

            Assert.True(XmlHelper.SaveXmlDoc(doc, alias + ":save.xml"));
            XmlDocument loaded;
            Assert.True(XmlHelper.LoadXmlDoc(out loaded, alias + ":save.xml"));

            XmlElement e = XmlHelper.GetElement(loaded, "save/item");
            Assert.Equal(1.5f, XmlHelper.ReadFloat(e, "f"));
            Assert.Equal(0.25, XmlHelper.ReadDouble(e, "d"));
            Assert.Equal(-7, XmlHelper.ReadInt(e, "i"));
            Assert.Equal(4000000000u, XmlHelper.ReadUInt(e, "u"));
            Assert.Equal(1L << 40, XmlHelper.ReadLong(e, "l"));
            Assert.True(XmlHelper.ReadBool(e, "b"));
            Assert.Equal("monster", XmlHelper.ReadString(e, "s"));
            Assert.Equal("none", XmlHelper.ReadString(e, "missing", "none"));
            Assert.Single(XmlHelper.GetElements(loaded, "save/item"));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("True", true)]
        [InlineData("TRU", true)]
        [InlineData("TRUE", false)]
        [InlineData("yes", false)]
        public void ReadBoolAcceptsOnlyItsSpellings(string text, bool expected)
        {
            Assert.Equal(expected, XmlHelper.ReadBool(Element("v", text), "v"));
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("99999999999999999999")]
        public void UnparsableNumbersFallBackToTheDefault(string text)
        {
            XmlElement e = Element("v", text);
            Assert.Equal(5, XmlHelper.ReadInt(e, "v", 5));
            Assert.Equal(6L, XmlHelper.ReadLong(e, "v", 6L));
            Assert.Equal(7u, XmlHelper.ReadUInt(e, "v", 7u));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<save><item>")]
        public void MissingOrBrokenFileDoesNotLoad(string content)
        {
            // With null, no file is written. A missing file leaves doc null, while a broken one
            // gives a non-null doc, but both return false.
            if (content != null)
                VFS.SaveStringToFile(alias, string.Empty, "doc.xml", content);

            XmlDocument doc;
            Assert.False(XmlHelper.LoadXmlDoc(out doc, alias + ":doc.xml"));
            Assert.Equal(content == null, doc == null);
        }
    }
}
