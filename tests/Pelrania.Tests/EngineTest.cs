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
		UnityEngine.Debug.enabled = false;
		Resources.RootPath = DefaultResources;
		Application.persistentDataPath = Path.Combine(TempDir, "save");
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
