/*
 * Maps relative paths onto a folder on the local disk so that FileSystem can read, write, list and
 * delete real files through the IFileSystemDriver calls. Every method joins Root and the given
 * path through getfullPath, so Root must end in '/' for the join to form a valid path; the
 * constructor adds it. Equals and GetHashCode compare only Root.
 */
using System;
using System.IO;
using UnityEngine;

namespace UnityCommon
{
	/// <summary>
	/// This driver stores data on the local filesystem.  Maps onto unity's Application.persistentDataPath
	/// </summary>
	public class RawFileSystemDriver : IFileSystemDriver
	{
		#region Properties
		public string Root
		{
			get;
			private set;
		}
		#endregion
		#region Constructors
		public RawFileSystemDriver(string root)
		{
			// Makes sure the root ends in '/', for example "levels" becomes "levels/" while
			// "levels/" stays as it is.
			Root = root.EndsWith("/") ? root : String.Format("{0}/", root);
		}
		#endregion

		public virtual void update()
		{
		}

		public bool exists(string file, bool isDir)
		{
			string fullPath = getfullPath(file);
			// When isDir is true only a folder counts; a file of the same name gives false.
			if (isDir)
				return Directory.Exists(fullPath);
			if (File.Exists(fullPath))
				return true;
			return false;
		}

		public virtual Stream openFile(string file, FileMode mode)
		{
			var fullPath = getfullPath(file);
			Stream s = null;
			switch (mode)
			{
				case FileMode.Create:
					// Creates the parent folder first, for example "save/a/b.xml" creates
					// "save/a", so a write into a new subfolder does not fail.
					int spot = fullPath.LastIndexOf('/');
					if (spot != -1)
					{
						var subDir = fullPath.Substring(0, spot);
						if (!Directory.Exists(subDir))
							Directory.CreateDirectory(subDir);
					}
					s = File.Open(fullPath, mode, FileAccess.Write, FileShare.None);
					break;
				case FileMode.Open:
					s = File.Open(fullPath, mode, FileAccess.Read, FileShare.Read);
					break;
				// These modes leave s null, so the caller gets null instead of a stream.
				case FileMode.CreateNew:
				case FileMode.OpenOrCreate:
				case FileMode.Truncate:
				case FileMode.Append:
					break;
			}

			return s;
		}

		public virtual T openAsset<T>(string file) where T : UnityEngine.Object
		{
			SOLVEDEXDebug.LogWarning("openAsset not implemented in RawFileSystem");
			return default(T);
		}

		public void deleteFile(string file)
		{
			File.Delete(getfullPath(file));
		}

		public void deleteDirectory(string file)
		{
			Directory.Delete(getfullPath(file));
		}

		public string[] find(string root, string pattern, bool recursive)
		{
			try
			{
				string[] result = Directory.GetFiles(getfullPath(root), pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
				for (int i = 0; i < result.Length; i++)
					result[i] = result[i].Replace(Root, string.Empty).Replace("\\", "/");
				return result;
			}
			catch
			{
				return new string[0];
			}
		}

		protected string getfullPath(string file)
		{
			return String.Format("{0}{1}", Root, file);
		}

		/// <summary>
		/// FileSystem.removeDriver and contains go through List.Remove and Contains, which use
		/// this, so any two drivers with the same Root count as one.
		/// </summary>
		public override bool Equals(object obj)
		{
			RawFileSystemDriver tmp = obj as RawFileSystemDriver;
			return tmp != null && tmp.Root.Equals(Root);
		}

		public override int GetHashCode()
		{
			return Root.GetHashCode();
		}
	}
}
