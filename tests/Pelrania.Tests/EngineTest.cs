using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Pelrania.Tests;

/// <summary>Each test starts on a clean engine, with its own save folder and, when asked, its own Resources folder.</summary>
public abstract class EngineTest : IDisposable
{
	static readonly string DefaultResources = Resources.RootPath;
	protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "pelrania-test-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Engine.Reset();
		RenewServiceLocators();
		UnityEngine.Debug.enabled = false;
		Resources.RootPath = DefaultResources;
		Application.persistentDataPath = Path.Combine(TempDir, "save");
	}

	/// <summary>
	/// The service locators make their host object once, in a static initialiser, as for one scene that lives as long
	/// as the app. Each test's engine reset destroys it, so a new one is made as that initialiser would.
	/// </summary>
	static void RenewServiceLocators()
	{
		const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		foreach (Type t in typeof(GameMain).Assembly.GetTypes().Where(t => t.Name.EndsWith("ServiceLocator")))
		{
			FieldInfo host = t.GetField("gameObject", Static), nullService = t.GetField("NullService", Static), service = t.GetField("Service", Static);
			if (host?.GetValue(null) is not GameObject old || nullService?.GetValue(null) is not Component oldNull) continue;
			var go = new GameObject(old.name);
			host.SetValue(null, go);
			nullService.SetValue(null, go.AddComponent(oldNull.GetType()));
			service.SetValue(null, null);
		}
	}

	/// <summary>As a restart of the app: the engine and the statics it would lose (the battle manager, the save data, read back from the save folder).</summary>
	protected static void Restart()
	{
		Engine.Reset();
		BattleMng.Destroy();
		GameSave.Clear();
		RenewServiceLocators();
	}

	/// <summary>Points Resources at a folder of the test's own and writes one file there.</summary>
	protected void WriteResource(string path, byte[] bytes)
	{
		Resources.RootPath = Path.Combine(TempDir, "Resources");
		string file = Path.Combine(Resources.RootPath, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, bytes);
	}

	/// <summary>Boots the game as the host does, with the given start sequence.</summary>
	protected static void Boot(SEQID start, int frames = 10)
	{
		Program.BuildScene(start);
		Program.Frames(frames);
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		Resources.RootPath = DefaultResources;
		try { Directory.Delete(TempDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
	}
}
