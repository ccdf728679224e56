using Xunit;

namespace Pelrania.Tests;

/// <summary>The town's shops (ShopScene): goods shop, alchemist, blacksmith, bazaar, bank, guild and church.</summary>
public class ShopTests : ServerTest
{
	/// <summary>The texts shown now.</summary>
	internal static List<string> Texts()
	{
		var list = new List<string>();
		MessageMng msgs = MessageMng.GetInstance();
		for (int i = 0; msgs != null && i < MessageMng.MESSAGE_MAX; i++)
		{
			Message m = msgs.GetMessage(i);
			// Only a message whose font is shown counts; one without a font gives no text.
			string text = m?.GetFont() != null && m.GetFont().IsDisp() ? Program.ShownText(m) : null;
			if (!string.IsNullOrEmpty(text)) list.Add(text);
		}
		return list;
	}

	protected static bool ShowsText(string part) => Texts().Any(t => t.Contains(part));

	/// <summary>The button of the shown row or dialog choice whose text contains the part (its message control is named like it).</summary>
	protected static string Button(string part, string prefix = "Msg")
	{
		// These are the names of shown controls, so a row counts only when its Win control is
		// shown too.
		var names = Program.Controls().Where(c => c.IsDisp()).Select(c => c.GetName()).ToHashSet();
		foreach (UIMessageCtrl c in Program.Controls().OfType<UIMessageCtrl>())
		{
			string text = c.IsDisp() && c.GetMessage() != null ? Program.ShownText(c.GetMessage()) : null;
			if (text == null || !text.Contains(part) || !c.GetName().StartsWith(prefix)) continue;
			// The message control and its tap target share the name after the prefix: MsgDlIt_0 →
			// WinDlIt_0 (Substring(3) drops "Msg").
			string win = "Win" + c.GetName().Substring(3);
			if (names.Contains(win)) return win;
		}
		return null;
	}

	/// <summary>Taps the row or choice showing the text until the condition holds.</summary>
	protected static bool TapText(string part, Func<bool> done, double seconds = 15) => TapText(part, "Msg", done, seconds);

	/// <summary>Taps the choice of a dialog (over other parts that may show the same text) until the condition holds.</summary>
	protected static bool TapChoice(string part, Func<bool> done, double seconds = 15) => TapText(part, "MsgDlIt", done, seconds);

	/// <summary>
	/// The prefix "Msg" matches any message control; "MsgDlIt" matches only dialog choices.
	/// </summary>
	static bool TapText(string part, string prefix, Func<bool> done, double seconds)
	{
		// A part takes taps once shown and settled: no fade running and its button shown still after the next frames.
		if (!RunUntil(() => Button(part, prefix) != null && !FadeMng.GetInstance().IsFading(), seconds)) return false;
		// The button is looked up again because it may have changed while the wait ran.
		return TapUntil(Button(part, prefix), done, seconds);
	}

	/// <summary>Goes to town and enters a spot of Nappar as the town's spot dialog does (TownScene's leave step calls this).</summary>
	protected static void EnterSpot(SpotType spot)
	{
		Assert.True(StartFromTitle(SEQID.TOWN));
		((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).ChangeToShop(TownType.Nappar, spot);
		// Shop screens show the gold ending in " G"; entering is done once that shows and the fade
		// is over.
		Assert.True(RunUntil(() => ShowsText(" G") && !FadeMng.GetInstance().IsFading()), Screen());
	}

	/// <summary>
	/// This buys through the server's Nappar goods shop, so the gold drops too: three Warrior's
	/// Armor leave 100 G of the 1000 G a new player starts with.
	/// </summary>
	protected static void Buy(string id, string items) =>
		Post("player/additems", new() { ["id"] = id, ["shopid"] = "shop_ItemShopNappar", ["items"] = items });

	/// <summary>Taps the first shown control whose name starts so until the condition holds.</summary>
	protected static bool TapPrefix(string prefix, Func<bool> done, double seconds = 15)
	{
		Func<string> find = () => Program.Controls().FirstOrDefault(c => c.IsDisp() && c.GetName().StartsWith(prefix))?.GetName();
		// find runs twice, once while waiting and once for the name to tap, so the control must
		// still be shown at the tap.
		return RunUntil(() => find() != null, seconds) && TapUntil(find(), done, seconds);
	}

	/// <summary>Confirms shortening a craft by an hour; the result note (when the clock has not yet passed the new end) is closed.</summary>
	protected static bool Shorten() =>
		TapChoice("Shorten by 1h", () => ShowsText("Time shortened.") || ShowsText("Receive"))
		&& (ShowsText("Receive") || TapChoice("OK", () => ShowsText("Receive")));

	/// <summary>Taps a text field, types the value into the keyboard it opens (UIInput off the phone) and confirms it.</summary>
	protected static bool Enter(string field, string value)
	{
		// The keyboard is a UIInput on GameMain's object; once Return is pressed it is removed,
		// and its absence marks the entry as confirmed.
		Func<UIInput> kb = () => GameMain.inst.gameObject.GetComponent<UIInput>();
		if (!TapUntil(field, () => kb() != null, 10)) return false;
		kb().text = value;
		UnityEngine.Input.PressKey(UnityEngine.KeyCode.Return);
		return RunUntil(() => kb() == null, 5);
	}

	/// <summary>The shown rows of the stock list, top to bottom.</summary>
	protected static List<string> Rows() => Program.Controls().OfType<UIMessageCtrl>()
		.Where(c => c.IsDisp() && c.GetName().StartsWith("MsgSSIB_") && c.GetMessage() != null)
		.OrderBy(c => int.Parse(c.GetName().Substring(8))).Select(c => Program.ShownText(c.GetMessage())).ToList();

	protected static void Offer(string id, string item, int quantity, int price) => Post("world/offerexchangeitem", new() {
		["id"] = id, ["townname"] = "town_Nappar", ["itemid"] = item, ["quantity"] = quantity.ToString(), ["price"] = price.ToString(), ["message"] = "" });

	protected static string Screen()
	{
		var sh = ((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetShopScene();
		// Private fields are read by name only for the failure message; renaming them only leaves
		// them out of the text.
		var f = typeof(ShopScene).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(x => x.Name is "state_" or "step_" or "subStep_");
		return string.Join(" ", f.Select(x => x.GetValue(sh))) + ": " + string.Join(" | ", Texts());
	}

	[Fact]
	public void GoodsShopBuysTwoAndSellsOne()
	{
		RegisterPlayer();
		EnterSpot(SpotType.GoodsShop);
		Assert.True(TapText("Buy", () => ShowsText("What would you like to buy?")), Screen());
		Assert.True(TapText("Bronze Sword", () => ShowsText("Buy Bronze Sword?")), Screen());
		// The Bronze Sword costs 100 G: 1000 → 900, then the shield takes 80 G: 900 → 820.
		Assert.True(TapChoice("Yes", () => ShowsText("Lv.1 900 G")), Screen());
		Assert.True(TapText("Wooden Shield", () => ShowsText("Buy Wooden Shield?"), 30), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Lv.1 820 G")), Screen());
		Assert.True(RunUntil(() => ShowsText("What would you like to buy?")), Screen());
		Assert.True(TapUntil("WinNRet", () => ShowsText("Sell")), Screen());
		Assert.True(TapText("Sell", () => ShowsText("Items 5/30")), Screen());
		Assert.True(TapText("* Bronze Sword", () => ShowsText("Sell Bronze Sword +1?")), Screen());
		// The sale gives 50 G (820 → 870) and the item count drops from 5 to 4.
		Assert.True(TapChoice("Yes", () => ShowsText("Lv.1 870 G") && ShowsText("Items 4/30"), 30), Screen());
		Assert.Single(InventoryData.Inventory.EquipmentItems.Values, e => e.EquipmentID == "weapon_BronzeSword");
		Assert.Equal(2, InventoryData.Inventory.EquipmentItems.Values.Count(e => e.EquipmentID == "shield_WoodenShield"));
	}

	[Fact]
	public void GoodsShopRefusesBuyWithoutGold()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"armor_WarriorsArmor\":3}");
		EnterSpot(SpotType.GoodsShop);
		Assert.True(TapText("Buy", () => ShowsText("What would you like to buy?")), Screen());
		Assert.True(TapText("Warrior's Armor", () => ShowsText("Not enough gold to buy Warrior's Armor."), 10), Screen());
		// The gold stays at 100 G because the refused buy takes nothing.
		Assert.True(ShowsText("Lv.1 100 G"), Screen());
	}

	[Fact]
	public void AlchemistCraftsShortensTheTimeAndCollects()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"ingredient_Herb\":4}");
		EnterSpot(SpotType.Alchemist);
		Assert.True(TapText("Alchemy", () => ShowsText("Choose what to make.")), Screen());
		Assert.True(TapText("Stamina Potion", () => ShowsText("How many?")), Screen());
		Assert.True(TapText("x2\n20 min", () => ShowsText("Make Stamina Potion x2?")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Alchemy started: 2 Stamina Potions."), 30), Screen());
		Assert.True(RunUntil(() => ShowsText("Alchemy (working)") && ShowsText("Lv.1 920 G")), Screen());
		Assert.Contains(AndroidNotificationManager.instance.scheduled, n => n.Message == "Your Alchemy of Stamina Potion in Nappar is finished.");
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_Herb"));
		// The server's end time is the one the quantity row showed: rarity × 10 min × quantity.
		Assert.True(TapText("Alchemy (working)", () => ShowsText("19 min left")), Screen());
		Assert.True(TapText("Shorten by 1h", () => ShowsText("Shorten the remaining time?")), Screen());
		Assert.True(Shorten(), Screen());
		// Shortening by an hour costs 50 G: 920 → 870.
		Assert.True(RunUntil(() => ShowsText("Lv.1 870 G")), Screen());
		Assert.True(TapText("Receive", () => InventoryData.Inventory.GetPossessNum("consumable_StaminaPotion") == 2, 30), Screen());
	}

	[Fact]
	public void BlacksmithEnhancesAnItem()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"ingredient_CopperOre\":1,\"weapon_BronzeSword\":1}");
		EnterSpot(SpotType.Blacksmith);
		Assert.True(TapText("Enhance", () => ShowsText("Choose an item to enhance.")), Screen());
		Assert.True(TapText("* Bronze Sword +1", () => ShowsText("How many levels?")), Screen());
		Assert.True(TapText("+1->Bronze Sword +2", () => ShowsText("Check the cost.")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Enhancement started: Bronze Sword, levels +1."), 30), Screen());
		Assert.True(RunUntil(() => ShowsText("(working)")), Screen());
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_CopperOre"));
		// The hour a level the row showed.
		Assert.True(TapText("(working)", () => ShowsText("59 min left")), Screen());
		Assert.True(TapText("Shorten by 1h", () => ShowsText("Shorten the remaining time?")), Screen());
		// The hour taken off covers the 59 minutes left, so the piece is ready and shows its new
		// level.
		Assert.True(Shorten() && ShowsText("Bronze Sword +2"), Screen());
		Assert.True(TapText("Receive", () => InventoryData.Inventory.EquipmentItems.Values.Any(e => e.EquipmentID == "weapon_BronzeSword" && e.Level == 2), 30), Screen());
	}

	[Fact]
	public void BlacksmithMakesAnItemInTheHoursShown()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"ingredient_CopperOre\":2,\"ingredient_Coal\":1}");
		EnterSpot(SpotType.Blacksmith);
		Assert.True(TapText("Make", () => ShowsText("Choose what to make.")), Screen());
		Assert.True(TapText("Bronze Sword", () => ShowsText("Make Bronze Sword?")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Crafting started: 1 Bronze Sword."), 30), Screen());
		Assert.True(RunUntil(() => ShowsText("Make (working)")), Screen());
		Assert.True(TapText("Make (working)", () => ShowsText("59 min left")), Screen());
	}

	[Fact]
	public void BlacksmithDowngradesAnItemOfRarityTwoToRarityOne()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"shield_Buckler\":1}");
		EnterSpot(SpotType.Blacksmith);
		Assert.True(TapText("Downgrade", () => ShowsText("Choose an item to downgrade.")), Screen());
		Assert.True(TapText("** Buckler +1", () => ShowsText("Downgrade Buckler +1?")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Downgrade started: Buckler x1."), 30), Screen());
		Assert.True(RunUntil(() => ShowsText("Downgrade (working)") && ShowsText("Lv.1 640 G")), Screen());
		// After a new login the piece in progress is read with its rarity (one mark), as the server's reply gave it.
		Restart();
		EnterSpot(SpotType.Blacksmith);
		Assert.True(TapText("Downgrade (working)", () => ShowsText("59 min left")), Screen());
		// Before the shortening, the piece in progress already shows one mark.
		Assert.True(Texts().Any(t => t.StartsWith("* Buckler +1")), Screen());
		Assert.True(TapText("Shorten by 1h", () => ShowsText("Shorten the remaining time?")), Screen());
		// The piece comes back a rarity lower (one mark).
		Assert.True(Shorten() && Texts().Any(t => t.StartsWith("* Buckler +1")), Screen());
		Assert.True(TapText("Receive", () => InventoryData.Inventory.EquipmentItems.Values.Any(e => e.EquipmentID == "shield_Buckler" && e.Rarity == 1), 30), Screen());
	}

	[Fact]
	public void BlacksmithSynthesizesWithTheStoneTheFeeAndTheTimeItAsks()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"weapon_BronzeSword\":1,\"weapon_BronzeKnife\":1,\"ingredient_PhilosStone_2\":1}");
		EnterSpot(SpotType.Blacksmith);
		Assert.True(TapText("Synthesize", () => ShowsText("Choose base item")), Screen());
		Assert.True(TapText("Choose base item", () => ShowsText("Weapons")), Screen());
		Assert.True(TapText("* Bronze Sword +1", () => ShowsText("Choose material")), Screen());
		Assert.True(TapText("Choose material", () => ShowsText("Bronze Knife")), Screen());
		Assert.True(TapText("* Bronze Knife +1", () => ShowsText("Needs Philosopher's Stone II and 190 G. Takes 2 h.")), Screen());
		Assert.True(TapText("Preview", () => ShowsText("Used Philosopher's Stone II and 190 G. Takes 2 h.")), Screen());
		Assert.True(TapText("Start", () => ShowsText("Synthesize Bronze Sword +1?")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Synthesis started: Bronze Sword x1."), 30), Screen());
		Assert.True(RunUntil(() => ShowsText("Synthesize (working)") && ShowsText("Lv.1 570 G")), Screen());
		Assert.True(TapText("Synthesize (working)", () => ShowsText("1 h 59 min left")), Screen());
		// The server took the stone, as the client counts it off.
		Assert.False(Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("ingredients").TryGetProperty("ingredient_PhilosStone_2", out _));
	}

	[Fact]
	public void GuildRewardIsClaimed()
	{
		string id = RegisterPlayer();
		Post("player/updateeventflags", new() { ["id"] = id, ["flagChanges"] = "{\"VisitedGuild\":true,\"quest_TimeLine_01\":true}" });
		EnterSpot(SpotType.Guild);
		RunUntil(() => false, 2);	// the quest list takes no taps while it slides in
		Assert.True(TapText("Meet other adventurers", () => ShowsText("Claim reward")), Screen());
		Assert.True(TapPrefix("WinTQDCR", () => InventoryData.Inventory.GetPossessNum("consumable_StaminaPotion") == 1, 30), Screen());
		Assert.Contains("quest_TimeLine_01", PlayerMng.GetInstance().MyPlayer.ClearedQuests["questchain_TimeLine"]);
	}

	[Fact]
	public void ChurchChangesJob()
	{
		RegisterPlayer();
		EnterSpot(SpotType.Church);
		Assert.True(TapText("Mage Lv.1", () => ShowsText("Change your job to Mage?")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Mage Lv.1 1000 G"), 30), Screen());
		Assert.True(RunUntil(() => ShowsText("Became a Mage.")), Screen());
		Assert.Equal(PlayerJob.Mage, PlayerMng.GetInstance().MyPlayer.Job);
	}

	static int ServerGold(string id) => Post("player/getinventory", new() { ["id"] = id }).GetProperty("inventory").GetProperty("gold").GetInt32();

	[Fact]
	public void BankPurchaseLeftUnpaidKeepsTheGold()
	{
		string id = RegisterPlayer();
		EnterSpot(SpotType.Bank);
		Assert.True(TapText("gold_100", () => ShowsText("Buy gold_100?")), Screen());
		Assert.True(TapChoice("Yes", () => !ShowsText("Buy gold_100?") && ShowsText("Choose a gold pack.")), Screen());
		Assert.True(ShowsText("Lv.1 1000 G"), Screen());
		// Both the client and the server still hold the starting 1000 G.
		Assert.Equal((1000, 1000), (InventoryData.Inventory.Gold, ServerGold(id)));
	}

	[Fact]
	public void BankPurchasePaidInTheStoreIsRefusedByTheServerAndKeptForARetry()
	{
		string id = RegisterPlayer();
		EnterSpot(SpotType.Bank);
		// This is a static switch; finally resets it so that store purchases fail again in other
		// tests.
		AndroidInAppPurchaseManager.TestPurchaseSucceeds = true;
		try
		{
			Assert.True(TapText("gold_100", () => ShowsText("Buy gold_100?")), Screen());
			// The store pays; the client sends the receipt to the server, which cannot verify it.
			Assert.True(TapChoice("Yes", () => ShowsText("The purchase could not be verified."), 30), Screen());
		}
		finally { AndroidInAppPurchaseManager.TestPurchaseSucceeds = false; }
		Assert.Equal((1000, 1000), (InventoryData.Inventory.Gold, ServerGold(id)));
		// Not consumed: the purchase stays with the store, to be sent again at the next launch.
		Assert.Equal(new[] { "gold_100" }, AndroidInAppPurchaseManager.instance.inventory.purchases.Select(p => p.SKU));
	}

	[Fact]
	public void BazaarListsAnItem()
	{
		string id = RegisterPlayer();
		Buy(id, "{\"ingredient_Herb\":3}");
		EnterSpot(SpotType.Bazaar);
		// "TopMenu" leaving the state text marks that the sell screen has been entered; its offer
		// list loads after that.
		Assert.True(TapText("Sell", () => !Screen().Contains("TopMenu")) && RunUntil(() => ShowsText("Your offers.")), Screen());
		Assert.True(TapText("New offer", () => ShowsText("Choose an item to offer.")), Screen());
		Assert.True(TapText("Weapons", () => ShowsText("▲ Weapons")), Screen());
		Assert.True(TapText("Protectors", () => ShowsText("▲ Protectors")), Screen());
		Assert.True(TapText("Herb", () => ShowsText("Set the quantity and price.")), Screen());
		// Quantity, price and comment are each entered through the keyboard.
		Assert.True(Enter("WinSOPQua", "2") && Enter("WinSOPPri", "20") && Enter("WinSOPCom", "fresh"), Screen());
		Assert.True(TapUntil("WinSSMDec", () => ShowsText("Offer Herb x2 at the exchange?")), Screen());
		Assert.True(TapChoice("Yes", () => ShowsText("Your offers."), 30) && RunUntil(() => BazaarData.Bazaar.MyOfferingEquipmentItems.Count == 1), Screen());
		var mine = BazaarData.Bazaar.MyOfferingEquipmentItems.Values.Single();
		Assert.Equal(("ingredient_Herb", 2), (mine.EquipmentID, mine.Quantity));
		// Three herbs were bought and two offered, so one is left.
		Assert.Equal(1, InventoryData.Inventory.GetPossessNum("ingredient_Herb"));
		var listed = Post("world/getexchangeitems", new() { ["id"] = id, ["townname"] = "town_Nappar" }).GetProperty("results").EnumerateObject().Single().Value;
		Assert.Equal((20, "fresh"), (listed.GetProperty("price").GetInt32(), listed.GetProperty("message").GetString()));
	}

	[Fact]
	public void BazaarBuysFromAFilteredSortedSearch()
	{
		// Listings of other tests (herbs) may stand in the same town; the consumables filter leaves them out.
		string seller = RegisterPlayer();
		Buy(seller, "{\"consumable_StaminaPotion\":1,\"consumable_HealingWater\":1,\"ingredient_Herb\":1}");
		Offer(seller, "consumable_HealingWater", 1, 15);
		Offer(seller, "consumable_StaminaPotion", 1, 30);
		Offer(seller, "ingredient_Herb", 1, 40);
		RegisterPlayer();
		EnterSpot(SpotType.Bazaar);
		// At least the seller's three offers must be listed; listings from other tests may add
		// more.
		Assert.True(TapText("Buy", () => !Screen().Contains("TopMenu")) && RunUntil(() => ShowsText("Choose an item to buy.") && Rows().Count >= 3), Screen());
		RunUntil(() => false, 2);	// a tap on the bar while the list slides in picks its top row (open point)
		Assert.True(TapPrefix("WinNFil", () => ShowsText("Set the filters.")), Screen());
		Assert.True(TapText("Consumables", () => ShowsText("Choose a filter.")), Screen());
		// The consumables filter keeps only the two potions.
		Assert.True(TapPrefix("WinNSea", () => ShowsText("Choose an item to buy.")) && RunUntil(() => Rows().Count == 2), Screen());
		Assert.DoesNotContain(Rows(), r => r.Contains("Herb"));
		Assert.True(TapPrefix("WinNSor", () => ShowsText("Choose the sort order.")), Screen());
		// The chosen sort key is private, so it is read by reflection.
		var key = typeof(ShopScene).GetField("selectBazaarSortKeyType_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Assert.True(TapText("Price", () => (BazaarSortKeyType)key.GetValue(((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetShopScene()) == BazaarSortKeyType.Price), Screen());
		// Ascending and then descending leaves the list sorted high to low: Stamina Potion (30)
		// above Healing Water (15).
		Assert.True(TapPrefix("WinNAsc", () => BazaarData.Bazaar.SortSetting.SortOrderType == BazaarSortOrderType.Ascending)
			&& TapPrefix("WinNDes", () => BazaarData.Bazaar.SortSetting.SortOrderType == BazaarSortOrderType.Descending) && TapPrefix("WinNRet", () => ShowsText("Choose an item to buy.")) && RunUntil(() => Rows().Count == 2), Screen());
		Assert.True(Rows()[0].Contains("Stamina Potion") && Rows()[1].Contains("Healing Water"), string.Join(" | ", Rows()));
		Assert.True(TapText("Stamina Potion", () => ShowsText("Buy Stamina Potion?")), Screen());
		// The bought offer leaves the list, so one row remains.
		Assert.True(TapChoice("Yes", () => ShowsText("Lv.1 968 G"), 30) && RunUntil(() => Rows().Count == 1), Screen());
		Assert.Equal(1, InventoryData.Inventory.GetPossessNum("consumable_StaminaPotion"));
	}
}
