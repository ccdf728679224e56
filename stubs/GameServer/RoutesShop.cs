// Stand-in for the game's server (not the real server rebuilt): shops, crafting, the bazaar, the guild and the church
// (world/getshop, player/additems, removeitems, synthesizeitems, getsynthesisresult, getfusionpreview,
// reducesynthesistime, world/*exchange*, player/addexchangeslots, claimquestreward, changejob, setequippeditems, getinventory).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	static class RoutesShop
	{
		static readonly string[] SynthTypes = { "Alchemy", "Synthesis", "Strengthen", "Downgrade", "Fusion", "Drop" };

		static Dictionary<string, int> Counts(JsonNode n)
		{
			var d = new Dictionary<string, int>();
			foreach (var kv in n as JsonObject ?? new JsonObject()) d[kv.Key] = int.TryParse(kv.Value?.ToString(), out var i) ? i : 0;
			return d;
		}
		static Dictionary<string, string> Keys(JsonNode n) =>
			(n as JsonObject ?? new JsonObject()).ToDictionary(kv => kv.Key, kv => kv.Value?.ToString() ?? "");

		static JsonObject EquipState(Equip e) => new JsonObject {
			["id"] = e.Id, ["key"] = e.Key, ["level"] = e.Level, ["downgradeCount"] = e.DowngradeCount, ["element"] = e.Element,
			["skills"] = e.Skills == null ? null : new JsonArray(e.Skills.Select(x => (JsonNode)x).ToArray()),
		};
		static Equip EquipFrom(JsonNode j) => new Equip {
			Id = j["id"]?.ToString(), Key = j["key"]?.ToString(), Level = (int?)j["level"] ?? 1, DowngradeCount = (int?)j["downgradeCount"] ?? 0,
			Element = j["element"]?.ToString(), Skills = (j["skills"] as JsonArray)?.Select(x => x.ToString()).ToList(),
		};
		static Equip Owned(Player p, string id, string key) =>
			!string.IsNullOrEmpty(key) && p.Equipment.TryGetValue(key, out var e) && (string.IsNullOrEmpty(id) || e.Id == id) ? e : throw new ApiError("error_EquipmentNotOwned", id);
		/// <summary>Stores the equipped set the client sends ({bodyID, bodyKey, leftHandID, ...}); each piece must be owned.</summary>
		static void SetEquipped(Player p, JsonNode n)
		{
			var eq = Keys(n);
			foreach (var s in new[] { "body", "leftHand", "rightHand" }) {
				string id = eq.GetValueOrDefault(s + "ID", ""), key = eq.GetValueOrDefault(s + "Key", "");
				if (key.Length > 0) Owned(p, id, key);
			}
			foreach (var kv in eq) p.Equipped[kv.Key] = kv.Value;
		}
		static int EquipPrice(Equip e) => (int)e.ToJson()["price"];
		static int EquipRarity(Equip e) => (int)e.ToJson()["rarity"];
		static string Category(string id) => id.Split('_')[0];

		/// <summary>The fused piece: the first item's kind at the higher level, with the skills of both (at most 3).</summary>
		static Equip Fuse(Equip a, Equip b, string key)
		{
			string ea = a.Element ?? Master.E(Master.Equipment.GetValueOrDefault(a.Id), "Essence", "Essence");
			string eb = b.Element ?? Master.E(Master.Equipment.GetValueOrDefault(b.Id), "Essence", "Essence");
			var skills = (a.Skills ?? Master.L(Master.Equipment.GetValueOrDefault(a.Id), "Skills"))
				.Concat(b.Skills ?? Master.L(Master.Equipment.GetValueOrDefault(b.Id), "Skills")).Distinct().Take(3).ToList();
			return new Equip { Id = a.Id, Key = key, Level = Math.Max(a.Level, b.Level), Element = ea == "None" ? eb : ea, Skills = skills };
		}

		internal static JsonObject Public(JsonObject slot)
		{
			var c = (JsonObject)slot.DeepClone();
			c["equipment"] = new JsonArray(slot["equipment"].AsArray().Select(x => (JsonNode)EquipFrom(x).ToJson()).ToArray());
			return c;
		}

		// ---- bazaar listings: stored with the seller, town and the item; shown as EquipmentData.ParseEquipment(.., true) reads them ----
		static JsonObject View(string key, JsonObject l)
		{
			var itemId = l["itemId"].ToString();
			var o = l["equip"] != null ? EquipFrom(l["equip"]).ToJson() : new JsonObject { ["rarity"] = Master.I(Master.Item(itemId), "Rarity") };
			o.Remove("id"); o.Remove("key"); o.Remove("type");
			bool sold = (bool?)l["sold"] ?? false;
			var offered = Program.ParseTime(l["offeredDate"].ToString());
			o["itemId"] = itemId; o["equipmentKey"] = l["equip"]?["key"]?.ToString() ?? "";
			if (l["equip"] != null) o["equipmentType"] = Master.E(Master.Equipment.GetValueOrDefault(itemId), "Type", "Type");
			o["fee"] = 0.05; o["forSale"] = !sold; o["expired"] = !sold && offered.AddDays(7) < DateTime.UtcNow;
			o["offeredDate"] = l["offeredDate"].ToString(); o["quantity"] = (int)l["quantity"]; o["sellerId"] = l["sellerId"].ToString();
			o["message"] = l["message"]?.ToString() ?? ""; o["price"] = (int)l["price"];
			o["daysLeft"] = Math.Max(0, (int)Math.Ceiling((offered.AddDays(7) - DateTime.UtcNow).TotalDays));
			return o;
		}
		static JsonObject Trade(Player p, JsonObject ev) => new JsonObject {
			["inventory"] = p.InventoryJson(), ["event"] = ev, ["completedQuests"] = p.CompletedJson(),
			["exchangeOffers"] = p.ExchangeOffers, ["exchangePurchases"] = p.ExchangePurchases,
			["goldEarnedAtExchange"] = p.GoldEarned, ["goldSpentAtExchange"] = p.GoldSpent,
		};
		static bool Matches(JsonObject view, JsonObject query)
		{
			var id = view["itemId"].ToString();
			var type = query["type"]?.ToString();
			if (type == "Equipment" && !Master.Equipment.ContainsKey(id)) return false;
			if (type == "Consumable" && !Master.Consumables.ContainsKey(id)) return false;
			if (type == "Ingredient" && !Master.Ingredients.ContainsKey(id)) return false;
			bool In(string field, string listKey) => !(query[listKey] is JsonArray a) || a.Count == 0 || a.Any(x => x?.ToString() == view[field]?.ToString());
			if (!In("equipmentType", "equipmentTypes") || !In("element", "elements")) return false;
			if (query["skills"] is JsonArray sk && sk.Count > 0 && !(view["skills"] is JsonArray vs && vs.Any(s => sk.Any(x => x?.ToString() == s?.ToString())))) return false;
			if (query["resistances"] is JsonArray rs && rs.Count > 0 && !(view["resistances"] is JsonArray vr && vr.Any(s => rs.Any(x => x?.ToString() == s?.ToString())))) return false;
			// Parameter categories ({"attack": {"min": n, "max": n}, ...}) and levelReqs ({"Warrior": {"min": n, "max": n}})
			// are compared with the listing's values.
			var ranges = query.Where(kv => kv.Value is JsonObject && kv.Key != "levelReqs").Select(kv => (range: kv.Value, v: view[kv.Key]))
				.Concat((query["levelReqs"] as JsonObject ?? new JsonObject()).Select(kv => (range: kv.Value, v: view["levelReqs"]?[kv.Key] ?? 0)));
			foreach (var (range, v) in ranges) {
				if (v == null || !double.TryParse(v.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)) continue;
				if (range["min"] != null && x < (double)range["min"]) return false;
				if (range["max"] != null && x > (double)range["max"]) return false;
			}
			return true;
		}

		public static void Register()
		{
			var r = Program.Routes;
			r["world/getshop"] = q => { Store.Get(q.Need("id")); return new JsonObject { ["shop"] = World.ShopJson(q.Need("shopid")) }; };
			r["player/getinventory"] = q => new JsonObject { ["inventory"] = Store.Get(q.Need("id")).InventoryJson() };

			// Buying at a goods shop: the shop must stock the item; price × quantity × markup is paid.
			r["player/additems"] = q => {
				var p = Store.Get(q.Need("id"));
				var shopId = q.Str("shopid") ?? throw new ApiError("error_MissingOtherParameter", "shopid");
				var shop = World.ShopJson(shopId);
				var stock = new[] { "consumables", "equipment", "ingredients" }.SelectMany(k => shop[k].AsArray().Select(x => x.ToString())).ToHashSet();
				var items = Counts(q.Json("items"));
				int cost = 0, newSlots = 0;
				foreach (var kv in items) {
					if (!stock.Contains(kv.Key)) throw new ApiError("error_NotForSale", kv.Key);
					if (kv.Value <= 0) throw new ApiError("error_ItemQuantityBelowZero", kv.Key);
					cost += Math.Max(1, (int)(Master.Price(kv.Key) * kv.Value * (double)shop["markup"]));
					newSlots += Master.Equipment.ContainsKey(kv.Key) ? kv.Value : p.Possess(kv.Key) > 0 ? 0 : 1;
				}
				if (p.UsedSlots() + newSlots > p.Slots) throw new ApiError("error_MaxInventorySizeExceeded", p.Slots);
				p.SpendGold(cost);
				JsonObject ev = null;
				foreach (var kv in items) {
					p.AddItem(kv.Key, kv.Value);
					ev = p.AddEvent("BuyItem", new JsonObject { ["ItemName"] = kv.Key, ["Num"] = kv.Value, ["ShopName"] = shopId });
				}
				return new JsonObject { ["event"] = ev, ["gold"] = p.Gold, ["completedQuests"] = p.CompletedJson() };
			};
			// Selling (with a shop id: half the price is paid) or discarding (without one).
			r["player/removeitems"] = q => {
				var p = Store.Get(q.Need("id"));
				var shopId = q.Str("shopid");
				var items = Counts(q.Json("items"));
				var equips = Keys(q.Json("equipment"));
				foreach (var kv in items) if (kv.Value <= 0 || p.Possess(kv.Key) < kv.Value || Master.Equipment.ContainsKey(kv.Key)) throw new ApiError("error_ItemNotFound", kv.Key);
				var pieces = equips.Select(kv => Owned(p, kv.Key, kv.Value)).ToList();
				int gain = 0;
				JsonObject ev = null;
				foreach (var kv in items) {
					gain += Math.Max(1, Master.Price(kv.Key) * kv.Value / 2);
					p.RemoveItem(kv.Key, kv.Value);
					if (shopId != null) ev = p.AddEvent("SellItem", new JsonObject { ["ItemName"] = kv.Key, ["Num"] = kv.Value, ["ShopName"] = shopId });
				}
				foreach (var e in pieces) {
					gain += Math.Max(1, EquipPrice(e) / 2);
					p.TakeEquip(e.Id, e.Key);
					if (shopId != null) ev = p.AddEvent("SellItem", new JsonObject { ["ItemName"] = e.Id, ["Num"] = 1, ["ShopName"] = shopId });
				}
				if (shopId != null) p.Gold += gain;
				return new JsonObject { ["event"] = ev, ["gold"] = p.Gold, ["completedQuests"] = p.CompletedJson() };
			};

			r["player/synthesizeitems"] = q => {
				var p = Store.Get(q.Need("id"));
				string slot = q.Need("slotid"), type = q.Need("type"), itemId = q.Str("itemid") ?? "";
				if (!SynthTypes.Contains(type)) throw new ApiError("error_UnknownType", type);
				if (p.Synthesis.ContainsKey(slot)) throw new ApiError("error_SlotInUse", slot);
				int qty = Math.Max(1, q.Int("quantity", 1)), fee, minutes;
				var need = new Dictionary<string, int>();
				var taken = new List<Equip>();
				var results = new List<Equip>();
				void Recipe(IEnumerable<string> ids, int times) { foreach (var i in ids) need[i] = (need.TryGetValue(i, out var n) ? n : 0) + times; }
				switch (type) {
				case "Alchemy": case "Synthesis": {
					var m = Master.Item(itemId) ?? throw new ApiError("error_ItemNotFound", itemId);
					if (type == "Synthesis") qty = 1;
					if (Master.L(m, "Recipe").Count == 0) throw new ApiError("error_UnknownType", itemId);
					Recipe(Master.L(m, "Recipe"), qty);
					fee = Math.Max(1, Master.Price(itemId) * qty);
					// As the client shows: equipment takes rarity × quantity hours, other items rarity × 10 min × quantity.
					minutes = (Master.Equipment.ContainsKey(itemId) ? 60 : 10) * Master.Rarity(itemId) * qty;
					if (Master.Equipment.ContainsKey(itemId)) for (int i = 0; i < qty; i++) results.Add(new Equip { Id = itemId, Key = p.NewKey() });
					break;
				}
				case "Strengthen": {
					var e = Owned(p, itemId, q.Str("key"));
					int max = Math.Max(1, Master.I(Master.Equipment.GetValueOrDefault(e.Id), "MaxLevel"));
					if (e.Level >= max) throw new ApiError("error_CannotStrengthenItem", e.Id);
					qty = Math.Min(qty, max - e.Level);
					Recipe(Master.L(Master.Equipment.GetValueOrDefault(e.Id), "LevelUpRecipe"), qty);
					fee = Math.Max(1, (int)(EquipPrice(e) * qty * 0.1));
					minutes = 60 * qty;
					taken.Add(e);
					results.Add(new Equip { Id = e.Id, Key = e.Key, Level = e.Level + qty, DowngradeCount = e.DowngradeCount, Element = e.Element, Skills = e.Skills });
					break;
				}
				case "Downgrade": {
					var e = Owned(p, itemId, q.Str("key"));
					// As the client offers it: rarity 2 or more, for an hour; the piece comes back a rarity lower.
					if (EquipRarity(e) <= 1) throw new ApiError("error_CannotDowngradeItem", e.Id);
					qty = 1;
					fee = Math.Max(1, EquipPrice(e) / 2);
					minutes = 60;
					taken.Add(e);
					results.Add(new Equip { Id = e.Id, Key = e.Key, Level = e.Level, DowngradeCount = e.DowngradeCount + 1, Element = e.Element, Skills = e.Skills });
					break;
				}
				case "Fusion": {
					var a = Owned(p, q.Str("itemid1"), q.Str("key1"));
					var b = Owned(p, q.Str("itemid2"), q.Str("key2"));
					if (a == b || Category(a.Id) != Category(b.Id)) throw new ApiError("error_IncompatibleFusionTypes", a.Id, b.Id);
					int rarity = EquipRarity(a) + EquipRarity(b);
					if (rarity > 10) throw new ApiError("error_RarityTooHigh", a.Id, b.Id);
					// As the client asks: the Philosopher's Stone of the summed rarity, both prices, an hour per rarity.
					Recipe(new[] { "ingredient_PhilosStone_" + rarity }, 1);
					qty = 1;
					fee = Math.Max(1, EquipPrice(a) + EquipPrice(b));
					minutes = 60 * rarity;
					taken.Add(a); taken.Add(b);
					results.Add(Fuse(a, b, p.NewKey()));
					itemId = a.Id;
					break;
				}
				default: throw new ApiError("error_UnknownType", type);
				}
				foreach (var kv in need) if (p.Possess(kv.Key) < kv.Value) throw new ApiError("error_InsufficientIngredient", kv.Key);
				p.SpendGold(fee);
				foreach (var kv in need) p.RemoveItem(kv.Key, kv.Value);
				foreach (var e in taken) p.TakeEquip(e.Id, e.Key);
				var equipList = new JsonArray(taken.Concat(results).Skip(type == "Fusion" ? 0 : taken.Count).Select(x => (JsonNode)EquipState(x)).ToArray());
				var entry = new JsonObject {
					["type"] = type, ["shopID"] = q.Str("shopid"), ["resultID"] = itemId, ["quantity"] = qty,
					["startTime"] = Program.Now(), ["endTime"] = Program.Time(DateTime.UtcNow.AddMinutes(minutes)), ["equipment"] = equipList,
				};
				p.Synthesis[slot] = entry;
				var ev = p.AddEvent("Start" + (type == "Alchemy" ? "AlchemyItem" : type == "Synthesis" ? "SynthesizeItem" : type == "Fusion" ? "FuseItem" : type + "Item"),
					new JsonObject { ["ItemName"] = itemId, ["Num"] = qty, ["ShopName"] = q.Str("shopid") });
				var pub = Public(entry);
				return new JsonObject { ["result"] = pub, ["resultID"] = itemId, ["endTime"] = entry["endTime"].ToString(), ["gold"] = p.Gold, ["event"] = ev };
			};
			r["player/getsynthesisresult"] = q => {
				var p = Store.Get(q.Need("id"));
				var slot = q.Need("slotid");
				if (!p.Synthesis.TryGetValue(slot, out var entry)) throw new ApiError("error_NoSynthesisInSlot", slot);
				if (Program.ParseTime(entry["endTime"].ToString()) > DateTime.UtcNow) throw new ApiError("error_SynthesisNotComplete", slot);
				string type = entry["type"].ToString(), id = entry["resultID"].ToString();
				var list = entry["equipment"].AsArray();
				if (list.Count > 0) {
					foreach (var j in type == "Fusion" ? list.Skip(2) : list) { var e = EquipFrom(j); p.Equipment[e.Key] = e; }
				} else p.AddItem(id, (int)entry["quantity"]);
				p.Synthesis.Remove(slot);
				p.SynthesisCount[type] = (p.SynthesisCount.TryGetValue(type, out var n) ? n : 0) + 1;
				var ev = p.AddEvent(type + "_Claim", new JsonObject { ["ItemName"] = id, ["Num"] = (int)entry["quantity"] });
				return new JsonObject { ["event"] = ev, ["completedQuests"] = p.CompletedJson(), ["synthesisCount"] = Player.Dict(p.SynthesisCount) };
			};
			r["player/getfusionpreview"] = q => {
				var p = Store.Get(q.Need("id"));
				var a = Owned(p, q.Str("itemid1"), q.Str("key1"));
				var b = Owned(p, q.Str("itemid2"), q.Str("key2"));
				if (a == b || Category(a.Id) != Category(b.Id)) throw new ApiError("error_IncompatibleFusionTypes", a.Id, b.Id);
				return new JsonObject { ["result"] = Fuse(a, b, "").ToJson() };
			};
			r["player/reducesynthesistime"] = q => {
				var p = Store.Get(q.Need("id"));
				var slot = q.Need("slotid");
				int hours = Math.Max(1, q.Int("numhours", 1));
				if (!p.Synthesis.TryGetValue(slot, out var entry)) throw new ApiError("error_NoSynthesisInSlot", slot);
				var end = Program.ParseTime(entry["endTime"].ToString());
				if (end <= DateTime.UtcNow) throw new ApiError("error_SynthesisAlreadyComplete", slot);
				p.SpendGold(50 * hours);
				end = end.AddHours(-hours);
				entry["endTime"] = Program.Time(end < DateTime.UtcNow ? DateTime.UtcNow : end);
				return new JsonObject { ["result"] = Public(entry), ["resultID"] = entry["resultID"].ToString(), ["endTime"] = entry["endTime"].ToString(), ["gold"] = p.Gold };
			};

			r["world/searchexchange"] = q => {
				var p = Store.Get(q.Need("id"));
				var town = q.Need("townname");
				var query = q.Json("query") as JsonObject ?? new JsonObject();
				var res = new JsonObject();
				foreach (var kv in Store.Exchange.Where(kv => kv.Value["town"]?.ToString() == town && kv.Value["sellerId"]?.ToString() != p.Id)) {
					var v = View(kv.Key, kv.Value);
					if ((bool)v["forSale"] && !(bool)v["expired"] && Matches(v, query) && res.Count < 100) res[kv.Key] = v;
				}
				return new JsonObject { ["results"] = res };
			};
			r["world/getexchangeitems"] = q => {
				var p = Store.Get(q.Need("id"));
				var town = q.Need("townname");
				var res = new JsonObject();
				foreach (var kv in Store.Exchange.Where(kv => kv.Value["town"]?.ToString() == town && kv.Value["sellerId"]?.ToString() == p.Id)) res[kv.Key] = View(kv.Key, kv.Value);
				return new JsonObject { ["results"] = res };
			};
			r["world/offerexchangeitem"] = q => {
				var p = Store.Get(q.Need("id"));
				string town = q.Need("townname"), itemId = q.Need("itemid"), key = q.Str("key") ?? "";
				int qty = q.Int("quantity", 1), price = q.Int("price");
				if (price < 10 || price > 10000) throw new ApiError("error_MissingOtherParameter", "price");
				int mine = Store.Exchange.Values.Count(l => l["town"]?.ToString() == town && l["sellerId"]?.ToString() == p.Id);
				if (mine >= World.TownExchangeSlots + p.ExchangeSlots) throw new ApiError("error_SlotInUse", town);
				JsonObject equip = null;
				if (key.Length > 0) { equip = EquipState(p.TakeEquip(itemId, key)); qty = 1; }
				else { if (qty <= 0) throw new ApiError("error_ItemQuantityBelowZero", itemId); p.RemoveItem(itemId, qty); }
				Store.Exchange[p.NewKey()] = new JsonObject {
					["town"] = town, ["sellerId"] = p.Id, ["itemId"] = itemId, ["equip"] = equip, ["quantity"] = qty, ["price"] = price,
					["message"] = q.Str("message") ?? "", ["offeredDate"] = Program.Now(), ["sold"] = false,
				};
				Store.TouchExchange();
				p.ExchangeOffers++;
				return Trade(p, p.AddEvent("OfferItem", new JsonObject { ["ItemName"] = itemId, ["Num"] = qty }));
			};
			r["world/buyexchangeitem"] = q => {
				var p = Store.Get(q.Need("id"));
				var key = q.Need("key");
				if (!Store.Exchange.TryGetValue(key, out var l)) throw new ApiError("error_ItemNotFound", key);
				var v = View(key, l);
				if (!(bool)v["forSale"] || (bool)v["expired"] || v["sellerId"].ToString() == p.Id) throw new ApiError("error_NotForSale", key);
				int total = (int)l["price"] * (int)l["quantity"], charge = total + (int)Math.Ceiling(total * 0.05 - 1e-6);
				string itemId = l["itemId"].ToString();
				if (p.UsedSlots() + (l["equip"] != null || p.Possess(itemId) == 0 ? 1 : 0) > p.Slots) throw new ApiError("error_MaxInventorySizeExceeded", p.Slots);
				p.SpendGold(charge);
				if (l["equip"] != null) { var e = EquipFrom(l["equip"]); e.Key = p.NewKey(); p.Equipment[e.Key] = e; }
				else p.AddItem(itemId, (int)l["quantity"]);
				l["sold"] = true; l["buyerId"] = p.Id;
				Store.TouchExchange();
				p.ExchangePurchases++; p.GoldSpent += charge;
				if (Store.Find(l["sellerId"].ToString()) is Player seller) {
					seller.AddEvent("ItemPurchased", new JsonObject { ["ItemName"] = itemId, ["Num"] = (int)l["quantity"], ["PlayerName"] = p.Name });
					Store.Touch(seller);
				}
				var o = Trade(p, p.AddEvent("BuyItem", new JsonObject { ["ItemName"] = itemId, ["Num"] = (int)l["quantity"] }));
				o["gold"] = p.Gold;
				return o;
			};
			r["world/claimexchangeitem"] = q => {
				var p = Store.Get(q.Need("id"));
				var key = q.Need("key");
				if (!Store.Exchange.TryGetValue(key, out var l) || l["sellerId"]?.ToString() != p.Id) throw new ApiError("error_ItemNotFound", key);
				var v = View(key, l);
				string itemId = l["itemId"].ToString();
				if ((bool)v["forSale"] && !(bool)v["expired"]) throw new ApiError("error_ExchangeNotOver", key);
				if (!(bool)v["forSale"]) { int total = (int)l["price"] * (int)l["quantity"]; p.Gold += total; p.GoldEarned += total; }
				else if (l["equip"] != null) { var e = EquipFrom(l["equip"]); p.Equipment[e.Key] = e; }
				else p.AddItem(itemId, (int)l["quantity"]);
				Store.Exchange.Remove(key);
				Store.TouchExchange();
				var o = Trade(p, p.AddEvent("ClaimItem", new JsonObject { ["ItemName"] = itemId, ["Num"] = (int)l["quantity"] }));
				o["gold"] = p.Gold;
				return o;
			};
			r["player/addexchangeslots"] = q => {
				var p = Store.Get(q.Need("id"));
				int n = Math.Max(1, q.Int("numslots", 1));
				p.SpendGold(50 * n);
				p.ExchangeSlots += n;
				return new JsonObject { ["gold"] = p.Gold, ["slots"] = p.ExchangeSlots };
			};

			r["player/claimquestreward"] = q => {
				var p = Store.Get(q.Need("id"));
				string chain = q.Need("questchainid"), quest = q.Need("questid");
				if (!p.CurrentQuests.TryGetValue(chain, out var cur) || cur != quest) throw new ApiError("error_ItemNotFound", quest);
				if (!p.QuestDone(quest)) throw new ApiError("error_UnknownError", quest);
				var m = Master.Quests[quest];
				string reward = Master.S(m, "RewardItem");
				int qty = Master.I(m, "RewardQuantity");
				var o = new JsonObject();
				if (string.IsNullOrEmpty(reward) || reward.Equals("gold", StringComparison.OrdinalIgnoreCase)) p.Gold += qty;
				else if (Master.Equipment.ContainsKey(reward)) {
					var made = new JsonObject();
					foreach (var e in p.AddItem(reward, Math.Max(1, qty))) made[e.Key] = e.ToJson();
					o["newEquipment"] = made;
				} else if (Master.Item(reward) != null) { p.AddItem(reward, qty); o["item"] = reward; o["quantity"] = qty; }
				if (!p.ClearedQuests.ContainsKey(chain)) p.ClearedQuests[chain] = new List<string>();
				p.ClearedQuests[chain].Add(quest);
				p.CurrentQuests.Remove(chain);
				var next = Master.L(Master.QuestChains.GetValueOrDefault(chain), "Quests").FirstOrDefault(x => !p.ClearedQuests[chain].Contains(x));
				if (next != null) { p.CurrentQuests[chain] = next; o["nextQuest"] = next; }
				o["gold"] = p.Gold;
				o["completedQuests"] = p.CompletedJson();
				return o;
			};
			r["player/changejob"] = q => {
				var p = Store.Get(q.Need("id"));
				var job = q.Need("job");
				if (!Master.Jobs.Contains(job)) throw new ApiError("error_UnknownType", job);
				SetEquipped(p, q.Json("equipment"));
				var o = new JsonObject();
				bool changed = p.Job != job;
				p.Job = job;
				if (changed) o["event"] = p.AddEvent("ChangeJob", new JsonObject { ["JobName"] = job });
				return o;
			};
			r["player/setequippeditems"] = q => { SetEquipped(Store.Get(q.Need("id")), q.Json("equipment")); return null; };
		}
	}
}
