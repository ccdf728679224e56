// Stand-in for UnityEngine (not the engine): Application, PlayerPrefs, SystemInfo and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Spanish = 34, Unknown = 42 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		private static string persistent_;

		/// <summary>PELRANIA_PERSISTENT_DATA, else the temp folder's "Pelrania"; created on first use; settable (stand-in).</summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistent_ == null) persistent_ = Environment.GetEnvironmentVariable("PELRANIA_PERSISTENT_DATA") ?? Path.Combine(Path.GetTempPath(), "Pelrania");
				Directory.CreateDirectory(persistent_);
				return persistent_;
			}
			set { persistent_ = value; PlayerPrefs.Forget(); }
		}
		/// <summary>
		/// platform, systemLanguage and internetReachability are settable here and start as the
		/// host OS player, English and local-network reach. In Unity all three are read-only and
		/// report the real device.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Stand-in only: the address given to the last OpenURL.</summary>
		public static string lastOpenedURL { get; private set; }
		public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("Application.OpenURL: " + url); }

		/// <summary>Stand-in only: set by Quit; the host reads it and sends OnApplicationQuit (Engine.Broadcast).</summary>
		public static bool isQuitRequested { get; set; }
		public static void Quit() { isQuitRequested = true; }
	}

	/// <summary>Kept in PlayerPrefs.json under persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, JsonElement> prefs_;
		private static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		internal static void Forget() { prefs_ = null; }

		private static Dictionary<string, JsonElement> Prefs
		{
			get
			{
				if (prefs_ == null)
					prefs_ = File.Exists(File_) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(File_)) : new Dictionary<string, JsonElement>();
				return prefs_;
			}
		}

		public static string GetString(string key, string defaultValue = "") { JsonElement e; return Prefs.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue; }
		public static void SetString(string key, string value) { Prefs[key] = JsonSerializer.SerializeToElement(value); }
		public static void Save() { File.WriteAllText(File_, JsonSerializer.Serialize(Prefs)); }
	}

	public static class SystemInfo
	{
		/// <summary>A random id made once and kept in device_id.txt under persistentDataPath.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string f = Path.Combine(Application.persistentDataPath, "device_id.txt");
				if (!File.Exists(f)) File.WriteAllText(f, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(f).Trim();
			}
		}
	}

	public static class Debug
	{
		/// <summary>Stand-in only: false silences the log.</summary>
		public static bool enabled { get; set; } = true;
		/// <summary>
		/// Settable and true from the start here; in Unity isDebugBuild is read-only and tells
		/// whether the build is a development build.
		/// </summary>
		public static bool isDebugBuild { get; set; } = true;
		private static void Write(string level, object message) { if (enabled) Console.Error.WriteLine(level + (message == null ? "Null" : message.ToString())); }
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
	}
}
