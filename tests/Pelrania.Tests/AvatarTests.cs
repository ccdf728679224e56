using System.Collections;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>A new player: profile (name, gender, job), appearance, register on the server, then the prologue.</summary>
public class AvatarTests : ServerTest
{
	static bool ShownPrefix(string prefix) => Program.Controls().Any(c => c.IsDisp() && c.GetName().StartsWith(prefix));
	static string First(string prefix) => Program.Controls().First(c => c.IsDisp() && c.GetName().StartsWith(prefix)).GetName();

	static void TypeName(string name)
	{
		// Off a phone the name is typed into a UIInput on GameMain; Return ends it.
		Assert.True(TapUntil("BtnNFrm", () => GameMain.inst.GetComponent<UIInput>() != null));
		Input.SetInputString(name);
		Program.Frames(2);
		Input.PressKey(KeyCode.Return);
		Program.Frames(4);
	}

	/// <summary>The face the edit screen holds now, as it is sent to the server.</summary>
	static IDictionary EditedFace()
	{
		IDictionary face = new Dictionary<string, object>();
		var seq = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		PlayerDataHelper.SerializeFace(face, seq.GetAvatarEditScene().GetAvatarFaceData());
		return face;
	}

	[Fact]
	public void AnEmptyNameIsRefused()
	{
		GameSave.Clear();
		Assert.True(StartFromTitle(SEQID.AVATAR_EDIT));
		Assert.True(RunUntil(() => Shown("WinNNex")));
		Program.Tap("WinNNex");
		Program.Frames(20);
		Assert.False(ShownPrefix("WinDlIt_"));

		TypeName("Aria");
		Assert.True(TapUntil("WinNNex", () => ShownPrefix("WinDlIt_")));
		Assert.Contains(TextTests.Shown(), t => t.Contains("Aria"));
	}

	[Fact]
	public void ANameWithALessThanSignIsShownAsTyped()
	{
		GameSave.Clear();
		Assert.True(StartFromTitle(SEQID.AVATAR_EDIT));
		Assert.True(RunUntil(() => Shown("BtnNFrm")));
		// A '<' that opens no tag is drawn as it stands (the drawing once looped on it for good).
		Assert.True(Task.Run(() => TypeName("Ari<a")).Wait(TimeSpan.FromSeconds(30)));
		Assert.True(TapUntil("WinNNex", () => ShownPrefix("WinDlIt_")));
		Assert.Contains(TextTests.Shown(), t => t.Contains("Ari<a"));
	}

	[Fact]
	public void ANewPlayerIsRegisteredWithWhatTheScreensChoseAndLogsInOnTheNextStart()
	{
		GameSave.Clear();
		Assert.True(StartFromTitle(SEQID.AVATAR_EDIT));
		Assert.True(RunUntil(() => Shown("BtnNFrm")));
		TypeName("Aria");
		Program.Tap("BtnG01");	// female
		Program.Tap("BtnJ02");	// priest
		Assert.True(TapUntil("WinNNex", () => ShownPrefix("WinDlIt_")));
		Assert.Contains(TextTests.Shown(), t => t.Contains("Female") && t.Contains("Priest"));
		Assert.True(TapUntil(First("WinDlIt_"), () => Shown("AEFace02")));

		string defaultFace = (string)EditedFace()["face"];
		// The screen starts on a default face (one of a few); a tap on another face button changes it.
		Program.Tap("AEFace02");
		if ((string)EditedFace()["face"] == defaultFace) Program.Tap("AEFace03");
		Assert.NotEqual(defaultFace, (string)EditedFace()["face"]);
		IDictionary chosen = EditedFace();
		Assert.True(TapUntil("WinNDec", () => ShownPrefix("WinDlIt_")));
		Assert.True(TapUntil(First("WinDlIt_"), () => Current() == SEQID.TITLE && GameSave.IsPlayerIDValid()));
		string id = GameSave.PlayerID;

		var avatar = Post("player/getavatar", new() { ["id"] = id, ["ids"] = "[\"" + id + "\"]" }).GetProperty("avatars").GetProperty(id);
		foreach (string part in new[] { "face", "faceColor", "hairFront", "hairColor", "eye", "mouth", "bodyHeight" })
			Assert.Equal(chosen[part].ToString(), avatar.GetProperty(part).ToString());

		// The next start reads the save file and logs in with its id; a new player sees the prologue first.
		Engine.Reset();
		typeof(EngineTest).GetMethod("RenewServiceLocators", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
		GameSave.Clear();
		Assert.True(StartFromTitle(SEQID.PROLOGUE));
		Assert.Equal(id, GameSave.PlayerID);
		PlayerData me = PlayerMng.GetInstance().MyPlayer;
		Assert.Equal(("Aria", PlayerJob.Priest, PlayerGender.Female), (me.Name, me.Job, me.Gender));
	}

	[Fact]
	public void ThePrologueRunsToItsEndAndTheTownFollows()
	{
		RegisterPlayer(prologueSeen: false);
		var log = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(log);
		UnityEngine.Debug.enabled = true;
		try
		{
			Assert.True(StartFromTitle(SEQID.PROLOGUE));
			var lines = new HashSet<string>();
			Assert.True(RunUntil(() => { lines.UnionWith(TextTests.Shown()); return Current() == SEQID.TOWN; }, 60));
			for (int i = 1; i <= 8; i++) Assert.Contains(TextMng.GetTextObj("MES_Prologue_0" + i).GetDispText(), lines);
		}
		finally
		{
			UnityEngine.Debug.enabled = false;
			Console.SetError(stderr);
		}
		Assert.DoesNotContain("PrologueScene", log.ToString());
	}
}
