using System;
using System.Collections;
using System.IO;
using Debug = solritor.Debug;

namespace Pelrania
{
	public partial class DataLoader
	{
		/// <summary>
		/// One asset by path, looked up as GetAllAssetsImpl looks up a set: Resources first, then
		/// the loaded bundle named by the text before the first '/', then the bundle file cached
		/// under persistentDataPath/assets, else downloaded and cached.
		/// </summary>
		private IEnumerator GetAssetImpl<T>(string path, T[] assetContainer) where T : UnityEngine.Object
		{
			assetContainer[0] = UnityEngine.Resources.Load<T>(path);
			if (assetContainer[0] != null)
			{
				yield break;
			}
			int splitIndex = path.IndexOf('/');
			string bundleID = (splitIndex <= 0) ? path : path.Substring(0, splitIndex);
			string bundleFileName = bundleID + ((!bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase)) ? ".unity3d" : string.Empty);
			string assetID = path.Substring(splitIndex + 1);
			if (assetBundles.ContainsKey(bundleID))
			{
				assetContainer[0] = assetBundles[bundleID].Load(assetID, typeof(T)) as T;
				Debug.AssertMsg(assetContainer[0] != null, bundleID + ": " + assetID + " was null");
				yield break;
			}
			bool saveRequired = false;
			string filePath = Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, "assets"), bundleFileName);
			string url;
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
				assetContainer[0] = www.assetBundle.Load(assetID, typeof(T)) as T;
				Debug.AssertMsg(assetContainer[0] != null, bundleID + ": " + assetID + " was null");
				www.assetBundle.Unload(false);
			}
		}
	}
}
