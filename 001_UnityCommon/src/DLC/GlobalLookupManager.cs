using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityCommon;

using AdvancedInspector;

namespace DLC
{
    [System.Serializable]
	public partial class GlobalLookupManager : SingletonBehaviour<GlobalLookupManager>
	{
		public float forceWaitBundle;
		
		[Inspect]

		//Used for easy keep track if we can unload all asset bundles
		private UDictionary<string, AssetBundle> bundles = new UDictionary<string, AssetBundle>();
		private List<string> loadingBundles = new List<string>();

		//Dictionaries for em speed
		private Dictionary<string, BundleObj> guid2BundleObj = new Dictionary<string, GlobalLookupManager.BundleObj> ();
		public GlobalLookupData globalData;

		public float forceWaitObject;

		private AssetBundleManifest serverManifest;
		private AssetBundleManifest localManifest;

		private string currentDLCURL = string.Empty;
		
		public event DLCErrorDelegate OnError;

		private List<string> remainingBundles;

		public delegate void DLCErrorDelegate(DLCError error, string description);
		public delegate void OnDLCEndedDelegate(bool dlcIsNew, int version);
		public static event OnDLCEndedDelegate OnDLCEnded;

		public delegate void OnDLCStartedDelegate();
		public static event OnDLCStartedDelegate OnDLCStarted;
		
		public delegate void OnStatusUpdateDelegate(string status, float numerator, float denominator);
		public static OnStatusUpdateDelegate OnStatusUpdate;
		
		
		public static bool ignoreDLC{ get{ return false;} }
		
		public static void Log(string s)
		{
		}
		
		public int serverVersion{get;private set;}
		public int localVersion{get;private set;}
		
		public int currentVersion{
			get{
				if(serverVersion>1)
					return serverVersion;
				else
					return localVersion;
			}
		}
		
		public bool IsReady{
			get{return serverManifest!=null && globalData!=null;}
		}
		
		string platform
		{
			get
			{
				switch (Application.platform)
				{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return "StandaloneWindows";
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					return "StandaloneOSXIntel";
				default:
					return null;
				}
			}
		}

		public WWW LoadFromLocalOrCacheOrDownload(string bundleName)
		{
			Hash128 localHash = localManifest.GetAssetBundleHash(bundleName);
			Hash128 serverHash = serverManifest.GetAssetBundleHash(bundleName);

			string url;
			if(localHash.Equals(serverHash))
			{
				url = GetURL(true);
			}
			else
			{
				url = GetURL(false);
			}
			
			string bundleUrl = string.Format("{0}{1}", url, bundleName);
			return WWW.LoadFromCacheOrDownload(bundleUrl, serverHash);
		}

		public bool IsBundleLoaded(string bundleName)
		{
			return bundles.ContainsKey(bundleName);
		}

		public Object GetAssetFromBundle(string bundleName, string assetName)
		{
			if(!IsBundleLoaded(bundleName))
				return null;
			
			return bundles[bundleName].LoadAsset(assetName);
		}

		public T GetAssetFromBundleByName<T>(string bundleName, string assetName) where T : UnityEngine.Object
		{
			if(!IsBundleLoaded(bundleName))
				return null;
			
			foreach (var path in bundles[bundleName].GetAllAssetNames())
			{
				if (string.Compare(Path.GetFileNameWithoutExtension(path), assetName, System.StringComparison.OrdinalIgnoreCase) == 0)
				{
					return bundles[bundleName].LoadAsset<T>(path);
				}
			}
			
			return null;
		}
		
		[System.Obsolete("Synchronous Loading is bad!")]
		public bool LoadBundleSync(string bundleName)
		{
			if(IsBundleLoaded(bundleName))
			{
				return true;
			}
			Hash128 hash = new Hash128(0,0,0,0);
			if(serverManifest != null)
			{
				string[] dependencies = serverManifest.GetAllDependencies(bundleName);
				foreach(string s in dependencies)
				{
					if(!LoadBundleSync(s))
					{
						return false;
					}
				}
				hash = serverManifest.GetAssetBundleHash(bundleName);
			}
			
			Log ("LoadBundleSync Load "+bundleName+" / "+hash);
			
			using (WWW www = LoadFromLocalOrCacheOrDownload(bundleName))
			{
				if (!string.IsNullOrEmpty(www.error))
				{
					SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
					SOLVEDEXDebug.LogError(www.error);
					setError(DLCError.RemoteBundle, www.error);
					return false;
				}
				bundles.Add(bundleName, www.assetBundle);
			}	
			Log ("LoadBundleSync "+bundleName+" / "+hash+" SUCESS");
			return true;
		}

		public IEnumerator LoadBundleCoroutine(string bundleName, bool loadDependencies)
		{
			if(IsBundleLoaded(bundleName))
			{
				yield break;
			}
			bool wasLoading=false;
			while(loadingBundles.Contains(bundleName))
			{
				wasLoading = true;
				yield return null;
			}
			if(wasLoading)
				yield break;
			
			if(remainingBundlesDownloading!=null && remainingBundlesDownloading.Contains(bundleName))
				yield return null;
			
			loadingBundles.Add(bundleName);
			DoStatusUpdate("DLC_PREPARING_CONTENT",0,0);

			if(remainingBundlesDownloading!=null)
				while(remainingBundlesDownloading!=null && remainingBundlesDownloading.Contains(bundleName))
					yield return null;
			
			if(forceWaitBundle != 0)
				yield return new WaitForSeconds(forceWaitBundle);
			
			Hash128 hash = new Hash128(0,0,0,0);
			if(serverManifest != null)
			{
				if(loadDependencies)
				{
					string[] dependencies = serverManifest.GetAllDependencies(bundleName);
					for(int i = 0; i< dependencies.Length; i++)
					{
						if(dependencies[i].CompareTo(bundleName) != 0 && !IsBundleLoaded(dependencies[i]))
						{
							//Reccursive
							yield return StartCoroutine(LoadBundleCoroutine(dependencies[i],false));
						}
						
						if(error != DLCError.None)
						{
							loadingBundles.Remove(bundleName);
							yield break;
						}
					}
				}
				hash = serverManifest.GetAssetBundleHash(bundleName);
			}
			using(WWW www =  LoadFromLocalOrCacheOrDownload(bundleName))
			{
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
				{
					SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
					SOLVEDEXDebug.LogError(www.error);
					setError(DLCError.RemoteBundle, www.error);
					loadingBundles.Remove(bundleName);
					yield break;
				}
				bundles.Add(bundleName, www.assetBundle);
			};
			
			loadingBundles.Remove(bundleName);
			yield return null;
		}
		
		void OnDisable()
		{	
			Log ("Unloading Bundles");
			foreach(KeyValuePair<string, AssetBundle> bundle in bundles)
			{
				bundle.Value.Unload(true);
			}	
			bundles.Clear();
			Log ("Bundles Unloaded");
		}
		
		private void buildGuidCache()
		{	
			Log ("DLC BuildGuidCache");
			guid2BundleObj.Clear();
			for(int i=0;i<globalData.GUIDS.Count;i++)
			{
				if(!guid2BundleObj.ContainsKey(globalData.GUIDS[i].key))
				{
					guid2BundleObj.Add( globalData.GUIDS[i].key, new BundleObj(){ Info = globalData.bundleInfo[globalData.GUIDS[i].bundleIndex], Path = globalData.GUIDS[i].path });
				}
				else
				{
					SOLVEDEXDebug.LogError ("Couldn't add GUID key: "+globalData.GUIDS[i].path);
				}
			}
		}

		public ObjLoadRequest<T> LoadObjectAsync<T>(ObjectRef<T> o) where T : UnityEngine.Object
		{
			Log ("LoadGameObjectAsync<T>: guid="+o.guid+" name="+globalData.GetPath(o.guid).path);
			return new ObjLoadRequest<T>(this, o,false);
		}

		public void UnloadBundle(string bundleName)
		{
			AssetBundle b = null;
			if(bundles.TryGetValue(bundleName, out b))
			{
				b.Unload(false);
				bundles.Remove(bundleName);
			}
		}

		public void UnloadBundle(ObjectRefBase objref, bool forceUnload = false)
		{
			BundleObj bundleobj;
			if(!guid2BundleObj.TryGetValue(objref.guid,out bundleobj))
			{
				SOLVEDEXDebug.LogError ("Error GUID not found? guid='"+objref.guid+"'",null);
				return;
			}
			
			BundleInfo info = bundleobj.Info;
			AssetBundle b = null;
			if(bundles.TryGetValue(info.realtiveUrlPath, out b))
			{
				b.Unload(forceUnload);
				bundles.Remove(info.realtiveUrlPath);
			}
		}
		
		public ObjLoadRequest<T> LoadAllAsync<T>(ObjectRef<T> o) where T : UnityEngine.Object
		{
			Log ("LoadAllAsync<T>: guid="+o.guid);
			return new ObjLoadRequest<T>(this, o,true);
		}


		string GetURL(bool local)
		{
			if(!local && !ignoreDLC)
				return currentDLCURL;

#if UNITY_EDITOR
			string url = "file://" + Application.dataPath + "/../StreamingAssets/DLC/";
#elif UNITY_STANDALONE_OSX
			string url = "file://" + Application.dataPath + "/Resources/Data/StreamingAssets/DLC/";
#elif UNITY_STANDALONE_WIN
			string url = "file://" + Application.dataPath + "/StreamingAssets/DLC/";
#elif UNITY_ANDROID
			string path = Application.dataPath + "!/assets/DLC/";
			string url = "jar:file://" + path.ToString();
#elif UNITY_IOS
			string url = "file://" + Application.dataPath + "/Raw/DLC/";
#else
			string url =
				"file://" + Application.dataPath + "/DLC/";
#endif
			return url;
		}

		public DLCError error {get;private set;}
		public void setError(DLCError error, string description)
		{
			this.error = error;
			if(OnError!=null)
				OnError.Invoke(this.error, description);
		}

		public float RemainingProgress{get;private set;}
		private Coroutine remainingBundlesCoroutine;
		List<string> remainingBundlesDownloading;
		public void loadRemainingBundles()
		{
			remainingBundlesCoroutine = StartCoroutine(loadRemainingBundlesCoroutine());
		}
		
		public IEnumerator loadRemainingBundlesCoroutine()
		{
			RemainingProgress=0;
			remainingBundlesDownloading = new List<string>();
			yield return null;
			if(remainingBundles == null)
				yield break;
			for(int i=0 ; i< remainingBundles.Count; i++)
			{
				string bundleName = remainingBundles[i];
				if(bundles.ContainsKey(bundleName) || loadingBundles.Contains(bundleName) || remainingBundlesDownloading.Contains(bundleName) )
					continue;
				remainingBundlesDownloading.Add(bundleName);

				using (WWW www = LoadFromLocalOrCacheOrDownload(bundleName))
				{
					while(!www.isDone)
						yield return null;
					
					if (!string.IsNullOrEmpty(www.error))
					{
						SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
						SOLVEDEXDebug.LogError(www.error);
						setError(DLCError.RemoteBundle, www.error);
						remainingBundlesDownloading.Remove(bundleName);
						yield break;
					}
					
					
					www.assetBundle.Unload(true);
					remainingBundlesDownloading.Remove(bundleName);
				}
				RemainingProgress +=100f/remainingBundles.Count;
			}
			remainingBundles.Clear();
		}

		public static void DoStatusUpdate(string status, float numerator, float denominator)
		{
			if(OnStatusUpdate != null)
				OnStatusUpdate.Invoke(status, numerator, denominator);
		}
		
		private static void GetBundleCollections(GlobalLookupData globaldata, AssetBundleManifest manifest, out List<string> initial, out List<string> remaining)
		{
			initial = new List<string>();
			foreach(var bundleinfo in globaldata.bundleInfo)
			{
				if(bundleinfo.preload && !initial.Contains(bundleinfo.realtiveUrlPath) && !Caching.IsVersionCached(bundleinfo.realtiveUrlPath, manifest.GetAssetBundleHash(bundleinfo.realtiveUrlPath))  )
				{
					initial.Add(bundleinfo.realtiveUrlPath);
					foreach(string dependency in manifest.GetAllDependencies(bundleinfo.realtiveUrlPath))
					{	
						if(!initial.Contains(dependency) && !Caching.IsVersionCached(dependency, manifest.GetAssetBundleHash(dependency))  )
						{
							initial.Add(dependency);
						}
					}
				}
			}
			
			remaining = new List<string>();
			foreach(var bundleinfo in globaldata.bundleInfo)
			{
				if(!bundleinfo.preload && !  remaining.Contains(bundleinfo.realtiveUrlPath) &&!initial.Contains(bundleinfo.realtiveUrlPath) && !Caching.IsVersionCached(bundleinfo.realtiveUrlPath, manifest.GetAssetBundleHash(bundleinfo.realtiveUrlPath))  )
				{
					remaining.Add(bundleinfo.realtiveUrlPath);
					foreach(string dependency in manifest.GetAllDependencies(bundleinfo.realtiveUrlPath))
					{	
						if(!remaining.Contains(dependency) && !initial.Contains(dependency) && !Caching.IsVersionCached(dependency, manifest.GetAssetBundleHash(dependency))  )
						{
							remaining.Add(dependency);
						}
					}
				}
			}
		}
		
		IEnumerator bundleCoroutine(string bundleName, bool useCache, bool useLocal, Hash128 hash, System.Action<WWW> handler)
		{
			string url = string.Format("{0}{1}", GetURL(useLocal), bundleName);

			SOLVEDEXDebug.LogFormat("Bundle Coroutine: {0}", url);
			WWW www;
			if(useCache)
				www = WWW.LoadFromCacheOrDownload(url, hash);
			else 
				www = new WWW(url);
				
			using(www)
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error))
					handler(www);
				else
				{	
					SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
					SOLVEDEXDebug.LogError(www.error);
					setError(DLCError.RemoteBundle, www.error);
				}
			}
		}

		IEnumerator bundleCoroutine(string bundleName, bool useCache, bool useLocal, int version, System.Action<WWW> handler)
		{
			string url = string.Format("{0}{1}", GetURL(version==0?true:useLocal), bundleName);
			
			SOLVEDEXDebug.LogFormat("Bundle Coroutine: {0}", url);
			WWW www;
			if(useCache)
				www = WWW.LoadFromCacheOrDownload(url, version);
			else 
				www = new WWW(url);
			
			using(www)
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error))
					handler(www);
				else
				{	
					SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
					SOLVEDEXDebug.LogError(www.error);
					setError(DLCError.RemoteBundle, www.error);
				}
			}
		}


		void load()
		{
			using (Stream stream = UnityCommon.VFS.OpenFile("cache:dlcinfo", FileMode.Open))
			{
				if(stream != null)
				{
					using(BinaryReader reader = new BinaryReader(stream))
					{
						localVersion = reader.ReadInt32();
						serverVersion = reader.ReadInt32();
						try
						{
							currentDLCURL = reader.ReadString();
						}
						catch
						{
							currentDLCURL = string.Empty;
						}
					}
				}
			}
			if(localVersion==0)
				localVersion =1;
			if(serverVersion==0)
				serverVersion =1;
		}
		void save()
		{
			using (Stream stream = UnityCommon.VFS.OpenFile("cache:dlcinfo", FileMode.Create))
			{
				using(BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(localVersion);
					writer.Write(serverVersion);
					if(currentDLCURL!=null)
						writer.Write(currentDLCURL);
					else
						writer.Write(string.Empty);
					
				}
			}
		}


		public IEnumerator Startup()
		{	
			load();
			while(!Caching.ready)
				yield return null;
			
			yield return StartCoroutine(  bundleCoroutine("Local", false, true, 0, (www)=>{
				
				localManifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
				www.assetBundle.Unload(false);
			}) );
			
			AssetBundle masterBundle = null;
			yield return StartCoroutine(  bundleCoroutine("master.unity3d", false, true, 0, (www)=>{
				
				masterBundle = www.assetBundle;
			}) );
			
			if(masterBundle != null)
			{
				var r = masterBundle.LoadAssetAsync(masterBundle.GetAllAssetNames()[0],typeof(GlobalLookupData));
				yield return r;
				localVersion = (r.asset as GlobalLookupData).version;
				masterBundle.Unload(true);
			}
			
			save();
		}

		public IEnumerator UpdateDLC(int version, string url, bool firstLoad)
		{
			string previousURL = currentDLCURL;
			currentDLCURL = url;

			foreach(KeyValuePair<string, AssetBundle> entry in bundles)
			{
				entry.Value.Unload(true);
			}
			bundles.Clear();
			Resources.UnloadUnusedAssets();

			string serverManifestName;
			bool useLocal;
			if(ignoreDLC)
			{
				serverManifestName = "Local";
				useLocal = true;
			}
			else if(string.IsNullOrEmpty(currentDLCURL))
			{
				serverManifestName = "Local";
				useLocal = true;
			}
			else
			{
				serverManifestName = "Server";
				useLocal = false;
			}

			serverManifest = null;
			yield return StartCoroutine(  bundleCoroutine(serverManifestName, true, useLocal, version, (www)=>{
				
				serverManifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
				www.assetBundle.Unload(false);
				serverVersion = version;
			}) );
			
			if(serverManifest == null)
			{
				currentDLCURL = previousURL;
				yield break;
			}
			
			yield return StartCoroutine(LoadBundleCoroutine("master.unity3d", false));//All start with the master!
			if(!IsBundleLoaded("master.unity3d"))
				yield break;
			var r = bundles["master.unity3d"].LoadAssetAsync(bundles["master.unity3d"].GetAllAssetNames()[0],typeof(GlobalLookupData));
			yield return r;
			globalData = r.asset as GlobalLookupData;
			serverVersion = globalData.version;

			save();
			buildGuidCache();

			List<string> changedBundles = new List<string>();
			foreach(string bundleName in serverManifest.GetAllAssetBundles())
			{
				Hash128 serverHash = serverManifest.GetAssetBundleHash(bundleName);
				if(!Caching.IsVersionCached(bundleName, serverHash))
				{
					Hash128 localHash = localManifest.GetAssetBundleHash(bundleName);
					if(!localHash.Equals(serverHash))
					{
						SOLVEDEXDebug.LogFormat("NEW DLC Bundle: {0}", bundleName);
						changedBundles.Add(bundleName);
					}
				}
			}

			for(int i=0 ; i< changedBundles.Count; i++)
			{
				DoStatusUpdate("DLC_DOWNLOADING_CONTENT",0,1);
				string bundleName = changedBundles[i];
				using (WWW www = LoadFromLocalOrCacheOrDownload(bundleName))
				{
					while(!www.isDone)
					{
						DoStatusUpdate("DLC_DOWNLOADING_CONTENT", (float)i/(float)changedBundles.Count*100f + www.progress*100f/changedBundles.Count, 1);
						yield return null;
					}
					
					if (!string.IsNullOrEmpty(www.error))
					{
						SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
						SOLVEDEXDebug.LogError(www.error);
						setError(DLCError.RemoteBundle, www.error);
						yield break;
					}
					
					www.assetBundle.Unload(true);
				}
				DoStatusUpdate("DLC_DOWNLOADING_CONTENT",100,1);
			}

			if(error == DLCError.None)
			{
				if(OnDLCEnded!=null)
					OnDLCEnded.Invoke(true, version);
			}
			else if(OnDLCEnded!=null)
			{
				OnDLCEnded.Invoke(false, version);
			}

			remainingBundles = new List<string>();
			foreach(var bundleinfo in globalData.bundleInfo)
			{
				if(!Caching.IsVersionCached(bundleinfo.realtiveUrlPath, serverManifest.GetAssetBundleHash(bundleinfo.realtiveUrlPath)))
				{
					remainingBundles.Add(bundleinfo.realtiveUrlPath);
				}
			}
		}
		
	

		public partial class ObjLoadRequest<T> where T : UnityEngine.Object
		{
			public T ResultObject;
			private GlobalLookupManager manager;

			public ObjectRef<T> objref;

			private bool loadAll;

			public DLCError error;

			public ObjLoadRequest(GlobalLookupManager manager, ObjectRef<T> objref, bool loadAll) 
			{
				this.manager = manager;
				this.objref = objref;
				this.loadAll = loadAll;
			}
			
			public IEnumerator WaitForLoaded()
			{	
				BundleObj budleobj;
				if(!manager.guid2BundleObj.TryGetValue( objref.guid ,out budleobj))
				{
					SOLVEDEXDebug.LogError("Error GUID not found (weak referenced object not bundled)? guid='"+objref.guid+"' IS NULL");
					error = DLCError.UnbundledReference;
					yield break;
				}

				BundleInfo info = budleobj.Info;
				AssetBundle bundle;
				//If loaded already we save time
				if(!manager.bundles.TryGetValue( info.realtiveUrlPath ,out bundle))
				{
					yield return manager.StartCoroutine( manager.LoadBundleCoroutine(info.realtiveUrlPath, true) );
					
					if(manager.error != DLCError.None)
					{
						error = manager.error;
						yield break;
					}
					
					try
					{
						bundle = manager.bundles[ info.realtiveUrlPath ];
					}
					catch(System.Exception e)
					{
						SOLVEDEXDebug.Log(e.ToString());
					}
				}
				
				if(loadAll)
				{
					var allasyncrequest = bundle.LoadAllAssetsAsync();
					yield return allasyncrequest;
				}
				
				if(GlobalLookupManager.Instance.forceWaitObject!=0.0f)
					yield return new WaitForSeconds(GlobalLookupManager.Instance.forceWaitObject);
				
				{
					var assetRequest = bundle.LoadAssetAsync(budleobj.Path,typeof(T));
					yield return assetRequest;
					
					ResultObject = assetRequest.asset as T;
				}
			}
		}
		private struct BundleObj
		{
			public BundleInfo Info;
			public string Path;
		}
		public enum DLCError{
			None,
			LocalManifest,
			RemoteManifest,
			LocalBundle,
			RemoteBundle,
			UnbundledReference
		};
	}
}
