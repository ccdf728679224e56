using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>NetService and NetRequest against the server stand-in: the session check (401) and the retry on status 500.</summary>
public class NetTests : ServerTest
{
	static bool ShownText(string text) => TextTests.Shown().Any(t => t.Contains(text));
	static string DialogButton() => Program.Controls().First(c => c.IsDisp() && c.GetName().StartsWith("WinDlIt_")).GetName();

	[Fact]
	public void ARequestAfterAnotherDeviceLoggedInGoesBackToTheTitle()
	{
		string id = RegisterPlayer();
		Assert.True(StartFromTitle(SEQID.TOWN));
		// Logging out and back in under another device id leaves the server holding a different
		// device, so this client's next request fails the session check.
		Post("player/logout", new() { ["id"] = id, ["deviceid"] = SystemInfo.deviceUniqueIdentifier });
		Assert.True(Post("player/login", new() { ["id"] = id, ["deviceid"] = "other-device" }).GetProperty("success").GetBoolean());

		DateTimeManager.SendGetTimeRequest();
		Assert.True(RunUntil(() => ShownText("You logged in on another device.")));
		Assert.True(TapUntil(DialogButton(), () => Current() == SEQID.TITLE));
	}

	[Fact]
	public void Status500OffersARetryThatSendsTheSameRequestAgain()
	{
		string id = RegisterPlayer();
		Assert.True(StartFromTitle(SEQID.TOWN));
		// The server cannot keep the change (its player file is blocked), so it answers 500.
		string file = Path.Combine(GameServer.Program.DataDir, "players", id + ".json");
		File.Delete(file);
		Directory.CreateDirectory(file);
		int answers = 0;
		NetRequest request = NetRequestFactory.BuildClaimStaminaExpRequest(id);
		request.Callback += data => answers++;
		NetServiceLocator.GetService().SendRequest(request);
		// The network error text without its $0 placeholder, so the match holds whatever was put
		// in its place.
		Assert.True(RunUntil(() => ShownText(TextMng.GetTextObj(NetErrorMessage.NetworkError.TextName).GetDispText().Replace("$0", "").Trim())));
		// The callback must not run for the failed answer.
		Assert.Equal(0, answers);

		// With the folder gone, the retry can write the player file again.
		Directory.Delete(file);
		Assert.True(TapUntil(DialogButton(), () => answers == 1));
		Assert.True(File.Exists(file));
	}
}
