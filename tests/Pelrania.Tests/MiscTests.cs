using System.Reflection;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>Taps and looks into the home tabs' scenes (used by the timeline, follow and settings tests).</summary>
static class Tabs
{
	/// <summary>Taps the control whenever it is shown and hit-testable until the condition holds.</summary>
	public static bool Press(string control, Func<bool> done, double seconds = 20)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			if (Program.Controls().Any(c => c.GetName() == control && c.IsDisp() && c.IsInput()))
			{
				try { Program.Tap(control); } catch (KeyNotFoundException) { }
			}
			Program.Frames(1);
			Thread.Sleep(2);
		}
		return true;
	}

	/// <summary>A field of one of the game's objects, read as the scene holds it.</summary>
	public static T Get<T>(object o, string field)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null) return (T)f.GetValue(o);
		}
		throw new MissingFieldException(o.GetType().Name, field);
	}

	public static TownSeqObj Town() => (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

	/// <summary>The name of the navigation bar's button of that prefix (WinNRet, WinNFol, WinNEdi, ...).</summary>
	public static string Shown(string prefix) =>
		Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith(prefix)).Select(c => c.GetName()).FirstOrDefault();

	/// <summary>Answers the open dialog with its first (yes/OK) item.</summary>
	public static bool AnswerYes(Func<bool> done) => RunTapping(() => Shown("WinDlIt_"), done);

	/// <summary>Taps whatever control the picker names (when there is one) until the condition holds.</summary>
	public static bool RunTapping(Func<string> pick, Func<bool> done, double seconds = 20)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			string name = pick();
			if (name != null) { try { Program.Tap(name); } catch (KeyNotFoundException) { } }
			Program.Frames(1);
			Thread.Sleep(2);
		}
		return true;
	}
}

/// <summary>The settings tab (MiscScene).</summary>
public class MiscTests : ServerTest
{
	static MiscMenu Menu()
	{
		MiscScene misc = Tabs.Get<MiscScene>(Tabs.Town(), "miscScene_");
		return Tabs.Get<MiscMenu>(misc, "menu_");
	}

	static void OpenSettings()
	{
		RegisterPlayer();
		Assert.True(StartFromTitle());
		Assert.True(Tabs.Press("BtnTMis", () => Shown("WinMMNotificationsOnOff")));
	}

	[Fact]
	public void NotificationsTurnOffAndOnAndTheSettingIsKept()
	{
		OpenSettings();
		Assert.True(NotificationServiceLocator.GetService().IsEnabled);
		Assert.True(Tabs.Press("WinMMNotificationsOnOff", () => !NotificationServiceLocator.GetService().IsEnabled));
		Assert.Equal("False", PlayerPrefs.GetString("notificationsEnabled"));

		// The flag is in the prefs file: read afresh from it, the service starts off.
		Application.persistentDataPath = Application.persistentDataPath;
		NotificationServiceLocator.GetService().Init();
		Assert.False(NotificationServiceLocator.GetService().IsEnabled);

		Assert.True(Tabs.Press("WinMMNotificationsOnOff", () => NotificationServiceLocator.GetService().IsEnabled));
		Assert.Equal("True", PlayerPrefs.GetString("notificationsEnabled"));
	}

	[Fact]
	public void VolumeStepsWithinItsRange()
	{
		OpenSettings();
		int start = SoundManager.GetVolume();
		Func<int, bool> label = n => ShopTests.Texts().Contains("Volume " + n);
		Assert.True(label(start), string.Join(" | ", ShopTests.Texts()));
		Assert.True(Tabs.Press("WinMMVolumeDown", () => SoundManager.GetVolume() == start - 1 && label(start - 1)));
		Assert.True(Tabs.Press("WinMMVolumeUp", () => SoundManager.GetVolume() == start));
		// At the top the level stays where it is.
		Program.Tap("WinMMVolumeUp");
		Program.Frames(5);
		Assert.Equal(start, SoundManager.GetVolume());
		Assert.Equal(start.ToString(), PlayerPrefs.GetString("SoundVolume"));
	}

	[Fact]
	public void PolicyPageOpensItsAddress()
	{
		OpenSettings();
		Assert.True(Tabs.Press("WinMMPrivacyPolicy", () => Application.lastOpenedURL == GameConst.PRIVACY_POLICY_URL));
		Assert.True(Tabs.Press("WinMMUserPolicy", () => Application.lastOpenedURL == GameConst.USER_POLICY_URL));
	}

	/// <summary>The face line part, as it is sent to the server.</summary>
	static string Face(AFLFaceData face)
	{
		var parts = new Dictionary<string, object>();
		PlayerDataHelper.SerializeFace(parts, face);
		return (string)parts["face"];
	}

	[Fact]
	public void AvatarReeditSendsTheNewFaceAndReturnsToTown()
	{
		OpenSettings();
		string id = GameSave.PlayerID;
		Assert.True(Tabs.Press("WinMMAvatarReedit", () => Current() == SEQID.AVATAR_EDIT && Shown("AEFace02")));
		var edit = ((AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetAvatarEditScene();
		string before = Face(edit.GetAvatarFaceData());
		Program.Tap("AEFace02");
		if (Face(edit.GetAvatarFaceData()) == before) Program.Tap("AEFace03");
		string chosen = Face(edit.GetAvatarFaceData());
		Assert.NotEqual(before, chosen);
		Assert.True(Tabs.Press("WinNDec", () => Tabs.Shown("WinDlIt_") != null));
		Assert.True(Tabs.AnswerYes(() => Current() == SEQID.TOWN));

		var avatar = Post("player/getavatar", new() { ["id"] = id, ["ids"] = "[\"" + id + "\"]" }).GetProperty("avatars").GetProperty(id);
		Assert.Equal(chosen, avatar.GetProperty("face").GetString());
		Assert.Equal(chosen, Face(PlayerMng.GetInstance().MyPlayer.FaceData));
	}

	static string LinkedFacebookID(string id) =>
		Post("player/getsnapshot", new() { ["id"] = id, ["ids"] = "[\"" + id + "\"]" }).GetProperty("snapshots").GetProperty(id)[0].GetProperty("facebookID").GetString();

	[Fact]
	public void FacebookLogInLinksThePlayerAndLogOutUnlinksIt()
	{
		OpenSettings();
		string id = GameSave.PlayerID;
		FacebookService fb = FacebookServiceLocator.GetService();
		try
		{
			// The sign-in stand-in answers cancelled: the service stays signed out and links nothing.
			Program.Tap("WinMMFbLogInOut");
			Assert.True(RunUntil(() => !fb.IsLoggingIn));
			Assert.False(fb.IsLoggedIn);
			Assert.Equal("", LinkedFacebookID(id));

			SPFacebook.TestLoginUserId = "fb" + id;
			Assert.True(Tabs.Press("WinMMFbLogInOut", () => fb.IsLoggedIn));
			Assert.True(RunUntil(() => LinkedFacebookID(id) == "fb" + id));

			Assert.True(Tabs.Press("WinMMFbLogInOut", () => !fb.IsLoggedIn));
			Assert.True(RunUntil(() => !fb.IsLoggingOut));
			Assert.Equal("", LinkedFacebookID(id));
		}
		finally { SPFacebook.TestLoginUserId = null; }
	}

	[Fact]
	public void FacebookAccountLinkedToAnotherPlayerIsLoggedOutAgain()
	{
		string other = RegisterPlayer();
		Post("player/facebooklogin", new() { ["id"] = other, ["facebookID"] = "fb" + other });
		OpenSettings();
		FacebookService fb = FacebookServiceLocator.GetService();
		try
		{
			SPFacebook.TestLoginUserId = "fb" + other;
			Assert.True(Tabs.Press("WinMMFbLogInOut", () => fb.IsLoggedIn || fb.IsLoggingOut));
			// The server refuses the link, and the client undoes its own log-in.
			Assert.True(RunUntil(() => !fb.IsLoggedIn && !fb.IsLoggingOut));
			Assert.Equal("", LinkedFacebookID(GameSave.PlayerID));
			Assert.Equal("fb" + other, LinkedFacebookID(other));
		}
		finally { SPFacebook.TestLoginUserId = null; }
	}
}
