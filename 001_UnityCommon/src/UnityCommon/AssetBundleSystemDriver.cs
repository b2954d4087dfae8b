using System;
using System.IO;
using UnityEngine;

namespace UnityCommon
{
	/// <summary>
	/// This driver stores data in an archive for runtime processing. It is read only and just for runtime
	/// </summary>
	public class AssetBundleSystemDriver : IFileSystemDriver
	{
		#region Members
		private AssetBundle bundle_ = null;
		private WWW www_ = null;
		#endregion
		#region Properties
		public string Root
		{
			get;
			private set;
		}
		#endregion
		#region Constructors
		/// <summary>
		/// An empty path means no bundle is loaded, and every lookup falls back to Resources.
		/// </summary>
		public AssetBundleSystemDriver(string bundlePath)
		{
			Root = string.IsNullOrEmpty(bundlePath) ? string.Empty : bundlePath;
			if (!String.IsNullOrEmpty(Root))
			{
				// The version is fixed at 1, so a cached bundle at this path is reused rather than
				// downloaded again. The bundle is taken in update once the download has
				// finished.
				www_ = WWW.LoadFromCacheOrDownload(bundlePath, 1);
			}
		}

		#endregion

		public virtual void update()
		{
			if (www_ != null && www_.isDone)
			{
				if (string.IsNullOrEmpty(www_.error))
					bundle_ = www_.assetBundle;
				www_ = null;
			}
		}

		/// <summary>
		/// isDir is ignored; for the Resources fallback, exists actually loads the asset to test
		/// it.
		/// </summary>
		public bool exists(string file, bool isDir)
		{
			if (bundle_ != null)
				return bundle_.Contains(file);
			else
				return Resources.Load(file) != null;
		}

		public virtual Stream openFile(string file, FileMode mode)
		{
			SOLVEDEXDebug.LogWarning("openFile not implemented in Bundle");
			return null;
		}

		public virtual T openAsset<T>(string file) where T : UnityEngine.Object
		{
			if (bundle_ != null)
				return bundle_.LoadAsset(file, typeof(T)) as T;
			else
				return Resources.Load<T>(file);
		}

		public void deleteFile(string file)
		{
			SOLVEDEXDebug.LogWarning("deleteFile not implemented in Bundle");
		}

		public void deleteDirectory(string file)
		{
			SOLVEDEXDebug.LogWarning("deleteDirectory not implemented in Bundle");
		}

		public string[] find(string root, string pattern, bool recursive)
		{
			SOLVEDEXDebug.LogWarning("find not implemented in Bundle");
			return new string[0];
		}
	}
}
