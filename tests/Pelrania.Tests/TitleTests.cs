/*
 * Drives the title sequence against the test server and checks where each start ends: a saved
 * player reaching the town, a version setting the server refuses, an id the server rejects, a
 * log-in held by another device, and a cleared save. The helpers read the shown messages and
 * dialog items, so each check polls frame by frame until the screen matches.
 */
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The title: connection, data loading, log-in and where Start leads.</summary>
public class TitleTests : ServerTest
{
	[Fact]
	public void SavedPlayerLogsInAndGoesToTown()
	{
		string id = RegisterPlayer("Mage");
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.Equal(id, PlayerMng.GetInstance().MyPlayer.PlayerID);
		Assert.Equal(PlayerJob.Mage, PlayerMng.GetInstance().MyPlayer.Job);
	}

	static bool ShownText(string text) => TextTests.Shown().Any(t => t.Contains(text));
	static bool DialogShown() => Program.Controls().Any(c => c.IsDisp() && c.GetName().StartsWith("WinDlIt_"));
	/// <summary>
	/// Index i counts only the shown WinDlIt_ items, in control order; ElementAt throws if fewer
	/// are shown, so callers wait for the dialog's text first.
	/// </summary>
	static string DialogButton(int i) => Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith("WinDlIt_")).ElementAt(i).GetName();

	[Fact]
	public void AVersionTheServerDoesNotLetInShowsTheUpdateDialog()
	{
		// The file goes in the server's data folder and is deleted in finally, so later tests in
		// the same process boot normally.
		string setting = Path.Combine(GameServer.Program.DataDir, "version.txt");
		File.WriteAllText(setting, "9.99");
		try
		{
			Boot(SEQID.TITLE);
			Assert.True(RunUntil(() => ShownText(TextMng.GetTextObj(NetErrorMessage.UpdateRequired.TextName).GetDispText())));
			Assert.False(Shown("WinTMSta"));
		}
		finally { File.Delete(setting); }
	}

	[Fact]
	public void AnIdTheServerDoesNotKnowShowsItsErrorAndClosesTheGame()
	{
		GameSave.Clear();
		// Saved so that the title logs in with this id instead of going to avatar creation.
		GameSave.PlayerID = "1234567890123456";
		GameSave.Save();
		Boot(SEQID.TITLE);
		Assert.True(RunUntil(() => ShownText("Player data not found.")));
		// The error's own dialog, then the title's closing notice: OK on each.
		Assert.True(RunUntil(() => { if (DialogShown()) Program.Tap(DialogButton(0)); return Application.isQuitRequested; }));
	}

	/// <summary>Another device holds the log-in: Yes logs it out so that the next start gets in, No closes the game.</summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void LoggedInElsewhereOffersToLogTheOtherDeviceOut(bool logOut)
	{
		string id = RegisterPlayer();
		Post("player/login", new() { ["id"] = id, ["deviceid"] = "other-device" });
		Boot(SEQID.TITLE);
		Assert.True(RunUntil(() => ShownText("You logged in on another device.")));
		// Item 0 is Yes and item 1 is No.
		Assert.True(TapUntil(DialogButton(logOut ? 0 : 1), () => !ShownText("You logged in on another device.")));
		if (logOut)
		{
			// Polled because the client's log-out request may still be in flight when the dialog
			// closes.
			Assert.True(RunUntil(() => Post("player/login", new() { ["id"] = id, ["deviceid"] = SystemInfo.deviceUniqueIdentifier }).GetProperty("success").GetBoolean(), 5));
		}
		else
		{
			Assert.True(RunUntil(() => ShownText(TextMng.GetTextObj(NetErrorMessage.WillCloseGame.TextName).GetDispText())));
			Assert.True(TapUntil(DialogButton(0), () => Application.isQuitRequested));
		}
	}

	[Fact]
	public void NewDeviceGoesToAvatarCreation()
	{
		GameSave.Clear();
		// With no saved id there is nothing to log in with, so Start leads to avatar creation.
		Assert.True(StartFromTitle(SEQID.AVATAR_EDIT));
	}
}
