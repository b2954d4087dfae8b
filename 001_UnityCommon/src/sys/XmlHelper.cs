/*
 * Loads, saves and reads XML documents and turns their attributes into typed values. Loading tries
 * the VFS path first and then a raw disk path, or reads a TextAsset from Resources; saving always
 * goes through VFS with FileMode.Create. Load and save return false and log the error instead of
 * throwing. The Read methods give the default when an attribute is missing or does not parse, and
 * the Write methods produce text that the matching Read methods can parse back.
 */
using System;
using System.IO;
using System.Globalization;
using System.Xml;

using UnityCommon;
using UnityCommon.Util;

namespace sys
{
	public class XmlHelper
	{
		public static bool LoadXmlDoc(out XmlDocument doc, string filename)
		{
			doc = null;

			// Open Stream, we use builtin stream on main platform
			Stream stream = null;
			// A location without a colon goes to the VFS "file" system; if VFS does not find it,
			// the same string is tried as a plain disk path.
			if (VFS.Exists(filename))
				stream = VFS.OpenFile(filename, FileMode.Open);
			else if (File.Exists(filename))
				stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			else
			{
				UnityEngine.SOLVEDEXDebug.Log(string.Format("ERROR: Couldn't open file: '{0}'\n", filename));
				// On this path doc stays null.
				return false;
			}

			doc = new XmlDocument();
			// With no resolver, Load fetches no external DTDs or entities.
			doc.XmlResolver = null;

			try
			{
				doc.Load(stream);	
			}
			catch (Exception e)
			{
				UnityEngine.SOLVEDEXDebug.Log(string.Format("ERROR: Couldn't parse file: '{0}'\n{1}\n", filename, e.ToString()));
				// doc is not null here, even though the load failed, so callers must check the
				// result.
				return false;
			}
			finally
			{
				// Runs on success and failure alike, so the stream is always closed.
				if (stream != null) stream.Close();
			}

			return true;
		}

		public static bool LoadXmlFromResource(out XmlDocument doc, string filename)
		{
			doc = null;

			// The name is a path inside a Resources folder, given without its file extension.
			UnityEngine.TextAsset asset = UnityEngine.Resources.Load(filename, typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
			if (asset == null)
			{
				UnityEngine.SOLVEDEXDebug.Log(string.Format("ERROR: Couldn't open file: '{0}'\n", filename));
				return false;
			}

			doc = new XmlDocument();
			doc.XmlResolver = null;

			try
			{               
                StringReader r = new StringReader(asset.text);
                doc.Load(r);
                r.Close();
            }
			catch (Exception e)
			{
				UnityEngine.SOLVEDEXDebug.Log(string.Format("ERROR: Couldn't parse file: '{0}'\n{1}\n", filename, e.ToString()));
				return false;
			}

			return true;
		}

		public static bool SaveXmlDoc( XmlDocument doc, string filename)
		{
			try
			{
				// Going through VFS with Create runs any file monitors on the location, and a raw
				// driver creates missing parent folders. Any exception is logged and gives false.
				using(var stream = VFS.OpenFile(filename, FileMode.Create))
					doc.Save(stream);
			}
			catch (Exception e)
			{
				UnityEngine.SOLVEDEXDebug.Log(string.Format("ERROR: Couldn't save file: '{0}'\n{1}\n", filename, e.ToString()));
				return false;
			}

			return true;
		}

		public static XmlElement AddElement(XmlDocument doc, XmlNode node, string name)
		{
			XmlElement newNode = doc.CreateElement(name);
			node.AppendChild(newNode);
			return newNode;
		}

		public static XmlElement GetElement(XmlNode node, string name)
		{
			// The name is an XPath relative to node; a missing match or a node that is not an
			// element gives null.
			return node.SelectSingleNode(name) as XmlElement;
		}

		public static XmlNodeList GetElements(XmlNode node, string name)
		{
			return node.SelectNodes(name);
		}

		public static string ReadString(XmlElement elementNode, string attribute)
		{
			return ReadString(elementNode, attribute, string.Empty);
		}
		
		public static string ReadString(XmlElement elementNode, string attribute, string defaultValue)
		{
			// Only a missing attribute gives the default; an attribute that is present but empty
			// gives an empty string.
			if (!elementNode.HasAttribute(attribute))
				return defaultValue;
			return elementNode.GetAttribute(attribute);
		}
		
		public static bool ReadBool(XmlElement elementNode, string attribute)
		{
			return ReadBool(elementNode, attribute, false);
		}

		public static bool ReadBool(XmlElement elementNode, string attribute, bool defaultValue)
		{
			if (!elementNode.HasAttribute(attribute))
				return defaultValue;
			string boolString = elementNode.GetAttribute(attribute);
			// Only these exact spellings count as true. Any other text, such as "TRUE" or "yes",
			// gives false even when the default is true.
			if (boolString.Equals("1") || boolString.Equals("true") || boolString.Equals("True") || boolString.Equals("TRU"))
				return true;
			return false;
		}

		public static float ReadFloat(XmlElement elementNode, string attribute)
		{
			return ReadFloat(elementNode, attribute, 0.0f);
		}
		
		public static float ReadFloat(XmlElement elementNode, string attribute, float defaultValue)
		{
			if (!elementNode.HasAttribute(attribute))
				return defaultValue;
			// The default is kept if parsing throws, for example "abc" gives defaultValue.
			// Invariant culture with NumberStyles.Any reads "1,234.5" as 1234.5 on any locale.
			float result = defaultValue;	
			string floatString = elementNode.GetAttribute(attribute);
            
            try
            {
               result = UnityCommon.Util.Utils.ParseFloat(floatString);
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static double ReadDouble(XmlElement elementNode, string attribute)
		{
			return ReadDouble(elementNode, attribute, 0.0d);
		}

		public static double ReadDouble(XmlElement elementNode, string attribute, double defaultValue)
		{
			if (!elementNode.HasAttribute(attribute))
				return defaultValue;
			double result = defaultValue;	
			string floatString = elementNode.GetAttribute(attribute);
            
            try
            {
               result = UnityCommon.Util.Utils.ParseDouble(floatString);
			}
			catch (Exception)
			{
			}
			return result;
		}

        public static int ReadInt(XmlElement elementNode, string attribute)
		{
			return ReadInt(elementNode, attribute, 0);
		}
		
		public static int ReadInt(XmlElement elementNode, string attribute, int defaultValue)
		{
			if (!elementNode.HasAttribute(attribute)) 
				return defaultValue;
			int result = defaultValue;		
			string intString = elementNode.GetAttribute(attribute);
			try
			{
                // NumberStyles.Any accepts thousands separators, so "1,000" gives 1000; text that
                // fails to parse or does not fit keeps the default.
                result = int.Parse(intString, NumberStyles.Any, CultureInfo.InvariantCulture);
            }
			catch (Exception)
			{
			}
			return result;
		}

		public static uint ReadUInt(XmlElement elementNode, string attribute)
		{
			return ReadUInt(elementNode, attribute, 0);
		}
		
		public static uint ReadUInt(XmlElement elementNode, string attribute, uint defaultValue)
		{
			if (!elementNode.HasAttribute(attribute)) 
				return defaultValue;
			uint result = defaultValue;		
			string intString = elementNode.GetAttribute(attribute);
			try
			{
                // A negative value such as "-1" does not fit a uint, so the default is returned.
                result = uint.Parse(intString, NumberStyles.Any, CultureInfo.InvariantCulture);
            }
			catch (Exception)
			{
			}
			return result;
		}
		
		public static long ReadLong(XmlElement elementNode, string attribute)
		{
			return ReadLong(elementNode, attribute, 0);
		}
		
		public static long ReadLong(XmlElement elementNode, string attribute, long defaultValue)
		{
			if (!elementNode.HasAttribute(attribute)) 
				return defaultValue;
			long result = defaultValue;		
			string longString = elementNode.GetAttribute(attribute);
			try
			{
				result = long.Parse(longString, NumberStyles.Any, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public static void WriteFloat(XmlElement node, string name, float value)
		{
			// Invariant culture always writes a dot, for example 1.5 becomes "1.5", which
			// ReadFloat reads back on any locale.
			node.SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
		}
		
		public static void WriteDouble(XmlElement node, string name, double value)
		{
			node.SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void WriteInt(XmlElement node, string name, int value)
		{
			node.SetAttribute(name, value.ToString());
		}

		public static void WriteLong(XmlElement node, string name, long value)
		{
			node.SetAttribute(name, value.ToString());
		}

		public static void WriteUInt(XmlElement node, string name, uint value)
		{
			node.SetAttribute(name, value.ToString());
		}

		public static void WriteString(XmlElement node, string name, string value)
		{
			node.SetAttribute(name, value);
		}

		public static void WriteBool(XmlElement node, string name, bool value)
		{
			// Writes "1" or "0", and ReadBool accepts both.
			node.SetAttribute(name, (value ? 1 : 0).ToString());
		}
	}
}
