using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityCommon
{
	/// <summary>
	/// Behaves like the parent RawFileSystemDriver, but records the full path of every file it opens until the next update
	/// </summary>
	public class UncachedFileSystemDriver : RawFileSystemDriver
	{
		#region Members and Properties
		/// <summary>
		/// The noBackupFlags_ holds the full paths of all the files opened since the last update.
		/// </summary>
		private List<string> noBackupFlags_ = new List<string>();
		#endregion
		#region Constructors
		public UncachedFileSystemDriver(string root) : base(root)
		{
		}

		#endregion

		/// <summary>
		/// Called once per frame through VFS.Update, so the list covers only files opened since the
		/// previous frame.
		/// </summary>
		public override void update()
		{
			noBackupFlags_.Clear();
		}

		public override Stream openFile(string file, FileMode mode)
		{
			var fullPath = getfullPath(file);
			// Each full path is recorded once per frame, even if opened many times.
			if (!noBackupFlags_.Contains(fullPath))
				noBackupFlags_.Add(fullPath);
			return base.openFile(file, mode);
		}

		public override T openAsset<T>(string file)
		{
			SOLVEDEXDebug.LogWarning("openAsset not implemented in UnchachedFileSystem");
			return default(T);
		}
	}
}
