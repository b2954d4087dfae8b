/*
 * Asset that stores a version, a list of bundle entries and GUID entries, each holding a key, a
 * path and a bundle index. GetPath scans GUIDS in order and returns the first entry whose key
 * compares equal, or null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DLC{
	public class GlobalLookupData : ScriptableObject{
		
		public int version;
		public List<BundleInfo> bundleInfo = new List<BundleInfo>();
		public List<GUID> GUIDS = new List<GUID>();
		
		[System.Serializable]
		public class GUID{
			public string key;
			public string path;
			public int bundleIndex;
		}
		
		public GUID GetPath(string guid)
		{
			foreach(GUID gguid in GUIDS)
			{
				if (gguid.key.CompareTo(guid) == 0)
				{
					return gguid;
				}
			}
			return null;
		}
	}

	[System.Serializable]
	public class BundleInfo{
		public string realtiveUrlPath;
		public bool preload;
		/// <summary>
		/// Defaults to int.MaxValue when no order is set.
		/// </summary>
		public int loadOrder = int.MaxValue;
	}

}
