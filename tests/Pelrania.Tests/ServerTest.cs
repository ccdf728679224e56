using System.Text.Json;
using UnityEngine;

namespace Pelrania.Tests;

/// <summary>Tests that talk to the server stand-in: it runs in this process on the port the client's setting names.</summary>
public abstract class ServerTest : EngineTest
{
	static readonly object Gate = new object();
	static bool started;
	static readonly string Url = File.ReadAllText(Path.Combine(Resources.RootPath, "settings", "ServerUrl.txt")).Trim();
	static readonly HttpClient Http = new HttpClient();

	/// <summary>The face the avatar screens start a male avatar with.</summary>
	const string Face = "{\"face\":\"face_square_02\",\"faceColor\":3,\"hairFront\":\"hair_03_front\",\"hairBack\":\"hair_03_back\",\"hairColor\":6,"
		+ "\"eyebrow\":\"eyeblow_003\",\"eye\":\"eye_010\",\"nose\":\"nose_002\",\"mouth\":\"mouth_007\",\"bodyHeight\":63,\"bodyBuild\":63}";

	protected ServerTest()
	{
		lock (Gate)
		{
			if (started) return;
			GameServer.Program.Start(new Uri(Url).Port, Path.Combine(Path.GetTempPath(), "pelrania-server-" + Guid.NewGuid().ToString("N")));
			started = true;
		}
	}

	/// <summary>A request straight to the server (test set-up only), answered with its JSON envelope.</summary>
	protected static JsonElement Post(string route, Dictionary<string, string> form)
	{
		var answer = Http.PostAsync(Url + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
		return JsonDocument.Parse(answer).RootElement;
	}

	/// <summary>A player registered on the server and saved as this device's player, as the avatar screens leave one.</summary>
	protected static string RegisterPlayer(string job = "Warrior", bool prologueSeen = true)
	{
		string request = "{\"name\":\"Tester\",\"job\":\"" + job + "\",\"gender\":\"Male\",\"deviceID\":\"\",\"facebookID\":\"\",\"avatarParts\":" + Face + "}";
		string id = Post("player/createplayer", new() { ["newPlayerRequest"] = request }).GetProperty("player").GetProperty("id").GetString();
		if (prologueSeen) Post("player/updateeventflags", new() { ["id"] = id, ["flagChanges"] = "{\"Opening1\":true}" });
		GameSave.Clear();
		GameSave.PlayerID = id;
		GameSave.Save();
		return id;
	}

	/// <summary>Boots to the title and taps Start; true once the given sequence runs.</summary>
	protected static bool StartFromTitle(SEQID expected = SEQID.TOWN)
	{
		Boot(SEQID.TITLE);
		return TapUntil("WinTMSta", () => Current() == expected);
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

	/// <summary>Taps the control whenever it is shown (a screen may show it before it takes input) until the condition holds.</summary>
	protected static bool TapUntil(string control, Func<bool> done, double seconds = 30)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			if (Shown(control))
			{
				Program.Tap(control);
				RunUntil(done, 1);
			}
			else { Program.Frames(1); Thread.Sleep(2); }
		}
		return true;
	}

	/// <summary>The sequence running now.</summary>
	protected static SEQID Current() => SequenceMng.GetInstance().GetCurrentSequence().GetSequenceID();

	/// <summary>Whether a UI control of that name is shown.</summary>
	protected static bool Shown(string control) => Program.Controls().Any(c => c.GetName() == control && c.IsDisp());
}
