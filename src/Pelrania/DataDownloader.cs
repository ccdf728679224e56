/*
 * Lets a MonoBehaviour fetch the main OBB expansion file and load it through Unity's WWW cache. A
 * single flag blocks a second download while one is running.
 */
using solritor;
using System.Collections;

namespace Pelrania
{
	public class DataDownloader : UnityEngine.MonoBehaviour
	{
		#region Fields
		private bool downloadFinished = true;
		#endregion

		#region Methods
		/// <summary>
		/// Returns false while a download is in progress, and also when no main OBB path is found.
		/// </summary>
		public bool IsAssetsAvailable()
		{
			if (!this.downloadFinished)
				return false;

			return (GooglePlayDownloader.GetMainOBBPath() != null);
		}
		
		public void DownloadAssets()
		{
			if (downloadFinished)
			{
				GooglePlayDownloader.FetchOBB();
				StartCoroutine(DownloadAssetsCoroutine());
			}
		}

		private IEnumerator DownloadAssetsCoroutine()
		{
			// The flag is cleared here and set again after the request ends, whether it succeeded
			// or failed; an error is only logged.
			this.downloadFinished = false;
			
			string uri = "file://" + GooglePlayDownloader.GetMainOBBPath();
			UnityEngine.WWW www = UnityEngine.WWW.LoadFromCacheOrDownload(uri, 0);
			
			yield return www;
			
			if (www.error != null)
			{
				Debug.Error(www.error);
			}
			
			this.downloadFinished = true;
		}
		#endregion
	}
}
