using System.Collections;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The party's consumables, the town's quest list, presents and event flags, the help pop-ups.</summary>
public class TownQuestTests : DungeonTest
{
	static TownSeqObj Seq() => (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
	static TownSubScene Sub() => Seq().GetTownSubScene();

	/// <summary>Whether a window button is drawn (the frame it is turned on it reads as shown before it has its tap area).</summary>
	static bool Drawn(string name) => Program.Controls().OfType<UIWindowButtonCtrl>().Any(c => c.IsDisp() && c.GetName() == name
		&& ((solritor.DispObject)Field(c, "dispObj_")).GetMeshRenderer().enabled);

	/// <summary>Taps a window button once it is drawn until the condition holds.</summary>
	static bool TapDrawn(string name, Func<bool> done) => TapUntilDone(() => Drawn(name) ? name : null, done);

	/// <summary>Logs in the saved player and waits until the town takes input.</summary>
	static void EnterTown()
	{
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.True(Run(() => TownState() == "Main" && Drawn("WinTwMAtt"), 20));
	}

	/// <summary>Enters the guild through the town's spot dialog.</summary>
	static void EnterGuild()
	{
		OpenSpotDialog(SpotType.Guild);
		Assert.True(TapUntilDone("WinDlIt_", () => Seq().IsInShop()));
	}

	[Fact]
	public void AConsumablePickedForTheSecondSlotIsSentWithTheDungeonStart()
	{
		string me = RegisterPlayer();
		Post("player/additems", new() { ["id"] = me, ["shopid"] = "shop_ItemShopNappar", ["items"] = "{\"consumable_HealingWater\":2}" });
		EnterTown();
		Assert.True(TapDrawn("WinNPar", () => Sub().IsPartyListViewing()));
		// The rows: my avatar, then the two consumable slots.
		Assert.True(Run(() => Texts("MsgSSIB").Count(t => t == "Add item") == 2, 5));
		Assert.True(TapUntilDone("WinSSIB_", () => Sub().IsPartyListConsumableViewing(), 2));
		Assert.True(Run(() => Texts("MsgSSIB").Any(t => t.StartsWith("Healing Water")), 5));
		Assert.True(TapUntilDone("WinSSIB_", () => Sub().IsPartyListPartyListViewing(), Texts("MsgSSIB").FindIndex(t => t.StartsWith("Healing Water"))));
		Assert.Equal(new[] { "", "consumable_HealingWater" }, InventoryData.Inventory.SelectedConsumableItemList);
		Assert.True(Run(() => Texts("MsgSSIB").Count(t => t == "Add item") == 1, 5));

		// Heading for the dungeon sends the party, then the picked items (empty slots left out).
		Assert.True(TapDrawn("WinNRet", () => !Sub().IsPartyListViewing()));
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "DungeonConfig"));
		Assert.True(Run(() => Server("player/getinventory").GetProperty("inventory").GetProperty("selectedConsumables").EnumerateArray()
			.Select(x => x.GetString()).SequenceEqual(new[] { "consumable_HealingWater" }), 10));
	}

	[Fact]
	public void EnteringTheGuildShowsTheQuestButtonWhoseListMarksADoneQuestWhoseRewardTheGuildGives()
	{
		string me = RegisterPlayer();
		// The first guide quest's own condition (its flag), met before its chain starts.
		Post("player/updateeventflags", new() { ["id"] = me, ["flagChanges"] = "{\"quest_Acquisition_01\":true}" });
		EnterTown();
		Assert.False(Shown("WinTwMQue"));
		Assert.Empty(PlayerMng.GetInstance().MyPlayer.CurrentQuests);
		// The first entry into the guild sets the flag and sends it to the server, whose answer starts the guild's quest chains.
		EnterGuild();
		string first = TextMng.GetTextObj("MES_quest_Acquisition_01").GetDispText(0);
		Assert.True(Run(() => Texts("MsgSSIB").Any(t => t.StartsWith(first)), 10));
		Assert.Equal(2, PlayerMng.GetInstance().MyPlayer.CurrentQuests.Count);
		Assert.True(TapDrawn("WinNRet", () => Seq().IsInTown()));
		// A done quest puts the new-arrival mark on the button.
		Assert.True(Run(() => TownState() == "Main" && Drawn("WinTwMQue") && Shown("WinTwMNQue"), 20));
		Assert.True(TapDrawn("WinTwMQue", () => Sub().IsFloorListQuestSelectViewing()));
		Assert.True(Run(() => Texts("MsgSSIB").Any(t => t.StartsWith(first)), 5));
		Assert.True(TapUntilDone("WinSSIB_", () => Sub().IsFloorListQuestDetailViewing(), Texts("MsgSSIB").FindIndex(t => t.StartsWith(first))));
		Assert.True(Run(() => Texts("Msg").Any(t => t.StartsWith(first) && t.Contains("Complete") && t.Contains("Reward ready to claim!")), 5));
		// Back: the list, then the town.
		Assert.True(TapDrawn("WinNRet", () => Sub().IsFloorListQuestSelectViewing()));
		Assert.True(TapDrawn("WinNRet", () => !Sub().IsFloorListViewing()));
		// The guild gives the reward.
		EnterGuild();
		Assert.True(Run(() => Texts("MsgSSIB").Any(t => t.StartsWith(first)), 10));
		Assert.True(TapUntilDone("WinSSIB_", () => ShownNamed("WinTQDCR").Count > 0, Texts("MsgSSIB").FindIndex(t => t.StartsWith(first))));
		Assert.True(TapUntilDone("WinTQDCR", () => InventoryData.Inventory.GetPossessNum("consumable_StaminaPotion") == 2, 0, 30));
	}

	[Fact]
	public void APresentIsClaimedOnceAndShowsWhatCame()
	{
		RegisterPlayer();
		EnterTown();
		int gold = InventoryData.Inventory.Gold;
		// As a town event would: claim the present and show what came.
		var present = new EventPresent("present_First");
		Assert.True(Run(() => Texts("MsgDlTI_").Any(t => t.Contains("100")), 10));
		Assert.True(TapUntilDone("WinDlIt_", () => present.IsReceive()));
		present.Terminate();
		Assert.Equal(gold + 100, InventoryData.Inventory.Gold);
		Assert.True(EventPresent.Already("present_First"));

		var again = new EventPresent("present_First");
		Assert.True(Run(() => again.IsReceive(), 10));
		// The server refuses it: its message shows, no second present comes.
		string refused = TextMng.GetTextObj(NetErrorMessage.AlreadyClaimedPresent.TextName).GetDispText(0);
		Assert.True(Run(() => Texts("MsgDlTI_").Contains(refused), 10));
		Assert.True(TapUntilDone("WinDlIt_", () => ShownNamed("WinDlIt_").Count == 0));
		again.Terminate();
		Assert.Equal(gold + 100, InventoryData.Inventory.Gold);

		// A present of an item (the server's present ids that end in an item id) adds it and names it.
		var item = new EventPresent("present_Second_consumable_HealingWater");
		string water = TextMng.GetTextObj("MES_consumable_HealingWater").GetDispText(0);
		Assert.True(Run(() => Texts("MsgDlTI_").Any(t => t.Contains(water)), 10));
		Assert.True(TapUntilDone("WinDlIt_", () => item.IsReceive()));
		item.Terminate();
		Assert.Equal(1, InventoryData.Inventory.ConsumableItems["consumable_HealingWater"]);
		Assert.Equal(gold + 100, InventoryData.Inventory.Gold);
	}

	[Fact]
	public void HoldingOnASkillOrStatusOfAPlayerShowsItsHelpUntilReleased()
	{
		RegisterPlayer();
		EnterTown();
		// My avatar's status, from the party list.
		Assert.True(TapDrawn("WinNPar", () => Sub().IsPartyListViewing()));
		Assert.True(TapUntilDone("WinSSII_", () => Sub().IsPartyListSnapshotViewing()));
		var ataris = ((IList)Field(Field(Sub(), "snapshot_"), "atariInfoes_")).Cast<object>().ToList();
		var popup = (DialogWindow)Field(Seq().GetHomeScene().GetManualPopup(), "dlgWin_");
		foreach (string id in new[] { "skill_Slash", "Status_Essence_None" })
		{
			Vector2 at = GameConst.GetScreenPosByWorldPos((Vector2)Field(ataris.First(a => (string)Field(a, "itemID") == id), "pos"));
			Input.SetMouse(new Vector3(at.x, at.y, 0), true);
			Assert.True(Run(() => !popup.IsDialogEnd(), 5));
			Assert.Equal(id.StartsWith("skill_") ? DialogWindow.DlgType.SkillManualPopup : DialogWindow.DlgType.StatusManualPopup, popup.GetDialogType());
			if (id == "skill_Slash") Assert.Contains("Slash", Texts("Msg"));
			Input.SetMouse(new Vector3(at.x, at.y, 0), false);
			Assert.True(Run(() => popup.IsDialogEnd(), 5));
		}
	}
}
