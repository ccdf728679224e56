/*
 * Acts as the single point of access to game data and asset bundles, shared through a static
 * Loader instance that Init must create before any static call is made. LoadData runs Load, which
 * for each GameData type loads the bundle "data_<TypeName>", copies its objects into dataLists_,
 * and unloads the bundle again; it then keeps the "messages" bundle and sets Loaded. Asset lookups
 * try Resources first, then bundles already held in memory, then a copy on disk under
 * persistentDataPath/assets, and last the server URL. DownloadLatestAssetFiles compares local MD5
 * hashes with the server's and downloads only the files that differ. The downloads dictionary and
 * completedDownloads counter supply progress figures while that happens.
 */
using solritor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debug = solritor.Debug;

namespace Pelrania
{
	public partial class DataLoader : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Counts the downloads finished in the current batch. It is reset once the batch empties,
		/// so progress figures begin again from zero.
		/// </summary>
		private int completedDownloads;
		
		/// <summary>
		/// Holds the downloads in flight, keyed by URL. An entry is removed when its download
		/// finishes or fails.
		/// </summary>
		private Dictionary<string, UnityEngine.WWW> downloads = new Dictionary<string, UnityEngine.WWW>();
		
		/// <summary>
		/// Holds bundles kept resident, keyed by bundle ID with no extension. Each one stays until
		/// it is unloaded or until Term runs.
		/// </summary>
		private Dictionary<string, UnityEngine.AssetBundle> assetBundles = new Dictionary<string, UnityEngine.AssetBundle>();

		private bool Loaded;

		#region GameData Loading
		/// <summary>
		/// Holds per-type data lists filled by Load. When it holds a type, reads come from here and
		/// not from assets.
		/// </summary>
		private Dictionary<Type, IList<GameData>> dataLists_;
		#endregion

		protected static DataLoader Loader
		{
			get;
			private set;
		}

		public static bool IsDownloading()
		{
			return (DataLoader.Loader.downloads.Count > 0);
		}

		public static bool IsLoaded()
		{
			return DataLoader.Loader.Loaded;
		}

		/// <summary>
		/// The result is (sum of in-flight progress + completed) / total. For example, two
		/// downloads at 0.5 and 0.25 with 3 completed give (0.75+3)/5=0.75. With nothing pending
		/// and nothing completed, the division is 0/0.
		/// </summary>
		public static float GetDownloadProgress(out int downloadsRemaining, out int totalDownloads)
		{
			downloadsRemaining = DataLoader.Loader.downloads.Count;
			totalDownloads = DataLoader.Loader.downloads.Count + DataLoader.Loader.completedDownloads;
			return (float)(DataLoader.Loader.downloads.Values.Sum((UnityEngine.WWW www) => www.progress) + (float)DataLoader.Loader.completedDownloads) / (float)(DataLoader.Loader.downloads.Count + DataLoader.Loader.completedDownloads);
		}

		/// <summary>
		/// StartCoroutine runs the loader up to its first yield before returning, so the result is
		/// here only when the asset did not have to be fetched; otherwise null comes back.
		/// </summary>
		public static T GetAsset<T>(string path) where T : UnityEngine.Object
		{
			T[] objArray = new T[] { null };
			DataLoader.Loader.GetAsset2<T>(path, objArray);
			return objArray[0];
		}

		private UnityEngine.Coroutine GetAsset2<T>(string path, T[] assetContainer) where T : UnityEngine.Object
		{
			return base.StartCoroutine(GetAsset3<T>(path, assetContainer));
		}

		private IEnumerator GetAsset3<T>(string path, T[] assetContainer) where T : UnityEngine.Object
		{
			yield return base.StartCoroutine(GetAssetImpl<T>(path, assetContainer));
		}

		#region Indexed Instance Retrieval
		/// <summary>
		/// Uses the same timing as GetAsset: the list is filled only when Resources or a resident
		/// bundle answers without waiting on a WWW request.
		/// </summary>
		public static IList<T> GetAllAssets<T>(string path) where T : UnityEngine.Object
		{
			IList<T>[] ilistArray = new IList<T>[] { null };
			DataLoader.Loader.GetAllAssets2<T>(path, ilistArray);
			return ilistArray[0];
		}

		private UnityEngine.Coroutine GetAllAssets2<T>(string path, IList<T>[] assetContainer) where T : UnityEngine.Object
		{
			return base.StartCoroutine(GetAllAssets3<T>(path, assetContainer));
		}

		private IEnumerator GetAllAssets3<T>(string path, IList<T>[] assetContainer) where T : UnityEngine.Object
		{
			yield return base.StartCoroutine(GetAllAssetsImpl<T>(path, assetContainer));
		}

		/// <summary>
		/// The result goes into assetContainer[0] because an iterator cannot return a value.
		/// </summary>
		private IEnumerator GetAllAssetsImpl<T>(string path, IList<T>[] assetContainer) where T : UnityEngine.Object
		{
			assetContainer[0] = UnityEngine.Resources.LoadAll<T>(path).ToList();
			if (assetContainer[0] != null && assetContainer[0].Count > 0)
			{
				yield break;
			}
			// The text before the first '/' names the bundle. "ui/icons" gives bundle "ui", file
			// "ui.unity3d" and asset "icons". A path with no '/' uses the whole path as the bundle
			// name.
			int splitIndex = path.IndexOf('/');
			string bundleID = (splitIndex <= 0) ? path : path.Substring(0, splitIndex);
			string bundleFileName = bundleID + ((!bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase)) ? ".unity3d" : string.Empty);
			string assetID = path.Substring(splitIndex + 1);
			if (assetBundles.ContainsKey(bundleID))
			{
				assetContainer[0] = assetBundles[bundleID].LoadAll(typeof(T)).Cast<T>().ToList<T>();
				Debug.AssertMsg(assetContainer[0] != null, bundleID + ": " + assetID + " was null");
				yield break;
			}
			bool saveRequired = false;
			string filePath = Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, "assets"), bundleFileName);
			string url;
			// A cached copy on disk is preferred. Only a server fetch is written back to disk
			// afterwards.
			if (File.Exists(filePath))
			{
				url = "file:///" + filePath;
			}
			else
			{
				url = GetAssetBundleURL(bundleFileName);
				saveRequired = true;
			}
			using (UnityEngine.WWW www = new UnityEngine.WWW(url))
			{
				yield return www;
				if (www.error != null)
				{
					throw new Exception("WWW download:" + www.error);
				}
				if (saveRequired)
				{
					Directory.CreateDirectory(Path.Combine(UnityEngine.Application.persistentDataPath, "assets"));
					File.WriteAllBytes(filePath, www.bytes);
				}
				assetContainer[0] = www.assetBundle.LoadAll(typeof(T)).Cast<T>().ToList<T>();
				Debug.AssertMsg(assetContainer[0] != null, bundleID + ": " + assetID + " was null");
				// With false, the bundle's file data is released but the objects already taken
				// from it stay valid.
				www.assetBundle.Unload(false);
			}
		}
		#endregion

		#region AssetBundle Loading/Unloading
		/// <summary>
		/// A bundle that is already resident calls the callback at once; otherwise the callback
		/// runs after the load coroutine finishes.
		/// </summary>
		public static void LoadAssetBundleIntoMemory(string bundleID, Action callback = null)
		{
			if (DataLoader.Loader.assetBundles.ContainsKey(bundleID))
			{
				if (callback != null)
				{
					callback();
				}
			}
			else
			{
				DataLoader.Loader.StartCoroutine(DataLoader.Loader.LoadAssetBundleIntoMemoryImpl(bundleID, callback));
			}
		}

		/// <summary>
		/// Only IDs not yet resident are loaded. The callback fires when the last pending load
		/// removes its ID, or at once if every ID is already loaded.
		/// </summary>
		public static void LoadAssetBundlesIntoMemory(IEnumerable<string> bundleIDs, Action callback)
		{
			List<string> bundleIDList = (from id in bundleIDs
			where !DataLoader.Loader.assetBundles.ContainsKey(id)
			select id).ToList<string>();
			if (bundleIDList.Count == 0)
			{
				if (callback != null)
				{
					callback();
				}
				return;
			}
			bundleIDList.ForEach(delegate(string id)
			{
				DataLoader.LoadAssetBundleIntoMemory(id, delegate
				{
					bundleIDList.Remove(id);
					if (bundleIDList.Count == 0 && callback != null)
					{
						callback();
					}
				});
			});
		}
		#endregion

		/// <summary>
		/// Unlike GetAllAssetsImpl, this keeps the bundle in memory and never saves a server fetch
		/// to disk.
		/// </summary>
		private IEnumerator LoadAssetBundleIntoMemoryImpl(string bundleID, Action callback = null)
		{
			if (!assetBundles.ContainsKey(bundleID))
			{
				string bundleFileName = bundleID + ((!bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase)) ? ".unity3d" : string.Empty);
				string filePath = Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, "assets"), bundleFileName);
				string url;
				if (File.Exists(filePath))
				{
					url = "file:///" + filePath;
				}
				else
				{
					url = GetAssetBundleURL(bundleFileName);
				}
				using (UnityEngine.WWW www = new UnityEngine.WWW(url))
				{
					yield return www;
					if (www.error != null)
					{
						throw new Exception("WWW download (" + www.url + "):" + www.error);
					}
					// The check is repeated after the yield because another coroutine may have
					// loaded the same bundle during the wait. Without it, Add would throw on the
					// duplicate key.
					if (!assetBundles.ContainsKey(bundleID))
					{
						assetBundles.Add(bundleID, www.assetBundle);
					}
				}
			}
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Unknown IDs are ignored. Unloading with false leaves objects already taken from the
		/// bundle usable.
		/// </summary>
		public static void UnloadAssetBundleFromMemory(string bundleID)
		{
			if (!DataLoader.Loader.assetBundles.ContainsKey(bundleID))
			{
				return;
			}
			DataLoader.Loader.assetBundles[bundleID].Unload(false);
			DataLoader.Loader.assetBundles.Remove(bundleID);
		}

		public static void UnloadAssetBundlesFromMemory(string[] bundleIDs)
		{
			foreach (string str in bundleIDs)
			{
				DataLoader.UnloadAssetBundleFromMemory(str);
			}
		}

		#region Asset Downloads
		public static void DownloadLatestAssetFiles(IDictionary serverHashes, IDictionary serverChecksums = null)
		{
			DataLoader.Loader.DownloadLatestAssetFilesImpl(serverHashes, serverChecksums);
		}
		/// <summary>
		/// serverHashes maps a file name to its MD5 in hex. Any local file not named there is
		/// deleted, and any file whose hash differs or that is absent is downloaded.
		/// </summary>
		private void DownloadLatestAssetFilesImpl(IDictionary serverHashes, IDictionary serverChecksums = null)
		{
			List<string> filesToDownload = serverHashes.Keys.Cast<string>().ToList<string>();
			string persistentFolder = Path.Combine(UnityEngine.Application.persistentDataPath, "assets");
			Directory.CreateDirectory(Path.Combine(UnityEngine.Application.persistentDataPath, "assets"));
			string fullAssetFolderPath = Path.Combine(persistentFolder, "hashes.json");
			DirectoryInfo assetsDirInfo = new DirectoryInfo(persistentFolder);
			List<string> assetsToRemove = (from x in assetsDirInfo.GetFiles().Select(delegate(FileInfo x)
			{
				return x.Name;
			})
			where !filesToDownload.Contains(x)
			select x).ToList<string>();
			System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
			foreach (object objFileName in serverHashes.Keys)
			{
				string fileName = objFileName.ToString();
				string serverFileHash = serverHashes[objFileName].ToString();
				if (File.Exists(Path.Combine(persistentFolder, fileName)))
				{
					string md5 = string.Empty;
					using (FileStream localData = File.OpenRead(Path.Combine(persistentFolder, fileName)))
					{
						if (localData != null && md5Hasher != null)
						{
							// The hash is written as uppercase hex with no dashes and compared
							// ignoring case, so the server may send hex in either case.
							md5 = BitConverter.ToString(md5Hasher.ComputeHash(localData)).ToUpper().Replace("-", string.Empty);
						}
					}
					if (md5.Equals(serverFileHash, StringComparison.OrdinalIgnoreCase))
					{
						filesToDownload.Remove(fileName);
					}
				}
			}
			foreach (string fileToDownload in filesToDownload)
			{
				string assetID = fileToDownload.Replace(".unity3d", string.Empty);
				// A file is skipped when its URL is already in flight or its bundle is resident
				// under the name without ".unity3d".
				if (!downloads.ContainsKey(GetAssetBundleURL(fileToDownload)) && !assetBundles.ContainsKey(assetID))
				{
					UnityEngine.WWW www = new UnityEngine.WWW(GetAssetBundleURL(fileToDownload));
					downloads.Add(www.url, www);
					base.StartCoroutine(DownloadAssetBundleToDisk(www, Path.Combine(persistentFolder, fileToDownload)));
				}
			}
			foreach (string assetFileName in assetsToRemove)
			{
				string assetFilePath = Path.Combine(persistentFolder, assetFileName);
				if (File.Exists(assetFilePath))
				{
					File.Delete(assetFilePath);
				}
			}
			// This runs after the deletions, so hashes.json is rewritten even if the removal pass
			// deleted it for not being in serverHashes.
			File.WriteAllText(fullAssetFolderPath, MiniJSON.Json.Serialize(serverHashes, false));
		}

		private IEnumerator DownloadAssetBundleToDisk(UnityEngine.WWW www, string localFilePath)
		{
			yield return www;
			if (www.error != null)
			{
				string error = www.error;
				downloads.Remove(www.url);
				www.Dispose();
				// A failed download is removed from downloads before the throw, so it stops
				// counting as pending.
				throw new Exception("WWW download:" + error);
			}
			File.WriteAllBytes(localFilePath, www.bytes);
			www.assetBundle.Unload(false);
			downloads.Remove(www.url);
			completedDownloads++;
			www.Dispose();
			if (downloads.Count == 0)
			{
				// After the last download of a batch, the counter is reset once a 0.1 second wait
				// has passed.
				yield return new UnityEngine.WaitForSeconds(0.1f);
				completedDownloads = 0;
			}
		}

		/// <summary>
		/// The URL has the form UrlBase + "assets/android/&lt;locale&gt;/&lt;name&gt;.unity3d". For
		/// example, "messages" in English gives ".../assets/android/EN_English/messages.unity3d".
		/// </summary>
		private string GetAssetBundleURL(string bundleID)
		{
			return NetServiceLocator.GetService().UrlBase + "assets/" + "" + "android" + "" + "/" + LocaleManager.GetLocale() + "/" + bundleID + ((!bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase)) ? ".unity3d" : string.Empty);
		}
		#endregion

		#region Indexed GameData Retrieval
		public static T GetData<T>(string dataID) where T : GameData
		{
			return DataLoader.Loader.GetDataImpl<T>(dataID);
		}

		public static IList<T> GetDataAll<T>() where T : GameData
		{
			return DataLoader.Loader.GetDataAllImpl<T>();
		}

		public static string GetIDOffset<T>(string currentID, int offset) where T : GameData
		{
			return DataLoader.Loader.GetIDOffsetImpl<T>(currentID, offset);
		}

		public static int GetDataNum<T>() where T : GameData
		{
			return DataLoader.Loader.GetDataNumImpl<T>();
		}

		public static IEnumerator<T> GetEnumerator<T>() where T : GameData
		{
			return DataLoader.Loader.GetEnumeratorImpl<T>();
		}

		public static List<string> GetIDList<T>() where T : GameData
		{
			return DataLoader.Loader.GetIDListImpl<T>();
		}


		/// <summary>
		/// Records IDs already reported as missing, so each missing ID is logged only once.
		/// </summary>
		private List<string> invalidIDs = new List<string>();
		public T GetDataImpl<T>(string dataID) where T : GameData
		{
			// Does a linear search over the type's full list and returns the first element with a
			// matching ID.
			T obj = this.GetDataAllImpl<T>().FirstOrDefault((T x) => x.ID == dataID);
			if (obj == null && !invalidIDs.Contains(dataID))
			{
				invalidIDs.Add(dataID);
				Debug.Print("DataLoader: Could not find data for \"" + dataID + "\"");
			}
			return obj;
		}

		/// <summary>
		/// The cached path returns a fresh copy on each call. Without a cache, items with a null ID
		/// are left out.
		/// </summary>
		public IList<T> GetDataAllImpl<T>() where T : GameData
		{
			if (dataLists_ != null && dataLists_.ContainsKey(typeof(T)))
			{
				return dataLists_[typeof(T)].OfType<T>().ToList<T>();
			}
			else
			{
				return
					GetAllAssets<T>("data_" + typeof(T).Name)
						.Where((T x) => x.ID != null)
						.ToList<T>()
						as List<T>;
			}
		}

		/// <summary>
		/// The index wraps around only once. With 5 items, index 4 and offset 2 give 6-5=1, so the
		/// size of offset must not be larger than the list count.
		/// </summary>
		public string GetIDOffsetImpl<T>(string currentID, int offset) where T : GameData
		{
			List<T> list = this.GetDataAllImpl<T>() as List<T>;
			int num = list.FindIndex((T x) => x.ID == currentID);
			if (num < 0)
			{
				Debug.Print("WARNING: Could not find index of data: " + currentID);
				return string.Empty;
			}
			num += offset;
			if (num < 0)
			{
				num += list.Count;
			}
			else if (num >= list.Count)
			{
				num -= list.Count;
			}
			return list[num].ID;
		}

		public int GetDataNumImpl<T>() where T : GameData
		{
			List<T> list = this.GetDataAllImpl<T>() as List<T>;
			return (from x in list
			where !string.IsNullOrEmpty(x.ID)
			select x).Count<T>();
		}

		public IEnumerator<T> GetEnumeratorImpl<T>() where T : GameData
		{
			List<T> list = this.GetDataAllImpl<T>() as List<T>;
			return (from x in list
			where !string.IsNullOrEmpty(x.ID)
			select x).GetEnumerator();
		}

		public List<string> GetIDListImpl<T>() where T : GameData
		{
			List<T> list = this.GetDataAllImpl<T>() as List<T>;
			return (from x in list
			where !string.IsNullOrEmpty(x.ID)
			select x.ID).ToList<string>();
		}
		#endregion

		/// <summary>
		/// Reuses a GameObject named "DataLoader" if one exists and adds a new component to it.
		/// </summary>
		public static void Init()
		{
			if (DataLoader.Loader == null)
			{
				UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("DataLoader");
				if (gameObject == null)
				{
					gameObject = new UnityEngine.GameObject("DataLoader");
				}
				DataLoader.Loader = gameObject.AddComponent<DataLoader>();
			}
		}

		public static void LoadData()
		{
			DataLoader.Loader.StartCoroutine(DataLoader.Loader.Load());
		}

		/// <summary>
		/// The loads run one after another, so Loaded becomes true only when every data type and
		/// the "messages" bundle are ready.
		/// </summary>
		private IEnumerator Load()
		{
			dataLists_ = new Dictionary<Type, IList<GameData>>();
			yield return base.StartCoroutine(LoadGameData<EquipmentItemData>());
			yield return base.StartCoroutine(LoadGameData<ConsumableItemData>());
			yield return base.StartCoroutine(LoadGameData<IngredientItemData>());
			yield return base.StartCoroutine(LoadGameData<MonsterData>());
			yield return base.StartCoroutine(LoadGameData<SkillData>());
			yield return base.StartCoroutine(LoadGameData<QuestData>());
			yield return base.StartCoroutine(LoadGameData<QuestChainData>());
			yield return base.StartCoroutine(LoadAssetBundleIntoMemoryImpl("messages"));
			Loaded = true;
		}

		/// <summary>
		/// The bundle is loaded first so that GetAllAssetsImpl finds it in assetBundles, unless
		/// Resources answers first. It is unloaded right after its objects are copied into
		/// dataLists_.
		/// </summary>
		private IEnumerator LoadGameData<T>() where T : GameData
		{
			string path = "data_" + typeof(T).Name;
			IList<T>[] assetContainer = new IList<T>[] { null };
			yield return StartCoroutine(LoadAssetBundleIntoMemoryImpl(path));
			yield return StartCoroutine(GetAllAssetsImpl(path, assetContainer));
			dataLists_.Add(typeof(T), assetContainer[0].Cast<GameData>().ToList<GameData>());
			UnloadAssetBundleFromMemory(path);
		}

		/// <summary>
		/// Unloads all data and bundles and destroys the component, but leaves the GameObject in
		/// place; a later Init reuses it.
		/// </summary>
		public static void Term()
		{
			if (DataLoader.Loader != null)
			{
				DataLoader.Loader.Unload();
				UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("DataLoader");
				if (gameObject != null)
				{
					UnityEngine.Object.Destroy(gameObject.GetComponent<DataLoader>());
				}
				DataLoader.Loader = null;
			}
		}

		private void Unload()
		{
			#region GameData Cleanup
			if (dataLists_ != null)
			{
				dataLists_.Clear();
				dataLists_ = null;
			}
			#endregion

			#region Asset Cleanup
			foreach (KeyValuePair<string, UnityEngine.AssetBundle> keyValuePair in this.assetBundles)
			{
				keyValuePair.Value.Unload(false);
			}
			this.assetBundles.Clear();
			#endregion
		}
	}
}
