using System.Reflection;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>World-map travel to another town and back, the share offered on arriving, losing on the way, resuming a trip.</summary>
public class TravelTests : DungeonTest
{
	static TownSeqObj Seq() => (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

	static string Find(string prefix) => ShownNamed(prefix).FirstOrDefault();

	static IEnumerable<string> ItemTexts() => Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith("MsgDlIt_")).Select(c => ((UIMessageCtrl)c).GetMessage().GetText());
	static bool ItemShown(string text) => ItemTexts().Contains(text);

	static bool TapItem(string text, Func<bool> done) => TapItem(t => t == text, done);

	/// <summary>Taps the dialog item whose text matches; true once the condition holds.</summary>
	static bool TapItem(Func<string, bool> text, Func<bool> done) => Run(() => {
		UICtrl msg = Program.Controls().FirstOrDefault(c => c.IsDisp() && c.GetName().StartsWith("MsgDlIt_") && text(((UIMessageCtrl)c).GetMessage().GetText()));
		if (msg != null && Operable("WinDlIt_" + msg.GetName().Substring(8))) { Program.Tap("WinDlIt_" + msg.GetName().Substring(8)); Run(done, 1); }
		return done();
	}, 20);

	static Vector3 ScreenOf(Vector3 world) => GameConst.worldCamera.WorldToScreenPoint(world);

	static void Drag(Vector3 from, Vector3 to)
	{
		for (int k = 0; k <= 10; k++) { Input.SetMouse(from + (to - from) * (k / 10f), true); Program.Frames(1); }
		Input.SetMouse(to, false);
		Program.Frames(10);
	}

	/// <summary>
	/// Moves the game's clock (server time plus elapsed device time) past the trip's end; true once its battles,
	/// run on the map as their times come, are all done.
	/// </summary>
	static bool TripEnds(string trip)
	{
		FieldInfo deviceStamp = typeof(DateTimeManager).GetField("timestampNow", BindingFlags.Instance | BindingFlags.NonPublic);
		DateTimeManager clock = GameObject.Find("GameMain").GetComponent<DateTimeManager>();
		deviceStamp.SetValue(clock, ((DateTime)deviceStamp.GetValue(clock)).AddMinutes(-10));
		return Run(() => DungeonMng.GetInstance().IsDungeonLoaded && DungeonMng.GetInstance().GetDungeonID() == trip && DungeonMng.GetInstance().IsFinish(), 20);
	}

	/// <summary>A saved player in a town: logs in and waits until the town takes input (a first visit's share offer declined).</summary>
	static void EnterTown(string me, string town)
	{
		Post("player/setlocation", new() { ["id"] = me, ["location"] = town });
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.True(Run(() => {
			if (ItemShown("No")) TapItem("No", () => !ItemShown("No"));
			return Seq().IsInTown() && Seq().GetTownScene().IsCommandViewing();
		}, 30));
	}

	/// <summary>From the town: the world map, the spot of the other town, Travel, Yes; the trip then runs on the server.</summary>
	static void SetOff(string me, string spot, string trip)
	{
		Assert.True(TapUntil("WinNMap", () => Seq().IsInWorldMap()));
		OpenSpot(spot, "Travel");
		Assert.True(TapItem("Travel", () => ItemShown("Yes")));
		Assert.True(TapItem("Yes", () => Find("BtnBEPH") != null));
		Assert.Equal(trip, Post("player/getcurrentdungeon", new() { ["id"] = me }).GetProperty("dungeon").GetProperty("id").GetString());
	}

	/// <summary>Taps my avatar on the world map (it moves along the route, so its point is taken again) until the dialog item shows.</summary>
	static bool TapMyAvatar(Func<string, bool> item) => Run(() => {
		AvatarController ac = AvatarController.myAvatar;
		if (ac != null && Seq().IsInWorldMap() && Find("MsgDlIt_") == null) Program.Tap((int)ScreenOf(ac.GetPos()).x + " " + (int)(ScreenOf(ac.GetPos()).y + 40));
		Run(() => Find("MsgDlIt_") != null, 0.3);
		return ItemTexts().Any(item);
	}, 20);

	/// <summary>The trip's end: the result screen's buttons until the town sequence shows the town.</summary>
	static void Arrive(string town)
	{
		Assert.True(Run(() => {
			if (Seq().IsInBattle() && Find("BtnBRDDec") is string ok && Operable(ok)) Program.Tap(ok);
			return Seq().IsInTown() && Town().GetTownID() == town;
		}, 60), Seq().IsInBattle() ? BattleState() : Town().GetTownID());
	}

	[Fact]
	public void TravelToAnotherTownArrivesThereOffersTheShareAndTravelsBack()
	{
		string me = RegisterPlayer();
		ToTopLevel(me);
		EnterTown(me, "town_Nappar");
		SetOff(me, "WinAtBt_1", "travel_Nappar_Canah");

		// The trip runs on the map; a tap on my avatar offers to rejoin it, and that opens its battle.
		Assert.True(TapMyAvatar(t => t == "Resume the journey"));
		Assert.True(TapItem("Resume the journey", () => Seq().IsInBattle()));
		// Back to the map: the trip goes on by itself; once its time has passed, my avatar offers to enter the town.
		Assert.True(TapUntilDone("WinNAut", () => Seq().IsInWorldMap() && Find("BtnBEPH") != null));
		Assert.True(TripEnds("travel_Nappar_Canah"));
		Assert.True(TapMyAvatar(text => text.Contains("Canah")));
		Assert.True(TapItem(t => t.Contains("Canah"), () => Seq().IsInBattle()));
		Arrive("town_Canah");
		Assert.Equal("town_Canah", TownData.Town.CurrentLocation);
		// The arrival goes to the server, whose answer adds it to the timeline.
		Assert.Contains(Post("timeline/gettimeline", new() { ["id"] = me }).GetProperty("timeline").EnumerateArray(), e => e.GetProperty("type").GetString() == "ArriveTown"
			&& e.GetProperty("parameters").EnumerateArray().Any(p => p.GetProperty("value").GetString() == "town_Canah"));

		// The first visit offers to share the arrival: Yes posts it, as a signed-in user.
		SPFacebook.TestLoginUserId = "fb" + me;
		try { Assert.True(TapItem(t => t == "Yes", () => SPFacebook.instance.posts.Any(p => p[2].Contains("Canah")))); }
		finally { SPFacebook.TestLoginUserId = null; }
		Assert.True(EventFlag.Get("Feedtown_Canah"));
		Assert.True(Run(() => Seq().GetTownScene().IsCommandViewing(), 20));

		// And back by the same road.
		SetOff(me, "WinAtBt_0", "travel_Canah_Nappar");
		Assert.True(TripEnds("travel_Canah_Nappar"));
		Assert.True(TapMyAvatar(text => text.Contains("Nappar")));
		Assert.True(TapItem(t => t.Contains("Nappar"), () => Seq().IsInBattle()));
		Arrive("town_Nappar");
		Assert.Equal("town_Nappar", Field(ServerPlayer(me), "Location"));
		// The starting town offers no share.
		Assert.True(Run(() => Seq().GetTownScene().IsCommandViewing(), 20));
		Assert.False(ItemShown("Yes"));
	}

	[Fact]
	public void LosingOnTheWayBringsThePartyBackToTheTownItLeft()
	{
		// A new level-1 party loses the trip's battles.
		string me = RegisterPlayer();
		EnterTown(me, "town_Nappar");
		SetOff(me, "WinAtBt_1", "travel_Nappar_Canah");
		Assert.True(TripEnds("travel_Nappar_Canah"));
		Assert.False(DungeonMng.GetInstance().IsWin());
		// My avatar offers the way back, not the destination; the result offers to continue for gold: declined twice.
		Assert.True(TapMyAvatar(text => text.Contains("Nappar")));
		Assert.DoesNotContain(ItemTexts(), t => t.Contains("Canah"));
		Assert.True(TapItem(t => t.Contains("Nappar"), () => Seq().IsInBattle()));
		Assert.True(TapItem("No", () => (int)Field(Battle(), "terStep_") == 43));
		Assert.True(TapItem("Yes", () => (int)Field(Battle(), "terStep_") != 43));
		Arrive("town_Nappar");
		Assert.Equal("town_Nappar", TownData.Town.CurrentLocation);
		Assert.Equal(400, Post("player/getcurrentdungeon", new() { ["id"] = me }).GetProperty("status").GetInt32());
		Assert.Equal("town_Nappar", Field(ServerPlayer(me), "Location"));
	}

	[Fact]
	public void ATripRunningWhenTheAppRestartsResumesOnTheWorldMap()
	{
		string me = RegisterPlayer();
		EnterTown(me, "town_Nappar");
		SetOff(me, "WinAtBt_1", "travel_Nappar_Canah");
		Restart();
		// The title's start goes to the world map, where the trip runs on.
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.True(Run(() => Seq().IsInWorldMap() && DungeonMng.GetInstance().IsDungeonLoaded, 20));
		Assert.Equal("travel_Nappar_Canah", DungeonMng.GetInstance().GetDungeonID());
		Assert.True(DungeonMng.GetInstance().IsAuto());
		Assert.True(TapMyAvatar(t => t == "Resume the journey"));
	}

	[Fact]
	public void TheMapOffersTravelOnlyAlongARoadAndTheTownIAmInIsEnteredAgain()
	{
		string me = RegisterPlayer();
		EnterTown(me, "town_Nappar");
		Assert.True(TapUntil("WinNMap", () => Seq().IsInWorldMap()));
		// No road leads from here to the third town: its item cannot be chosen.
		OpenSpot("WinAtBt_2", "Cannot travel");
		Assert.Single(ItemTexts());
		string item = "WinDlIt_" + Find("MsgDlIt_").Substring(8);
		for (int i = 0; i < 3; i++) { Program.Tap(item); Run(() => false, 0.3); }
		Assert.False(ItemShown("Yes"));
		Assert.True(Seq().IsInWorldMap());
		// The town I am in is entered again, with no trip (a touch on the map closes the open dialog first).
		OpenSpot("WinAtBt_0", "Return to town");
		Assert.True(TapItem("Return to town", () => Seq().IsInTown() && Town().GetTownID() == "town_Nappar"));
		Assert.Equal(400, Post("player/getcurrentdungeon", new() { ["id"] = me }).GetProperty("status").GetInt32());
	}

	/// <summary>Drags the world map until the spot lies clear of the bars and taps it until its dialog offers the item.</summary>
	static void OpenSpot(string spot, string item)
	{
		Assert.True(Run(() => Shown(spot), 20));
		float Y() => ScreenOf(Program.Controls().First(x => x.GetName() == spot).GetPos()).y;
		for (int i = 0; i < 5 && Y() < 200; i++) Drag(new Vector3(640, 300, 0), new Vector3(640, 500, 0));
		for (int i = 0; i < 5 && Y() > 600; i++) Drag(new Vector3(640, 500, 0), new Vector3(640, 300, 0));
		Assert.True(TapUntilDone(() => Operable(spot) ? spot : null, () => ItemShown(item)));
	}
}
