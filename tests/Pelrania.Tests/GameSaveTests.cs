/*
 * Tests that write save data through GameSave, clear what it holds in memory and load it back, so
 * each value must come from the files. They also check the file format (gzip-compressed JSON in
 * Base64), that plain JSON files still load, and how two dungeon progress records are ordered.
 * Each test runs in the temporary save folder EngineTest gives it.
 */
using System.IO.Compression;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The save files under persistentDataPath, written and read back through GameSave.</summary>
public class GameSaveTests : EngineTest
{
	/// <summary>
	/// persistentDataPath is a new temporary folder for each test, so these files never collide
	/// between tests.
	/// </summary>
	static string SavePath(string name) => Path.Combine(Application.persistentDataPath, name);

	[Fact]
	public void SaveIsReadBackAfterARestart()
	{
		GameSave.Clear();
		GameSave.PlayerID = "1234567890123456";
		GameSave.SetDungeonProgress("battleIndex", 3);
		GameSave.SetOption("tutorialDone", true);
		GameSave.SetCounter("logins", 7);
		GameSave.SetEquippedEquipments(PlayerJob.Mage, "weapon_ApprenticesStaff");
		// Twelve events, ev0 to ev11, are added; keeping ten drops ev0 and ev1.
		for (int i = 0; i < 12; i++) GameSave.AddDungeonEvent(new Dictionary<string, object> { { "key", "ev" + i } });
		Assert.True(GameSave.Save(true));

		GameSave.Clear();
		Assert.True(GameSave.Load());
		Assert.Equal("1234567890123456", GameSave.PlayerID);
		Assert.Equal("3", GameSave.GetDungeonProgress("battleIndex").ToString());
		Assert.True(GameSave.GetOption("tutorialDone"));
		Assert.Equal(7, GameSave.GetCounter("logins"));
		Assert.Equal("weapon_ApprenticesStaff", GameSave.GetEquippedEquipments(PlayerJob.Mage));
		// Only the last ten events are kept.
		Assert.Null(GameSave.SearchDungeonEventByKey("ev1"));
		Assert.NotNull(GameSave.SearchDungeonEventByKey("ev11"));

		// The dungeon progress and the event file are Base64 of gzip-compressed JSON.
		var main = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(SavePath("PelraniaPrefs.bin")));
		Assert.Contains("\"battleIndex\":3", Gunzip((string)main["dungeonProgress"]));
		// The gunzipped event file is a JSON string whose own text is the events JSON, so it is
		// deserialized once before the check.
		Assert.StartsWith("{\"events\":[", (string)MiniJSON.Json.Deserialize(Gunzip(File.ReadAllText(SavePath("PelraniaPrefs_Event.bin")))));
	}

	[Fact]
	public void PlainJsonSaveIsAccepted()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		// Here dungeonProgress is a plain JSON object rather than a Base64 string, and neither
		// file is compressed.
		File.WriteAllText(SavePath("PelraniaPrefs.bin"), "{\"id\":\"42\",\"dungeonProgress\":{\"turnIndex\":5}}");
		File.WriteAllText(SavePath("PelraniaPrefs_Event.bin"), "{\"events\":[{\"key\":\"k1\"}]}");
		GameSave.Clear();
		Assert.True(GameSave.Load());
		Assert.Equal("42", GameSave.PlayerID);
		Assert.Equal("5", GameSave.GetDungeonProgress("turnIndex").ToString());
		Assert.NotNull(GameSave.SearchDungeonEventByKey("k1"));
	}

	[Fact]
	public void NewerProgressIsTheOneWithMoreBattles()
	{
		GameSave.Clear();
		// With no progress saved, any battle index counts as newer.
		Assert.Equal(-1, Math.Sign(GameSave.CompareDungeonProgressTo(new Dictionary<string, object> { { "battleIndex", 1 } })));
		GameSave.SetDungeonProgress("battleIndex", 4);
		Assert.Equal(1, Math.Sign(GameSave.CompareDungeonProgressTo(new Dictionary<string, object> { { "battleIndex", 2 } })));
		// At equal battle index 4, the other record's turn index of 2 makes it the newer one.
		Assert.Equal(-1, Math.Sign(GameSave.CompareDungeonProgressTo(new Dictionary<string, object> { { "battleIndex", 4 }, { "turnIndex", 2 } })));
		// Null progress always compares older, by exactly 1.
		Assert.Equal(1, GameSave.CompareDungeonProgressTo(null));
	}

	static string Gunzip(string base64)
	{
		// The text is decoded from Base64 first, then decompressed and read to its end.
		using var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
		return new StreamReader(gz).ReadToEnd();
	}
}
