using System.Reflection;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The town sequence: home tabs, walking, spots, town players, party, follow, stamina, check-in (the world map: TravelTests).</summary>
public class TownTests : ServerTest
{
	static TownSeqObj Seq() => (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

	/// <summary>The first shown control whose name starts with the prefix (names carry a counter), else null.</summary>
	static string Find(string prefix) => Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith(prefix)).Select(c => c.GetName()).FirstOrDefault();

	/// <summary>Taps the dialog item that shows the text; true once the condition holds.</summary>
	static bool TapItem(string text, Func<bool> done)
	{
		return RunUntil(() => {
			UICtrl msg = Program.Controls().FirstOrDefault(c => c.IsDisp() && c.GetName().StartsWith("MsgDlIt_") && ((UIMessageCtrl)c).GetMessage().GetText() == text);
			if (msg != null && Shown("WinDlIt_" + msg.GetName().Substring(8))) Program.Tap("WinDlIt_" + msg.GetName().Substring(8));
			return done();
		});
	}

	/// <summary>Whether a dialog item showing the text is shown (item names carry a counter that runs across tests).</summary>
	static bool ItemShown(string text) => Program.Controls().Any(c => c.IsDisp() && c.GetName().StartsWith("MsgDlIt_") && ((UIMessageCtrl)c).GetMessage().GetText() == text);

	static Vector3 ScreenOf(Vector3 world) => GameConst.worldCamera.WorldToScreenPoint(world);

	/// <summary>
	/// Taps a player's avatar (they wander, so the point is taken again each frame) until its dialog opens; a first test in a
	/// process waits on the cold start. One placed out of view (the town places them at random) is first put beside mine.
	/// </summary>
	static bool TapPlayer(string id)
	{
		return RunUntil(() => {
			AvatarController ac = AvatarController.FindWithPlayerID(id);
			if (ac == null) return false;
			Vector3 at = ScreenOf(ac.GetPos());
			if (at.x < 50 || at.x > Screen.width - 50 || at.y < 50 || at.y > Screen.height - 100)
				typeof(AvatarController).GetMethod("Warp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ac, new object[] { AvatarController.myAvatar.GetPos() + new Vector3(200, 0, 0) });
			Input.SetMouse(ScreenOf(ac.GetPos()) + new Vector3(0, 40, 0), true);
			Program.Frames(1);
			Input.SetMouse(ScreenOf(ac.GetPos()) + new Vector3(0, 40, 0), false);
			Program.Frames(2);
			return Find("MsgDlTI_") != null;
		}, 20);
	}

	/// <summary>A second player, made on the server and placed in the town (by its id, e.g. town_Darban).</summary>
	static string OtherPlayer(string name, string town)
	{
		string request = "{\"name\":\"" + name + "\",\"job\":\"Mage\",\"gender\":\"Female\",\"deviceID\":\"\",\"facebookID\":\"\",\"avatarParts\":{\"face\":\"face_square_02\","
			+ "\"faceColor\":3,\"hairFront\":\"hair_03_front\",\"hairBack\":\"hair_03_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_003\",\"eye\":\"eye_010\",\"nose\":\"nose_002\","
			+ "\"mouth\":\"mouth_007\",\"bodyHeight\":63,\"bodyBuild\":63}}";
		string id = Post("player/createplayer", new() { ["newPlayerRequest"] = request }).GetProperty("player").GetProperty("id").GetString();
		Post("player/setlocation", new() { ["id"] = id, ["location"] = town });
		return id;
	}

	/// <summary>Logs in a saved player and waits until the town takes input.</summary>
	static void EnterTown()
	{
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.True(RunUntil(() => Seq().IsInTown() && Seq().GetTownScene().IsCommandViewing() && Drawn("WinTwMAtt")));
	}

	/// <summary>
	/// Logs in a saved player placed in another town and waits until that town takes input. The server lists at most 20
	/// players of a town, so a player set up for a test is left out of the first town that every test crowds.
	/// </summary>
	static void EnterTownAt(string me, string town)
	{
		Post("player/setlocation", new() { ["id"] = me, ["location"] = town });
		Assert.True(StartFromTitle(SEQID.TOWN));
		// Arriving there offers to share it first.
		Assert.True(TapItem("No", () => Seq().IsInTown() && Seq().GetTownScene().IsCommandViewing() && Drawn("WinTwMAtt")));
	}

	/// <summary>
	/// Whether a window button is drawn: the frame the menu turns it on, it reads as shown before its own update has placed
	/// its picture and tap area (a tap then would go to the host's fallback point, the screen centre, where my avatar stands).
	/// </summary>
	static bool Drawn(string name) => Program.Controls().OfType<UIWindowButtonCtrl>().Any(c => c.IsDisp() && c.GetName() == name
		&& ((solritor.DispObject)typeof(UIWindowButtonCtrl).GetField("dispObj_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)).GetMeshRenderer().enabled);

	[Fact]
	public void HomeTabsSwitchTheScreenAndItsBar()
	{
		RegisterPlayer();
		EnterTown();
		Assert.True(TapUntil("BtnTMis", () => Seq().GetHomeMode() == HomeScene.MODE.MISC));
		Assert.False(Shown("WinNMap"));
		Assert.True(TapUntil("BtnTInv", () => Seq().GetHomeMode() == HomeScene.MODE.INVENTORY));
		Assert.True(TapUntil("BtnTAdv", () => Seq().GetHomeMode() == HomeScene.MODE.ADVENTURE && Shown("WinNMap")));
		Assert.True(Seq().IsInTown());
	}

	[Fact]
	public void SpotDialogEntersTheShopAndATapElsewhereOpensNothing()
	{
		// In a town the other tests' players don't crowd (one standing on the spot would take the tap).
		EnterTownAt(RegisterPlayer(), "town_Darban");
		// Open ground right of the start point: no spot, no player.
		Vector3 ground = OpenGround(ScreenOf(AvatarController.myAvatar.GetPos()) + new Vector3(250, 0, 0));
		Program.Tap((int)ground.x + " " + (int)ground.y);
		Program.Frames(20);
		Assert.Null(Find("MsgDlTI_"));
		Assert.True(Seq().IsInTown());

		// Spot 0 of each town is a shop.
		Assert.True(TapUntil("WinAtBt_0", () => ItemShown("Enter")));
		Assert.True(TapItem("Enter", () => Seq().IsInShop()));
	}

	[Fact]
	public void HoldingOnTheGroundWalksAndTheWheelPinches()
	{
		RegisterPlayer();
		EnterTown();
		AvatarController me = AvatarController.myAvatar;
		Vector3 start = me.GetPos();
		// Players of other tests wander in the town: a press on one of them would be a tap on that player.
		Vector3 press = OpenGround(ScreenOf(start) + new Vector3(250, 0, 0));
		Input.SetMouse(press, true);
		Assert.True(RunUntil(() => me.GetPos().x - start.x > 50, 5), "walked right: " + me.GetPos());
		Input.SetMouse(press, false);
		Assert.True(RunUntil(() => !me.isMoving, 5));

		float ratio = WorldController.GetScrollBg().GetPinchRatio();
		Input.SetScrollWheel(0.3f);
		Assert.True(RunUntil(() => WorldController.GetScrollBg().GetPinchRatio() < ratio - 0.1f, 5));
	}

	/// <summary>
	/// The point near the given screen point (right of the start point, clear of the spots) that lies farthest from
	/// every other character on the screen.
	/// </summary>
	static Vector3 OpenGround(Vector3 near)
	{
		var all = (List<AvatarController>)typeof(AvatarController).GetField("all_", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		var others = all.Where(a => a && a != AvatarController.myAvatar).Select(a => ScreenOf(a.GetPos()) + new Vector3(0, 45, 0)).ToList();
		var points = from dx in new[] { -100, -50, 0 } from dy in new[] { -150, -75, 0, 75, 150 } select near + new Vector3(dx, dy, 0);
		return points.OrderByDescending(p => others.Count == 0 ? 0 : others.Min(o => (o - p).magnitude)).First();
	}

	[Fact]
	public void ATownPlayerJoinsAndLeavesTheParty()
	{
		string other = OtherPlayer("Alice", "town_Canah");
		string me = RegisterPlayer();
		EnterTownAt(me, "town_Canah");
		Assert.True(TapPlayer(other));
		Assert.True(TapItem("Add to party", () => PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(other)));
		Assert.True(RunUntil(() => Post("player/getparty", new() { ["id"] = me }).GetProperty("partyList").TryGetProperty(other, out _), 5));

		Assert.True(RunUntil(() => Find("MsgDlTI_") == null, 5));
		Assert.True(TapPlayer(other));
		Assert.True(TapItem("Leave party", () => !PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(other)));
		Assert.True(RunUntil(() => !Post("player/getparty", new() { ["id"] = me }).GetProperty("partyList").TryGetProperty(other, out _), 5));
	}

	[Fact]
	public void APlayersStatusLetsMeFollowThem()
	{
		string other = OtherPlayer("Bob", "town_Canah");
		string me = RegisterPlayer();
		EnterTownAt(me, "town_Canah");
		Assert.True(TapPlayer(other));
		Assert.True(TapItem("Status", () => Seq().GetTownSubScene().IsSnapshotViewing()));
		Assert.True(TapUntil("WinNFol", () => Find("MsgDlTI_") != null));
		Assert.True(TapItem("Yes", () => Post("player/getfollowinglist", new() { ["id"] = me }).GetProperty("following").TryGetProperty(other, out _)));
		Assert.True(TapUntil("WinNRet", () => !Seq().GetTownSubScene().IsSnapshotViewing()));
	}

	[Fact]
	public void PartyListOpensAndTheAttendantTellsATip()
	{
		// In a town the other tests' players don't crowd.
		EnterTownAt(RegisterPlayer(), "town_Darban");
		Assert.True(TapUntil("WinNPar", () => Seq().GetTownSubScene().IsPartyListViewing()));
		Assert.True(TapUntil("WinNRet", () => !Seq().GetTownSubScene().IsPartyListViewing()));
		// The attendant's tip shows in its message window (one of its tips, read by their text ids).
		var tips = ((string[])typeof(BuBuTips).GetField("tips_", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Select(id => TextMng.GetTextObj(id).GetDispText(0)).ToList();
		Assert.True(RunUntil(() => Drawn("WinTwMAtt")));
		Assert.True(TapUntil("WinTwMAtt", () => Program.Controls().Any(c => c.IsDisp() && c.GetName().StartsWith("MsgDlTI_") && tips.Contains(((UIMessageCtrl)c).GetMessage().GetText()))));
	}

	[Fact]
	public void StaminaShownRegainsWithTime()
	{
		string me = RegisterPlayer();
		// As on a fresh start: a trip of an earlier test in this process leaves its recovery deferment behind.
		StaminaData.ClearRecoverDeferment();
		// Fifteen spent on a dungeon left at once.
		Post("world/getdungeoninstance", new() { ["id"] = me, ["dungeonid"] = "dungeon_Nappar_SeasideGrotto", ["stamina"] = "15" });
		Post("player/exitdungeon", new() { ["id"] = me, ["log"] = "[]" });
		EnterTown();
		Assert.True(RunUntil(() => Texts().Contains("45")));
		// Three minutes later by the game's clock (server time plus elapsed device time).
		FieldInfo deviceStamp = typeof(DateTimeManager).GetField("timestampNow", BindingFlags.Instance | BindingFlags.NonPublic);
		DateTimeManager clock = GameObject.Find("GameMain").GetComponent<DateTimeManager>();
		deviceStamp.SetValue(clock, ((DateTime)deviceStamp.GetValue(clock)).AddMinutes(-3));
		Assert.True(RunUntil(() => Texts().Contains("48"), 5));
	}

	static List<string> Texts()
	{
		var shown = new List<string>();
		for (int i = 0; i < MessageMng.MESSAGE_MAX; i++)
		{
			Message m = MessageMng.GetInstance().GetMessage(i);
			if (m?.GetFont() != null && m.GetFont().IsDisp() && !string.IsNullOrEmpty(m.GetText())) shown.Add(m.GetText());
		}
		return shown;
	}

	[Fact]
	public void TheFirstVisitAfterThePrologueWelcomesAndTheNextStartGoesToTheTown()
	{
		RegisterPlayer(prologueSeen: false);
		Assert.True(StartFromTitle(SEQID.PROLOGUE));
		Assert.True(RunUntil(() => Current() == SEQID.TOWN, 60));
		// Nappar's event: the attendant's welcome; closing it sets the flag, here and on the server.
		string welcome = TextMng.GetTextObj("MES_Event_Opening1").GetDispText(0);
		Assert.True(RunUntil(() => Program.Controls().Any(c => c.IsDisp() && c.GetName().StartsWith("MsgDlTI_") && ((UIMessageCtrl)c).GetMessage().GetText() == welcome)));
		Assert.True(RunUntil(() => {
			string title = Find("MsgDlTI_");
			if (title != null) Program.Tap(title);
			return EventFlag.Get("Opening1") && !EventManager.IsScenarioRunning();
		}));

		// The next start logs in with the saved id and reads the flag from the server: it goes to the town.
		Engine.Reset();
		typeof(EngineTest).GetMethod("RenewServiceLocators", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		GameSave.Clear();
		Assert.True(StartFromTitle(SEQID.TOWN));
	}

	[Fact]
	public void MidnightCheckInSendsTheTownBackToTheTitle()
	{
		RegisterPlayer();
		EnterTown();
		// A day of game time passes in one frame: the check-in set for the next midnight runs.
		Engine.Step(26 * 3600f);
		Assert.True(RunUntil(() => Find("MsgDlTI_") != null || Current() == SEQID.TITLE));
		Assert.True(RunUntil(() => {
			string item = Find("WinDlIt_");
			if (item != null) Program.Tap(item);
			return Current() == SEQID.TITLE;
		}));
	}
}
