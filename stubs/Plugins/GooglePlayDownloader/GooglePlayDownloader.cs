// Stand-in for the Google Play OBB downloader plug-in (not the plug-in): no expansion file is fetched.
// The game data is already on the machine, so the "main OBB" is the persistent data folder.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	/// <summary>The data folder, or null while it does not exist.</summary>
	public static string GetMainOBBPath()
	{
		string path = Path.GetFullPath(Application.persistentDataPath);
		return Directory.Exists(path) ? path : null;
	}

	/// <summary>Nothing to download: makes sure the data folder exists.</summary>
	public static void FetchOBB()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
	}
}
