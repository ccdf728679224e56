using Xunit;

namespace Pelrania.Tests;

/// <summary>The timeline tab (TimelineScene): the player's past events from the server, their details and sub-events.</summary>
public class TimelineTests : ServerTest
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

	static string RowOf(TimelineEventType type)
	{
		TimelineList list = Tabs.Get<TimelineList[]>(Scene(), "lists_")[0];
		foreach (TimelineItem item in Tabs.Get<TimelineItem[]>(list, "items_"))
		{
			TimelineData data = Tabs.Get<TimelineData>(item, "tlData_");
			UICtrl row = Tabs.Get<UICtrl>(item, "winCtrl_");
			if (data != null && data.EventType == type && row.IsDisp() && row.IsInput()) return row.GetName();
		}
		return null;
	}

	static string State() => Tabs.Get<object>(Scene(), "state_").ToString();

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
		Assert.Equal(new[] { TimelineEventType.DungeonResult, TimelineEventType.GoToDungeon, TimelineEventType.BuyItem }, types);

		// The bought item's icon opens its detail; Back returns to the list.
		Assert.True(Tabs.RunTapping(() => IconOf(TimelineEventType.BuyItem), () => State() == "ItemDetail"));
		Assert.Equal("consumable_HealingWater", Tabs.Get<EquipmentData>(Scene(), "selectEquip_").EquipmentID);
		Assert.True(Tabs.Press("WinNRet", () => State() == "Timeline"));

		// The dungeon row opens the next level, its sub-events asked of the server.
		Assert.True(Tabs.RunTapping(() => RowOf(TimelineEventType.GoToDungeon), () => !Scene().IsTopLevel()));
		Assert.True(Tabs.Press("WinNRet", () => Scene().IsTopLevel()));
	}
}
