using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The follow tab (FollowScene): following and follower lists, search by name, a player's timeline and stamps; and the timeline tab's paging.</summary>
public class FollowTests : ServerTest
{
	static FollowScene Scene() => Tabs.Town().GetFollowScene();
	static string State() => Tabs.Get<object>(Scene(), "state_").ToString();

	/// <summary>The row of the list (followList_, followerList_, editList_, searchList_) shown for that player (null: an empty row).</summary>
	static string Row(string list, string playerID)
	{
		foreach (ShopStockItem item in Tabs.Get<ShopStockItem[]>(Tabs.Get<FollowStockList>(Scene(), list), "items_"))
		{
			UICtrl row = Tabs.Get<UICtrl>(item, "winCtrl_");
			if (row == null || !row.IsDisp() || !row.IsInput()) continue;
			if (Tabs.Get<PlayerData>(item, "player_")?.PlayerID == playerID) return row.GetName();
		}
		return null;
	}

	/// <summary>The button of the shown timeline's send-stamp row (the row that holds no event).</summary>
	static UICtrl StampButton()
	{
		foreach (TimelineItem item in Tabs.Get<TimelineItem[]>(Tabs.Get<TimelineList[]>(Scene(), "timelineLists_")[0], "items_"))
		{
			TimelineData data = Tabs.Get<TimelineData>(item, "tlData_");
			if (data == null || data.EventType != TimelineEventType.None) continue;
			Array infos = Tabs.Get<Array>(Tabs.Get<ShopStockItemButton>(item, "button_"), "btnInfoes_");
			return (UICtrl)infos.GetValue(0).GetType().GetField("btnCtrl").GetValue(infos.GetValue(0));
		}
		return null;
	}

	/// <summary>Another player, registered as the avatar screens do it: player/createplayer, then player/setlocation to the first town.</summary>
	internal static string Other(out string name)
	{
		name = "Zeph" + string.Concat(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('a' + c % 26)));
		string request = "{\"name\":\"" + name + "\",\"job\":\"Mage\",\"gender\":\"Female\",\"deviceID\":\"\",\"facebookID\":\"\",\"avatarParts\":{}}";
		string id = Post("player/createplayer", new() { ["newPlayerRequest"] = request }).GetProperty("player").GetProperty("id").GetString();
		Post("player/setlocation", new() { ["id"] = id, ["location"] = "town_Nappar" });
		return id;
	}

	static List<string> Following(string id) =>
		Post("player/getfollowinglist", new() { ["id"] = id }).GetProperty("following").EnumerateObject().Select(p => p.Name).ToList();

	static void OpenFollowTab()
	{
		Assert.True(StartFromTitle());
		Assert.True(Tabs.Press("BtnTFol", () => State() == "FollowList" && Tabs.Shown("WinNEdi") != null));
	}

	/// <summary>Taps the search field, types the name and ends the input with Return.</summary>
	static void Search(string name)
	{
		Assert.True(Tabs.Press("WinFolSFrm", () => GameMain.inst.GetComponent<UIInput>() != null));
		Input.SetInputString(name);
		Program.Frames(2);
		Input.PressKey(KeyCode.Return);
		Program.Frames(2);
	}

	/// <summary>A drag from the middle of the list 400 pixels down (towards the older events at the top), or up, a step a frame.</summary>
	internal static void DragDown(bool up = false)
	{
		int dir = up ? -1 : 1;
		Input.SetMouse(new Vector3(640, 250, 0), true);
		Program.Frames(1);
		for (int k = 1; k <= 20; k++) { Input.SetMouse(new Vector3(640, 250 - 20 * k * dir, 0), true); Program.Frames(1); }
		Input.SetMouse(new Vector3(640, 250 - 400 * dir, 0), false);
		Program.Frames(2);
	}

	[Fact]
	public void TheTimelineFetchesOlderEventsWhenDraggedTowardsThem()
	{
		string id = RegisterPlayer();
		for (int i = 0; i < 29; i++) Post("player/setlocation", new() { ["id"] = id, ["location"] = i % 2 == 0 ? "town_Canah" : "town_Nappar" });
		Assert.True(StartFromTitle());
		TimelineContainer received = TimelineMng.GetInstance().ReceiveTimelines;
		Assert.True(RunUntil(() => received.GetTimelineNum() == 20));
		Assert.True(Tabs.Press("BtnTTim", () => Tabs.Town().GetHomeMode() == HomeScene.MODE.TIMELINE));
		ScrollInfo scroll = Tabs.Get<ScrollInfo[]>(Tabs.Town().GetTimelineScene(), "scrollInfoes_")[0];
		Assert.True(RunUntil(() => scroll.GetScrollPos().y < 0));

		// The list opens at the newest end; a drag moves it towards the older events, and near the top the next page is asked for.
		float start = scroll.GetScrollPos().y;
		DragDown();
		Assert.True(scroll.GetScrollPos().y > start);
		Assert.True(RunUntil(() => { if (received.GetTimelineNum() == 20) DragDown(); return received.GetTimelineNum() == 30; }));
		// A page shorter than asked for ends the paging (29 arrivals and the first one, at registration).
		Assert.True(received.IsTimelineMax());
		Assert.Equal(30, received.GetTimelineList().Select(t => t.Key).Distinct().Count());
	}

	[Fact]
	public void FollowAPlayerFromTheFollowTabAndUnfollowThem()
	{
		string other = Other(out string name);
		string me = RegisterPlayer();
		OpenFollowTab();

		// An empty row opens the search; the found player's row opens their timeline, whose Follow button asks first.
		Assert.True(Tabs.RunTapping(() => Row("followList_", null), () => State() == "Search"));
		Search(name);
		Assert.True(Tabs.RunTapping(() => Row("searchList_", other), () => State() == "Timeline"));
		Assert.True(Tabs.Press("WinNFol", () => Tabs.Shown("WinDlIt_") != null));
		Assert.True(Tabs.AnswerYes(() => FollowData.Follow.IsContainedInMyFollowings(other)));
		Assert.Equal(new[] { other }, Following(me));

		// Back to the own list: the player has a row there; Edit lists them and a row asks to unfollow.
		Assert.True(Tabs.Press("WinNRet", () => State() == "FollowList"));
		Assert.True(RunUntil(() => Row("followList_", other) != null));
		Assert.True(Tabs.Press("WinNEdi", () => State() == "Edit"));
		Assert.True(Tabs.RunTapping(() => Row("editList_", other), () => Tabs.Shown("WinDlIt_") != null));
		Assert.True(Tabs.AnswerYes(() => !FollowData.Follow.IsContainedInMyFollowings(other)));
		Assert.True(RunUntil(() => Following(me).Count == 0 && Row("editList_", other) == null));
	}

	[Fact]
	public void AFollowerIsListedAndAStampToThemWaitsOutItsCoolDown()
	{
		string other = Other(out string name);
		string me = RegisterPlayer();
		Post("player/followplayer", new() { ["id"] = other, ["followid"] = me });
		Post("player/followplayer", new() { ["id"] = me, ["followid"] = other });
		OpenFollowTab();

		// The follower list shows who follows me; their row opens their timeline, with a send-stamp row for a mutual follow.
		Assert.True(Tabs.Press("WinFolBFlr", () => State() == "FollowerList"));
		Assert.True(Tabs.RunTapping(() => Row("followerList_", other), () => State() == "Timeline"));
		Assert.True(RunUntil(() => StampButton() is UICtrl b && b.IsDisp() && b.IsInput()));
		Assert.True(Tabs.Press(StampButton().GetName(), () => Tabs.Shown("BtnTSL") != null));
		Assert.True(Tabs.RunTapping(() => Tabs.Shown("BtnTSL"), () => Tabs.Shown("WinDlIt_") != null));
		Assert.True(Tabs.AnswerYes(() => DateTimeManager.IsSendStampValid()));

		// The stamp is on the other's timeline; for a minute the row's button is shut and the server refuses another.
		var latest = Post("timeline/gettimeline", new() { ["id"] = other, ["count"] = "1" }).GetProperty("timeline")[0];
		Assert.Equal("StampReceived", latest.GetProperty("type").GetString());
		Assert.False(DateTimeManager.IsSendableStamp());
		Assert.True(RunUntil(() => StampButton() is UICtrl b && b.IsDisp() && !b.IsInput()));
		Assert.NotEqual(200, Post("player/sendstamp", new() { ["id"] = me, ["recipientid"] = other, ["stampid"] = "stamp_01" }).GetProperty("status").GetInt32());
	}

	[Fact]
	public void AFollowerWhoHasDoneNothingElseIsCountedAndListed()
	{
		// The follow lists show one row per timeline event (a follow records one only for the followed): a new player's is the arrival at the first town.
		string other = Other(out _);
		string me = RegisterPlayer();
		Post("player/followplayer", new() { ["id"] = other, ["followid"] = me });
		OpenFollowTab();
		Assert.True(RunUntil(() => Program.Controls().OfType<UIMessageCtrl>().Any(c => c.IsDisp() && c.GetMessage() != null && Program.ShownText(c.GetMessage()) == "Followers 1")));
		Assert.True(Tabs.Press("WinFolBFlr", () => State() == "FollowerList"));
		Assert.True(RunUntil(() => Row("followerList_", other) != null));
	}

	[Fact]
	public void SearchByNameRefusesAnEmptyNameAndFindsThePlayer()
	{
		string other = Other(out string name);
		RegisterPlayer();
		OpenFollowTab();
		Assert.True(Tabs.RunTapping(() => Row("followList_", null), () => State() == "Search"));
		FollowStockList results = Tabs.Get<FollowStockList>(Scene(), "searchList_");

		// An empty name sends no request (the server would refuse it with an error dialog): the list stays empty.
		Search("");
		Program.Frames(30);
		Assert.Null(Tabs.Shown("WinDlIt_"));
		Assert.False(Tabs.Get<List<FollowStockContext>>(Scene(), "contexts_").Last().IsNetBusy());
		Assert.Empty(results.GetPlayerIDs());

		// Part of the name, in other case, finds the player.
		Search(name.Substring(0, 9).ToUpperInvariant());
		Assert.True(RunUntil(() => Row("searchList_", other) != null));
		Assert.Equal(new[] { other }, results.GetPlayerIDs());

		// Going back and searching again for the name the field keeps finds the player again.
		Assert.True(Tabs.Press("WinNRet", () => State() == "FollowList"));
		Assert.True(Tabs.RunTapping(() => Row("followList_", null), () => State() == "Search"));
		Search("");
		Assert.True(RunUntil(() => Row("searchList_", other) != null));
	}
}
