using UnityEngine;

namespace Pelrania.Tests;

/// <summary>Tests that talk to the server stand-in: it runs in this process on the port the client's setting names.</summary>
public abstract class ServerTest : EngineTest
{
	static readonly object Gate = new object();
	static bool started;

	protected ServerTest()
	{
		lock (Gate)
		{
			if (started) return;
			string url = File.ReadAllText(Path.Combine(Resources.RootPath, "settings", "ServerUrl.txt")).Trim();
			GameServer.Program.Start(new Uri(url).Port, Path.Combine(Path.GetTempPath(), "pelrania-server-" + Guid.NewGuid().ToString("N")));
			started = true;
		}
	}

	/// <summary>Runs frames until the condition holds (network replies take real time); false after the time limit.</summary>
	protected static bool RunUntil(Func<bool> done, double seconds = 20)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			Program.Frames(1);
			Thread.Sleep(2);
		}
		return true;
	}

	/// <summary>The sequence running now.</summary>
	protected static SEQID Current() => SequenceMng.GetInstance().GetCurrentSequence().GetSequenceID();

	/// <summary>Whether a UI control of that name is shown.</summary>
	protected static bool Shown(string control) => Program.Controls().Any(c => c.GetName() == control && c.IsDisp());
}
