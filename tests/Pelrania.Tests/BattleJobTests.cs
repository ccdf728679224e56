using System.Text.Json;
using Xunit;

namespace Pelrania.Tests;

/// <summary>Auto exploration in the background, inventory overflow after a battle, leaving a battle and coming back, a lost battle and the continue.</summary>
public class BattleJobTests : DungeonTest
{
	/// <summary>Taps the town's peephole on the run at a point no walking character covers (a tap on the attendant starts its tips).</summary>
	static bool TapPeephole(Func<bool> done) =>
		Run(() =>
		{
			if (done()) return true;
			if (ShownNamed("BtnBEPH").Where(Operable).Select(FreePoint).FirstOrDefault() is string p) { Program.Tap(p); Run(done, 1); }
			return false;
		}, 15);

	[Fact]
	public void AutoExplorationRunsInTheBackgroundWhileThePlayerStaysInTown()
	{
		// A level-1 party at times loses the floor's random battles.
		Veteran(topLevel: true);
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Town(), "step_") != 3));
		Assert.True(Run(() => DungeonMng.GetInstance().IsDungeonLoaded, 20), TownState() + " " + Field(Town(), "step_"));
		Assert.True(DungeonMng.GetInstance().IsAuto());
		Assert.True(Run(() => DungeonMng.GetInstance().IsFinish(), 30), TownState() + " " + DungeonMng.GetInstance().GetCurrentBattleIndex());
		Assert.Equal(SEQID.TOWN, Current());
		Assert.True(Run(() => !(bool)Field(Town(), "isAutoBattleCalcing_"), 10));
		// The peephole shows the run; tapping it offers to see the results.
		Assert.True(TapPeephole(() => ShownNamed("WinDlIt_").Count > 0));
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "Main"));
		Assert.True(Run(() => BattleState() == "Result", 30), TownState() + " " + BattleState());
		Assert.Equal(BattleResult.Win, Call(Battle(), "GetBattleResult"));
		int exp = BattleAcquisitionData.Acquisition.Exp;
		var drops = BattleAcquisitionData.Acquisition.IngredientItems.ToList();
		Assert.True(exp > 0);
		// The run's end goes to the server, which counts the floor, adds the experience and the drops the party took.
		Assert.True(Run(() => Server("player/getcurrentdungeon").GetProperty("status").GetInt32() != 200, 10));
		JsonElement inv = Post("player/getinventory", new() { ["id"] = GameSave.PlayerID }).GetProperty("inventory");
		var held = inv.GetProperty("consumables").EnumerateObject().Concat(inv.GetProperty("ingredients").EnumerateObject()).ToDictionary(x => x.Name, x => x.Value.GetInt32());
		Assert.Equal(drops.GroupBy(d => d).ToDictionary(g => g.Key, g => g.Count()), held);
		JsonElement timeline = Post("timeline/gettimeline", new() { ["id"] = GameSave.PlayerID }).GetProperty("timeline");
		Assert.Contains(timeline.EnumerateArray(), e => e.GetProperty("type").GetString() == "DungeonResult" && e.GetProperty("parameters").EnumerateArray().Any(p => p.GetProperty("type").GetString() == "Num" && p.GetProperty("value").ToString() == "1"));
		PlayerData me = PlayerMng.GetInstance().MyPlayer;
		Assert.True(Run(() => me.GetCurrentJobTotalExp() == TopLevelExp + exp, 10), me.GetCurrentJobTotalExp() + " " + exp);
	}

	/// <summary>A new player whose inventory fills its slots, in a manual battle on floor 1 whose first enemy the party robs
	/// (as a steal skill records it), then gives up: the server adds the stolen drop, over the slots.</summary>
	static string FullInventoryBattle()
	{
		string id = RegisterPlayer();
		object me = ServerPlayer(id);
		me.GetType().GetField("Slots").SetValue(me, Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("equipment").EnumerateObject().Count());
		Assert.True(StartFromTitle(SEQID.TOWN), Current().ToString());
		Assert.True(InventoryData.Inventory.IsUsedSlotFull() && !InventoryData.Inventory.IsUsedSlotOver());
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "DungeonConfig"));
		Assert.True(Run(() => BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && (int)Field(Battle(), "phaseStep_") == 1, 30));
		IBattleActor Actor(string infos) => (IBattleActor)Field(((Array)Field(Battle(), infos)).GetValue(0), "actor");
		DungeonMng.GetInstance().Recorder.Steal("skill_Mug", Actor("avatarInfoes_"), Actor("enemyInfoes_"), 0);
		Assert.True(TapUntilDone("WinNGiv", () => ShownNamed("WinDlIt_").Count == 2));
		Assert.True(TapUntilDone("WinDlIt_", () => (bool)Field(Battle(), "isGiveUp_")));
		Assert.True(Run(() => BattleState() == "InventoryCheck" && ShownNamed("WinDlIt_").Count == 2, 30), BattleState());
		Assert.True(InventoryData.Inventory.IsUsedSlotOver());
		return id;
	}

	[Fact]
	public void InventoryOverflowAfterABattleBuysFiveSlotsWithGold()
	{
		string id = FullInventoryBattle();
		int gold = InventoryData.Inventory.Gold, slots = InventoryData.Inventory.SlotNum;
		Assert.True(TapUntilDone("WinDlIt_", () => InventoryData.Inventory.SlotNum != slots));
		Assert.Equal(slots + 5, InventoryData.Inventory.SlotNum);
		Assert.Equal(gold - 100, InventoryData.Inventory.Gold);
		Assert.Equal(slots + 5, Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("size").GetInt32());
		// The notice, then back to the town.
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() == "Main", 0, 30), BattleState());
	}

	[Fact]
	public void InventoryOverflowWithoutTheGoldOffersGoldThenTheGoodsShop()
	{
		string id = FullInventoryBattle();
		InventoryData.Inventory.Gold = 99;
		// Buying the slots for 100 gold leads to the gold packs instead; declining those asks again.
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Battle(), "step_") == 21, 0));
		Assert.True(Run(() => ShownNamed("WinDlIt_").Count > 2, 10));
		Assert.True(TapUntilDone(() => ShownNamed("WinDlIt_").LastOrDefault(), () => (int)Field(Battle(), "step_") == 11));
		Assert.Equal(InventoryData.Inventory.SlotNum, Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("size").GetInt32());
		// Declining the slots: the goods shop, to sell.
		Assert.True(Run(() => ShownNamed("WinDlIt_").Count == 2, 10));
		Assert.True(TapUntilDone("WinDlIt_", () => Field(Field(SequenceMng.GetInstance().GetCurrentSequence(), "shopScene_"), "spotType_") is SpotType.GoodsShop, 1, 30), BattleState());
	}

	[Fact]
	public void LeavingABattleForTheTownKeepsTheRunAndComesBackToIt()
	{
		StartManualBattle();
		int battle = DungeonMng.GetInstance().GetCurrentBattleIndex();
		Assert.True(TapUntilDone("WinNTow", () => BattleState() == "Abort"));
		// In town the run goes on by itself; the peephole leads back to it.
		Assert.True(Run(() => TownState() == "Main", 20), TownState() + " " + BattleState());
		Assert.True(DungeonMng.GetInstance().IsDungeonLoaded && DungeonMng.GetInstance().IsAuto());
		Assert.Equal(200, Server("player/getcurrentdungeon").GetProperty("status").GetInt32());
		Assert.True(TapPeephole(() => ShownNamed("WinDlIt_").Count > 0));
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "Main"));
		Assert.True(Run(() => BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && BattleState() == "Main", 30), TownState() + " " + BattleState());
		Assert.False(DungeonMng.GetInstance().IsAuto());
		Assert.Equal(battle, DungeonMng.GetInstance().GetCurrentBattleIndex());
	}

	[Fact]
	public void ConsumablesPickedForARunAreUsedUpOnTheServerToo()
	{
		string me = RegisterPlayer();
		Post("player/additems", new() { ["id"] = me, ["shopid"] = "shop_ItemShopNappar", ["items"] = "{\"consumable_StrengthPotion\":2}" });
		Post("player/setselectedconsumables", new() { ["id"] = me, ["consumables"] = "[\"consumable_StrengthPotion\"]" });
		Assert.True(StartFromTitle(SEQID.TOWN));
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "DungeonConfig"));
		Assert.True(TapUntilDone("WinNGiv", () => ShownNamed("WinDlIt_").Count == 2, 0, 30));
		Assert.True(TapUntilDone("WinDlIt_", () => (bool)Field(Battle(), "isGiveUp_")));
		// The client counts the picked potion off once the server has ended the run; the next log-in brings back neither it nor the pick.
		Assert.True(Run(() => InventoryData.Inventory.GetPossessNum("consumable_StrengthPotion") == 1, 30), BattleState());
		Restart();
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.Equal(1, InventoryData.Inventory.GetPossessNum("consumable_StrengthPotion"));
		Assert.Empty(InventoryData.Inventory.SelectedConsumableItems);
	}

	/// <summary>Taps the dialog item that reads the text, until the condition holds.</summary>
	static bool TapItem(string text, Func<bool> done) =>
		TapUntilDone(() => ShownNamed("MsgDlIt_").Zip(Texts("MsgDlIt_")).Where(x => x.Second == text).Select(x => "WinDlIt_" + x.First.Substring(8)).FirstOrDefault(), done);

	/// <summary>A new mage in the third town, whose first dungeon is beyond a beginner: the party plays by its AI until it falls.</summary>
	static void LostBattle()
	{
		string me = RegisterPlayer("Mage");
		Post("player/setlocation", new() { ["id"] = me, ["location"] = "town_Darban" });
		// Without gear (and the skills it brings).
		Post("player/setequippeditems", new() { ["id"] = me, ["equipment"] = "{\"bodyID\":\"\",\"bodyKey\":\"\",\"leftHandID\":\"\",\"leftHandKey\":\"\",\"rightHandID\":\"\",\"rightHandKey\":\"\"}" });
		Assert.True(StartFromTitle(SEQID.TOWN));
		// Arriving there offers to share it first.
		Assert.True(TapItem("No", () => TownState() == "Main" && ((DialogWindow)Field(Town(), "dlgWin_")).GetDialogType() != DialogWindow.DlgType.YesNo));
		Assert.All(PlayerMng.GetInstance().MyPlayer.Equips.Values, e => Assert.True(string.IsNullOrEmpty(e?.EquipmentID)));
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "DungeonConfig"));
		Assert.True(Run(() =>
		{
			if (BattleState() == "Result") return true;
			if (BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && (int)Field(Battle(), "phaseStep_") == 1 && Operable("WinBMAI"))
			{
				// Set-up: a lucky run of misses could still let the mage win; a party that hits for nothing and has 1 HP cannot.
				foreach (object info in (Array)Field(Battle(), "avatarInfoes_"))
					if (info != null && Field(info, "actor") is IBattleActor a) { BattlePower b = a.GetBattlePower(); b.Attack = b.Magic = 0; b.Hp = Math.Min(b.Hp, 1); }
				Program.Tap("WinBMAI");
			}
			return false;
		}, 90), BattleState());
		Assert.Equal(BattleResult.Lose, Call(Battle(), "GetBattleResult"));
		Assert.False((bool)Field(Battle(), "isGiveUp_"));
		// A fallen party is offered to go on for gold.
		Assert.True(Run(() => ShownNamed("WinDlIt_").Count == 2, 20));
	}

	[Fact]
	public void ALostBattleEndsTheRunAndGoesBackToTown()
	{
		LostBattle();
		// Declining asks once more; then the results go to the server and the player goes back to the town.
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Battle(), "terStep_") >= 42, 1));
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Battle(), "terStep_") >= 70, 0));
		Assert.True(Run(() => TownState() == "Main", 30), BattleState() + " " + TownState());
		Assert.NotEqual(200, Server("player/getcurrentdungeon").GetProperty("status").GetInt32());
		JsonElement timeline = Post("timeline/gettimeline", new() { ["id"] = GameSave.PlayerID }).GetProperty("timeline");
		Assert.Contains(timeline.EnumerateArray(), e => e.GetProperty("type").GetString() == "DungeonResult" && e.GetProperty("parameters").EnumerateArray().Any(p => p.GetProperty("type").GetString() == "Num" && p.GetProperty("value").ToString() == "0"));
	}

	[Fact]
	public void ContinuingALostBattlePaysTheFeeAndRevivesTheParty()
	{
		LostBattle();
		int gold = InventoryData.Inventory.Gold, fee = DungeonMng.GetInstance().GetContinueFee();
		Assert.True(fee > 0);
		Assert.True(TapUntilDone("WinDlIt_", () => InventoryData.Inventory.Gold != gold, 0));
		Assert.Equal(gold - fee, InventoryData.Inventory.Gold);
		Assert.True(Run(() => BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && BattleState() == "Main", 30), BattleState());
		var me = (PlayerData)Field(((Array)Field(Battle(), "avatarInfoes_")).GetValue(0), "actor");
		Assert.Equal(me.GetBattlePower().MaxHp, me.GetBattlePower().Hp);
		Assert.Equal(200, Server("player/getcurrentdungeon").GetProperty("status").GetInt32());
	}

	[Fact]
	public void AContinueTheServerRefusesOffersItAgain()
	{
		LostBattle();
		// Set-up: the gold went elsewhere, so the server refuses the fee the client thinks it has.
		object me = ServerPlayer(GameSave.PlayerID);
		me.GetType().GetField("Gold").SetValue(me, 0);
		Assert.True(TapUntilDone("WinDlIt_", () => TextTests.Shown().Contains("Not enough gold."), 0));
		// The refusal shows over the loss, which offers to go on again.
		Assert.True(Run(() => (int)Field(Battle(), "terStep_") == 41, 30), Field(Battle(), "terStep_").ToString());
		Assert.Contains(TextTests.Shown(), t => t.StartsWith("Continue the battle"));
	}
}
