using Xunit;

namespace Pelrania.Tests;

/// <summary>The inventory tab of the home screen (InventoryScene): the list, equipping with the two-handed rule, more slots.</summary>
public class InventoryTests : ServerTest
{
	static List<string> Texts() => Program.Controls().OfType<UIMessageCtrl>().Where(c => c.IsDisp() && c.GetMessage() != null)
		.Select(c => Program.ShownText(c.GetMessage())).Where(t => !string.IsNullOrEmpty(t)).ToList();
	static bool ShowsText(string part) => Texts().Any(t => t.Contains(part));
	static string Screen() => string.Join(" | ", Texts());

	/// <summary>The first shown window whose message control (named like it) starts so and shows the text, else null.</summary>
	static string Button(string part, string prefix) => Program.Controls().OfType<UIMessageCtrl>()
		.Where(c => c.IsDisp() && c.GetName().StartsWith(prefix) && c.GetMessage() != null && Program.ShownText(c.GetMessage()).Contains(part))
		.Select(c => "Win" + c.GetName().Substring(3)).FirstOrDefault(Placed);

	/// <summary>Taps the row or dialog choice showing the text, once it is placed and no fade runs, until the condition holds.</summary>
	static bool TapText(string part, Func<bool> done, string prefix = "Msg") =>
		RunUntil(() => Button(part, prefix) != null && !FadeMng.GetInstance().IsFading(), 15) && TapUntil(Button(part, prefix), done, 15);

	/// <summary>Taps the first placed control whose name starts so until the condition holds.</summary>
	static bool TapPrefix(string prefix, Func<bool> done)
	{
		Func<string> find = () => Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith(prefix)).Select(c => c.GetName()).FirstOrDefault(Placed);
		return RunUntil(() => find() != null, 15) && TapUntil(find(), done, 15);
	}
	static TownSeqObj Seq() => (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

	/// <summary>Whether the control is shown and placed (it has a tap area on screen yet).</summary>
	static bool Placed(string name)
	{
		var c = Program.Controls().FirstOrDefault(x => x.IsDisp() && x.GetName() == name);
		return c != null && typeof(Program).GetMethod("ScreenRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { c }) != null;
	}

	/// <summary>Starts from the title and opens the inventory tab; waits until its list shows.</summary>
	static void OpenInventory()
	{
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.True(RunUntil(() => Seq().IsInTown() && Seq().GetTownScene().IsCommandViewing() && Placed("BtnTInv")));
		Assert.True(TapUntil("BtnTInv", () => Seq().GetHomeMode() == HomeScene.MODE.INVENTORY && ShowsText("Items 3/")), Screen());
	}

	/// <summary>The equipped set the server stores: slot name (body, leftHand, rightHand) to equipment id.</summary>
	static string Stored(string id, string slot) =>
		Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("equipped").GetProperty(slot + "ID").GetString();

	/// <summary>The snapshot's equipment column: right hand, left hand, body.</summary>
	static bool ShowsEquipped(string right, string left, string body) => string.Join(" | ", Texts()).Contains(right + " | " + left + " | " + body);

	[Fact]
	public void EquipsATwoHandedWeaponAndUnequips()
	{
		string id = RegisterPlayer("Warrior");
		// The two-handed sword bought at the goods shop, the starting sword given up (three items, as the inventory opens with).
		Post("player/additems", new() { ["id"] = id, ["shopid"] = "shop_ItemShopNappar", ["items"] = "{\"weapon_Greatsword\":1}" });
		string sword = Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("equipped").GetProperty("rightHandKey").GetString();
		Post("player/removeitems", new() { ["id"] = id, ["equipment"] = "{\"weapon_BronzeSword\":\"" + sword + "\"}" });
		OpenInventory();
		Assert.True(RunUntil(() => ShowsText("** Greatsword +1") && ShowsText("* Equipped (Left hand) Wooden Shield +1")), Screen());
		Assert.True(TapPrefix("WinNEqu", () => ShowsEquipped("None", "Wooden Shield +1", "Adventurer's Armor +1")), Screen());
		// The two-handed sword taken into the right hand takes the shield off the left.
		Assert.True(TapPrefix("WinTSSRH", () => ShowsText("Unequip")), Screen());
		Assert.True(TapText("Greatsword", () => ShowsEquipped("Greatsword +1", "None", "Adventurer's Armor +1")), Screen());
		Assert.True(RunUntil(() => Stored(id, "rightHand") == "weapon_Greatsword" && Stored(id, "leftHand") == ""), Screen());
		// The avatar holds it on the right hand's weapon node, facing either way.
		const System.Reflection.BindingFlags own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		var equip = ((AvatarModel)typeof(AvatarController).GetField("avatarModel_", own).GetValue(AvatarController.myAvatar)).GetEquipment();
		Assert.All((UnityEngine.Transform[])typeof(AvatarEquipmentPrefab).GetField("rightHandRef_", own).GetValue(equip), node => Assert.Equal("R_weapon_attach", node.name));
		// The shield taken into the left hand takes the two-handed sword off the right.
		Assert.True(TapPrefix("WinTSSLH", () => ShowsText("Unequip")), Screen());
		Assert.True(TapText("Wooden Shield", () => ShowsEquipped("None", "Wooden Shield +1", "Adventurer's Armor +1")), Screen());
		Assert.True(RunUntil(() => Stored(id, "leftHand") == "shield_WoodenShield" && Stored(id, "rightHand") == ""), Screen());
		Assert.True(TapPrefix("WinTSSLH", () => ShowsText("Unequip")), Screen());
		Assert.True(TapText("Unequip", () => ShowsEquipped("None", "None", "Adventurer's Armor +1")), Screen());
		Assert.True(RunUntil(() => Stored(id, "leftHand") == "" && Stored(id, "body") == "armor_AdventurersArmor"), Screen());
	}

	[Fact]
	public void BuysMoreSlotsForGold()
	{
		RegisterPlayer();
		OpenInventory();
		Assert.True(TapText("Add 5 slots (100 G)", () => ShowsText("Add inventory slots?")), Screen());
		Assert.True(TapText("Add 5 slots (100 G)", () => ShowsText("You now have 35 inventory slots."), "MsgDlIt"), Screen());
		Assert.True(TapText("OK", () => ShowsText("Items 3/35") && ShowsText("Lv.1 900 G"), "MsgDlIt"), Screen());
		Assert.Equal((35, 900), (InventoryData.Inventory.SlotNum, InventoryData.Inventory.Gold));
	}

	[Fact]
	public void ReturnGoesBackOneScreenFromTheItemDetailTheEquipmentListAndTheSnapshot()
	{
		RegisterPlayer();
		OpenInventory();
		InventoryScene inv = Seq().GetInventoryScene();
		// An item's icon in the list opens its detail.
		Assert.True(TapPrefix("WinSSII", () => inv.IsItemDetailViewing()), Screen());
		Assert.True(TapPrefix("WinNRet", () => inv.IsInventoryViewing()), Screen());
		Assert.True(TapPrefix("WinNEqu", () => inv.IsSnapshotViewing()), Screen());
		Assert.True(TapPrefix("WinTSSLH", () => inv.IsEquipmentViewing()), Screen());
		Assert.True(TapPrefix("WinNRet", () => inv.IsSnapshotViewing()), Screen());
		Assert.True(TapPrefix("WinNRet", () => inv.IsInventoryViewing()), Screen());
	}
}
