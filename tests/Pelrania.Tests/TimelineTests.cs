using Xunit;

namespace Pelrania.Tests;

/// <summary>The timeline tab (TimelineScene): the player's past events from the server, their texts, details and sub-events.</summary>
public class TimelineTests : DungeonTest
{
	static TimelineScene Scene() => Tabs.Town().GetTimelineScene();

	/// <summary>The icon button of the shown row holding an event of that type.</summary>
	static string IconOf(TimelineEventType type)
	{
		TimelineList list = Tabs.Get<TimelineList[]>(Scene(), "lists_")[0];
		foreach (TimelineItem item in Tabs.Get<TimelineItem[]>(list, "items_"))
		{
			TimelineData data = Tabs.Get<TimelineData>(item, "tlData_");
			UICtrl icon = Tabs.Get<UICtrl>(Tabs.Get<ShopStockItemIcon>(item, "icon_"), "btnCtrl_");
			if (data != null && data.EventType == type && icon.IsDisp()) return icon.GetName();
		}
		return null;
	}

	static string RowOf(TimelineEventType type, int level = 0, string key = null)
	{
		TimelineList list = Tabs.Get<TimelineList[]>(Scene(), "lists_")[level];
		foreach (TimelineItem item in Tabs.Get<TimelineItem[]>(list, "items_"))
		{
			TimelineData data = Tabs.Get<TimelineData>(item, "tlData_");
			UICtrl row = Tabs.Get<UICtrl>(item, "winCtrl_");
			if (data != null && data.EventType == type && (key == null || data.Key == key) && row.IsDisp() && row.IsInput()) return row.GetName();
		}
		return null;
	}

	static string State() => Tabs.Get<object>(Scene(), "state_").ToString();

	/// <summary>The event types of the shown rows of that level of the list and the texts the rows draw.</summary>
	static List<(TimelineEventType, string)> Drawn(int level) => Tabs.Get<TimelineItem[]>(Tabs.Get<TimelineList[]>(Scene(), "lists_")[level], "items_")
		.Select(item => (Tabs.Get<TimelineData>(item, "tlData_"), Tabs.Get<UICtrl>(item, "msgCtrl_") as UIMessageCtrl))
		.Where(x => x.Item1 != null && x.Item1.EventType != TimelineEventType.None && x.Item2 != null && x.Item2.IsDisp())
		.Select(x => (x.Item1.EventType, Program.ShownText(x.Item2.GetMessage()))).ToList();

	/// <summary>That the rows of that level show (dragged either way until all have shown) events of just those types (without
	/// any: of the events the level lists), with texts free of tags.</summary>
	static void ShowsWithoutTags(int level, params TimelineEventType[] types)
	{
		if (types.Length == 0) types = Tabs.Get<List<TimelineData>>(Tabs.Get<TimelineList[]>(Scene(), "lists_")[level], "itemTimelines_")
			.Where(t => t != null && t.EventType != TimelineEventType.None).Select(t => t.EventType).ToArray();
		var seen = new Dictionary<TimelineEventType, string>();
		int drags = 0;
		RunUntil(() =>
		{
			foreach (var (type, text) in Drawn(level).Where(x => x.Item2.Length > 0)) seen[type] = seen.TryGetValue(type, out var t) && t.Contains('{') ? t : text;
			if (seen.Count < types.Distinct().Count()) FollowTests.DragDown(drags++ % 4 >= 2);
			return seen.Count >= types.Distinct().Count();
		});
		Assert.True(seen.Keys.OrderBy(t => t).SequenceEqual(types.Distinct().OrderBy(t => t)) && seen.Values.All(t => !t.Contains('{')), string.Join(" | ", seen));
	}

	[Fact]
	public void TimelineShowsPastPurchaseAndBattleAndOpensTheirDetails()
	{
		string id = RegisterPlayer();
		Post("player/additems", new() { ["id"] = id, ["shopid"] = "shop_ItemShopNappar", ["items"] = "{\"consumable_HealingWater\":2}" });
		Post("world/getdungeoninstance", new() { ["id"] = id, ["dungeonid"] = "dungeon_Nappar_SeasideGrotto", ["stamina"] = "3" });
		Post("player/exitdungeon", new() { ["id"] = id, ["log"] = "[]" });
		Assert.True(StartFromTitle());
		Assert.True(Tabs.Press("BtnTTim", () => IconOf(TimelineEventType.BuyItem) != null));

		var types = TimelineMng.GetInstance().ReceiveTimelines.Select(t => t.EventType).ToList();
		Assert.Equal(new[] { TimelineEventType.DungeonResult, TimelineEventType.GoToDungeon, TimelineEventType.BuyItem, TimelineEventType.ArriveTown }, types);

		// The bought item's icon opens its detail; Back returns to the list.
		Assert.True(Tabs.RunTapping(() => IconOf(TimelineEventType.BuyItem), () => State() == "ItemDetail"));
		Assert.Equal("consumable_HealingWater", Tabs.Get<EquipmentData>(Scene(), "selectEquip_").EquipmentID);
		Assert.True(Tabs.Press("WinNRet", () => State() == "Timeline"));

		// The dungeon row opens the next level, its sub-events asked of the server.
		Assert.True(Tabs.RunTapping(() => RowOf(TimelineEventType.GoToDungeon), () => !Scene().IsTopLevel()));
		Assert.True(Tabs.Press("WinNRet", () => Scene().IsTopLevel()));
	}

	[Fact]
	public void RecordedEventsShowTheirTextsWithoutTags()
	{
		string mate = FollowTests.Other(out _);
		string id = RegisterPlayer();
		Post("player/followplayer", new() { ["id"] = mate, ["followid"] = id });
		Post("player/sendstamp", new() { ["id"] = mate, ["recipientid"] = id, ["stampid"] = "stamp_01" });
		Post("player/setparty", new() { ["id"] = id, ["party"] = "[\"" + mate + "\"]" });
		foreach (string job in new[] { "Mage", "Warrior" }) Post("player/changejob", new() { ["id"] = id, ["job"] = job });
		var run = Post("world/getdungeoninstance", new() { ["id"] = id, ["dungeonid"] = "dungeon_Nappar_SeasideGrotto", ["stamina"] = "3" });
		string enemy = run.GetProperty("dungeon").GetProperty("battles")[0][0][0].GetProperty("id").GetString();
		// The battle's records as the client sends them (the ones its recorder keeps while it skips the rest): the party's
		// statuses at the start, a steal, the defeats, a continue and the end (a loss, so floor 1 is still to be played).
		string hp = "\"CurrentHp\": 40, \"MaxHp\": 40";
		string log = $$$"""
			[[[[{"type": "BattleStartStatus", "parameters": {"ActorId": "{{{id}}}", {{{hp}}}, "StatusList": ["Regen"]}},
				{"type": "BattleStartStatus", "parameters": {"ActorId": "{{{mate}}}", {{{hp}}}, "StatusList": []}}],
			[{"type": "Steal", "parameters": {"SkillName": "skill_Mug", "ActorId": "{{{id}}}", "TargetId": "{{{enemy}}}", "EnemyIndex": 0, {{{hp}}}, "StatusList": []}},
				{"type": "EnemyDefeat", "parameters": {"ActorId": "{{{enemy}}}", "EnemyIndex": 0, "Collected": true, "Overkill": false, "Finished": false, {{{hp}}}}},
				{"type": "AllyDefeat", "parameters": {"ActorId": "{{{mate}}}", "EnemyIndex": -1, "Collected": false, "Overkill": false, "Finished": false, {{{hp}}}}},
				{"type": "Continue", "parameters": {}}, {"type": "EndBattleLose"}]]]]
			""";
		Post("player/exitdungeon", new() { ["id"] = id, ["log"] = log });
		Post("player/setparty", new() { ["id"] = id, ["party"] = "[]" });
		// A run set off from the town by hand: while it runs, the client shows its row and its events of its own making.
		Assert.True(StartFromTitle());
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "DungeonConfig"));
		Assert.True(Run(() => BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select, 30));
		// One turn of the party's AI, so the run holds the party's own records.
		Assert.True(TapUntilDone("WinBMAI", () => BattleMng.GetInstance().GetPhase() != BattleMng.Phase.Select));
		Assert.True(Run(() => LocalRecords().Any(r => (string)r["type"] == "AllySkillActivate") && BattleMng.GetInstance().GetPhase() == BattleMng.Phase.Select, 30));
		Assert.True(Tabs.Press("BtnTTim", () => Drawn(0).Count > 0));
		Assert.True(Tabs.RunTapping(() => RowOf(TimelineEventType.GoToDungeon, 0, DungeonMng.GetInstance().GetTimelineKey()), () => !Scene().IsTopLevel()));
		ShowsWithoutTags(1);
		Assert.True(Tabs.RunTapping(() => RowOf(TimelineEventType.StartBattle, 1), () => Drawn(2).Count > 0));
		ShowsWithoutTags(2);
		Assert.True(Tabs.Press("WinNRet", () => Scene().IsTopLevel()));

		// The timeline (with a level reached when the defeated enemy gave enough experience), the first run's events, its battle's.
		var levelUp = TimelineMng.GetInstance().ReceiveTimelines.Where(t => t.EventType == TimelineEventType.LevelUp).Select(t => t.EventType);
		ShowsWithoutTags(0, new[] { TimelineEventType.GoToDungeon, TimelineEventType.PartyMemberLeave, TimelineEventType.GetExp, TimelineEventType.DungeonResult,
			TimelineEventType.PartyMemberJoin, TimelineEventType.StampReceived, TimelineEventType.Followed, TimelineEventType.ChangeJob, TimelineEventType.ArriveTown }.Concat(levelUp).ToArray());
		Assert.True(Tabs.RunTapping(() => RowOf(TimelineEventType.GoToDungeon, 0, run.GetProperty("key").GetString()), () => !Scene().IsTopLevel()));
		ShowsWithoutTags(1, TimelineEventType.PartyMemberJoin, TimelineEventType.NextFloor, TimelineEventType.StartBattle);
		Assert.True(Tabs.RunTapping(() => RowOf(TimelineEventType.StartBattle, 1), () => Drawn(2).Count > 0));
		ShowsWithoutTags(2, TimelineEventType.BattleStartStatus, TimelineEventType.Steal, TimelineEventType.EnemyDefeat, TimelineEventType.AllyDefeat,
			TimelineEventType.Continue, TimelineEventType.EndBattleLose);
	}
}
