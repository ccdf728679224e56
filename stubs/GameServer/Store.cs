// Stand-in for the game's server (not the real server rebuilt): the players' state, kept in memory and saved as
// JSON files under the data folder (PELRANIA_SERVER_DATA, default ./server-data), plus the world tables
// (towns, dungeons, shops) that the master data does not hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>One piece of equipment owned by a player (or held in a synthesis slot or a bazaar listing).</summary>
	class Equip
	{
		public string Id, Key, Element;
		public int Level = 1, DowngradeCount;
		public List<string> Skills;

		public JsonObject ToJson()
		{
			Master.Equipment.TryGetValue(Id ?? "", out var m);
			var bp = Master.Power(m, "BasePower");
			var gp = Master.Power(m, "GrowthPower");
			int up = Level - 1, price = Master.I(m, "Price");
			JsonArray Arr(IEnumerable<string> l) => new JsonArray(l.Select(x => (JsonNode)x).ToArray());
			return new JsonObject {
				["id"] = Id, ["key"] = Key, ["type"] = Master.E(m, "Type", "Type"), ["level"] = Level,
				["maxLevel"] = Math.Max(1, Master.I(m, "MaxLevel")), ["element"] = Element ?? Master.E(m, "Essence", "Essence"),
				["rarity"] = Master.I(m, "Rarity") - DowngradeCount, ["twoHanded"] = Master.B(m, "TwoHanded"), ["price"] = price + price * up / 2,
				["downgradeCount"] = DowngradeCount, ["resourceName"] = Master.S(m, "ResourceName") ?? "",
				["hp"] = Master.I(bp, "Hp") + Master.I(gp, "Hp") * up, ["attack"] = Master.I(bp, "Attack") + Master.I(gp, "Attack") * up,
				["defense"] = Master.I(bp, "Defense") + Master.I(gp, "Defense") * up, ["magic"] = Master.I(bp, "Magic") + Master.I(gp, "Magic") * up,
				["speed"] = Master.I(bp, "Agility") + Master.I(gp, "Agility") * up,
				["hpIncrement"] = Master.I(gp, "Hp"), ["attackIncrement"] = Master.I(gp, "Attack"), ["defenseIncrement"] = Master.I(gp, "Defense"),
				["magicIncrement"] = Master.I(gp, "Magic"), ["speedIncrement"] = Master.I(gp, "Agility"),
				["levelReqs"] = Master.LevelReqs(m), ["skills"] = Arr(Skills ?? Master.L(m, "Skills")),
				["resistances"] = Arr(Master.L(m, "Resistances", "Element")), ["recipe"] = Arr(Master.L(m, "Recipe")),
				["levelUpRecipe"] = Arr(Master.L(m, "LevelUpRecipe")),
			};
		}
	}

	/// <summary>Everything the server keeps about one player.</summary>
	class Player
	{
		public string Id, Name = "", Job = "Warrior", Gender = "Male", DeviceId = "", FacebookId = "", PushId, Location = "town_Nappar", BestFriend, LastLoginDay;
		public bool LoggedIn;
		public JsonObject Avatar = new JsonObject();
		public Dictionary<string, int> Levels = new Dictionary<string, int>(), Exp = new Dictionary<string, int>();
		public Dictionary<string, long> TotalExp = new Dictionary<string, long>();
		public int Gold = 1000, Slots = 30, ExchangeSlots, FollowSlots = 20, LoginDays;
		public Dictionary<string, int> Consumables = new Dictionary<string, int>(), Ingredients = new Dictionary<string, int>();
		public Dictionary<string, Equip> Equipment = new Dictionary<string, Equip>();
		public Dictionary<string, string> Equipped = new Dictionary<string, string>();
		public JsonObject Flags = new JsonObject();
		public List<string> PresentFlags = new List<string>(), Party = new List<string>(), Selected = new List<string>(), Following = new List<string>();
		public Dictionary<string, int> Together = new Dictionary<string, int>();
		public Dictionary<string, string> CurrentQuests = new Dictionary<string, string>();
		public Dictionary<string, List<string>> ClearedQuests = new Dictionary<string, List<string>>();
		public Dictionary<string, int> DefeatedEnemies = new Dictionary<string, int>(), PartySizes = new Dictionary<string, int>(),
			SynthesisCount = new Dictionary<string, int>(), DungeonClears = new Dictionary<string, int>(), HighestFloors = new Dictionary<string, int>();
		public int ExchangeOffers, ExchangePurchases, GoldEarned, GoldSpent;
		public int MaxStamina = 60, Stamina = 60, StaminaExp, StaminaLevel = 1, InvitedPlayers, InvitedFloors;
		public long TotalStaminaExp;
		public DateTime StaminaUseTime = DateTime.UtcNow;
		public JsonObject Dungeon;
		public JsonNode DungeonProgress;
		public Dictionary<string, JsonObject> Synthesis = new Dictionary<string, JsonObject>();
		public List<JsonObject> Timeline = new List<JsonObject>(), Snapshots = new List<JsonObject>();
		public DateTime LastStamp;
		public long Seq;

		public const int StaminaSeconds = 60;	// one stamina (= one minute of dungeon time) comes back each minute

		public int Level(string job = null) => Levels.TryGetValue(job ?? Job, out var l) ? l : 1;
		public string NewKey() => Id + "_" + (++Seq);

		// ---- stamina ----
		public int CurrentStamina()
		{
			if (Stamina >= MaxStamina) return Stamina;
			int back = (int)((DateTime.UtcNow - StaminaUseTime).TotalSeconds / StaminaSeconds);
			return Math.Min(MaxStamina, Stamina + Math.Max(0, back));
		}
		public void SetStamina(int value)
		{
			int cur = CurrentStamina();
			if (cur >= MaxStamina) StaminaUseTime = DateTime.UtcNow;
			else StaminaUseTime = StaminaUseTime.AddSeconds((double)(cur - Stamina) * StaminaSeconds);
			Stamina = value;
		}
		public void SpendStamina(int n)
		{
			if (n < 0) n = 0;
			int cur = CurrentStamina();
			if (n > cur) throw new ApiError("error_UnknownError", "stamina");
			SetStamina(cur - n);
		}
		public int StaminaRequired() => 10 * StaminaLevel;
		public void AddStaminaExp(int n)
		{
			StaminaExp += n; TotalStaminaExp += n;
			while (n > 0 && StaminaExp >= StaminaRequired()) {
				StaminaExp -= StaminaRequired(); StaminaLevel++; MaxStamina += 10;
			}
		}
		public JsonObject StaminaFields(JsonObject o)
		{
			SetStamina(CurrentStamina());
			o["maxStamina"] = MaxStamina; o["stamina"] = Stamina; o["staminaUseTime"] = Program.Time(StaminaUseTime);
			o["staminaExp"] = StaminaExp; o["staminaExpToNextLevel"] = StaminaRequired(); o["totalStaminaExp"] = TotalStaminaExp;
			return o;
		}

		// ---- experience (level L needs a + b * (L - 2)^c, the coefficients sent at login) ----
		public static int Required(int level) => level < 2 ? 0 : (int)(World.ExpA + World.ExpB * Math.Pow(level - 2, World.ExpC) + 0.5);
		public void AddExp(string job, int n)
		{
			int lv = Level(job), e = (Exp.TryGetValue(job, out var x) ? x : 0) + n;
			while (lv < 99 && e >= Required(lv + 1)) { e -= Required(lv + 1); lv++; }
			Levels[job] = lv; Exp[job] = e;
			TotalExp[job] = (TotalExp.TryGetValue(job, out var t) ? t : 0) + n;
		}
		public int ExpToNext(string job) => Required(Level(job) + 1) - (Exp.TryGetValue(job, out var x) ? x : 0);
		JsonObject PerJob(Func<string, JsonNode> f) { var o = new JsonObject(); foreach (var j in Master.Jobs) o[j] = f(j); return o; }
		public JsonObject LevelsJson() => PerJob(j => Level(j));
		public JsonObject ExpJson() => PerJob(j => Exp.TryGetValue(j, out var x) ? x : 0);
		public JsonObject ExpToNextJson() => PerJob(j => ExpToNext(j));
		public JsonObject TotalExpJson() => PerJob(j => TotalExp.TryGetValue(j, out var x) ? x : 0);

		// ---- inventory ----
		public int Possess(string id) =>
			Consumables.TryGetValue(id, out var c) ? c : Ingredients.TryGetValue(id, out var g) ? g : Equipment.Values.Count(e => e.Id == id);
		public int UsedSlots() => Consumables.Count + Ingredients.Count + Equipment.Count;
		public void CheckSlots() { if (UsedSlots() > Slots) throw new ApiError("error_MaxInventorySizeExceeded", Slots); }

		/// <summary>Adds n of an item; an equipment id makes n new pieces.</summary>
		public List<Equip> AddItem(string id, int n)
		{
			var made = new List<Equip>();
			if (n <= 0) return made;
			if (Master.Equipment.ContainsKey(id)) {
				for (int i = 0; i < n; i++) { var e = new Equip { Id = id, Key = NewKey() }; Equipment[e.Key] = e; made.Add(e); }
			} else if (Master.Ingredients.ContainsKey(id)) Ingredients[id] = (Ingredients.TryGetValue(id, out var g) ? g : 0) + n;
			else if (Master.Consumables.ContainsKey(id)) Consumables[id] = (Consumables.TryGetValue(id, out var c) ? c : 0) + n;
			else throw new ApiError("error_ItemNotFound", id);
			return made;
		}
		public void RemoveItem(string id, int n)
		{
			var table = Consumables.ContainsKey(id) ? Consumables : Ingredients.ContainsKey(id) ? Ingredients : null;
			if (n < 0) throw new ApiError("error_ItemQuantityBelowZero", id);
			if (table == null || table[id] < n) throw new ApiError(Master.Ingredients.ContainsKey(id) ? "error_InsufficientIngredient" : "error_ItemNotFound", id);
			table[id] -= n;
			if (table[id] == 0) table.Remove(id);
		}
		public Equip TakeEquip(string id, string key)
		{
			if (string.IsNullOrEmpty(key)) throw new ApiError("error_NoKeySpecified", id);
			if (!Equipment.TryGetValue(key, out var e) || (!string.IsNullOrEmpty(id) && e.Id != id)) throw new ApiError("error_EquipmentNotOwned", id);
			Equipment.Remove(key);
			foreach (var slot in Equipped.Where(kv => kv.Value == key).Select(kv => kv.Key).ToList()) { Equipped[slot] = ""; Equipped[slot.Replace("Key", "ID")] = ""; }
			return e;
		}
		public void SpendGold(int n)
		{
			if (n < 0) n = 0;
			if (Gold < n) throw new ApiError("error_InsufficientGold", n);
			Gold -= n;
		}

		/// <summary>The inventory as InventoryData.SetupInventory reads it.</summary>
		public JsonObject InventoryJson()
		{
			var eq = new JsonObject();
			foreach (var e in Equipment.Values) eq[e.Key] = e.ToJson();
			var syn = new JsonObject();
			foreach (var kv in Synthesis) syn[kv.Key] = RoutesShop.Public(kv.Value);
			return new JsonObject {
				["gold"] = Gold, ["size"] = Slots, ["consumables"] = Dict(Consumables), ["ingredients"] = Dict(Ingredients),
				["equipment"] = eq, ["equipped"] = Dict(Equipped), ["synthesisResults"] = syn,
				["selectedConsumables"] = new JsonArray(Selected.Select(x => (JsonNode)x).ToArray()),
			};
		}
		public static JsonObject Dict<T>(Dictionary<string, T> d) { var o = new JsonObject(); foreach (var kv in d) o[kv.Key] = JsonValue.Create(kv.Value); return o; }

		// ---- snapshot, timeline, quests ----
		JsonObject EquipSlot(string slot) =>
			Equipped.TryGetValue(slot + "Key", out var k) && !string.IsNullOrEmpty(k) && Equipment.TryGetValue(k, out var e) ? e.ToJson() : null;
		public string FriendshipWith(string other)
		{
			int n = Together.TryGetValue(other, out var t) ? t : 0;
			return n >= 30 ? "Platinum" : n >= 15 ? "Gold" : n >= 5 ? "Silver" : n >= 1 ? "Bronze" : "None";
		}
		/// <summary>The public state of the player; a new snapshot key is made only when it changed.</summary>
		public JsonObject Snapshot()
		{
			var s = new JsonObject {
				["id"] = Id, ["name"] = Name, ["gender"] = Gender, ["job"] = Job, ["facebookID"] = FacebookId ?? "",
				["levels"] = LevelsJson(), ["experience"] = ExpJson(), ["expToNextLevel"] = ExpToNextJson(),
				["equipment"] = new JsonObject { ["body"] = EquipSlot("body"), ["leftHand"] = EquipSlot("leftHand"), ["rightHand"] = EquipSlot("rightHand") },
				["bestFriend"] = BestFriend, ["bestFriendLevel"] = BestFriend == null ? "None" : FriendshipWith(BestFriend),
				["clearedQuests"] = ClearedJson(), ["currentQuests"] = Dict(CurrentQuests), ["completedQuests"] = CompletedJson(),
			};
			var last = Snapshots.LastOrDefault();
			if (last != null) {
				var cmp = (JsonObject)last.DeepClone(); cmp.Remove("key");
				if (cmp.ToJsonString() == s.ToJsonString()) return last;
			}
			s["key"] = NewKey();
			Snapshots.Add(s);
			if (Snapshots.Count > 50) Snapshots.RemoveAt(0);
			return s;
		}
		public JsonObject ClearedJson() { var o = new JsonObject(); foreach (var kv in ClearedQuests) o[kv.Key] = new JsonArray(kv.Value.Select(x => (JsonNode)x).ToArray()); return o; }

		/// <summary>Records a timeline event (newest first) and returns it.</summary>
		public JsonObject AddEvent(string type, JsonObject parameters = null, JsonArray subEvents = null)
		{
			var pars = new JsonArray();
			foreach (var kv in parameters ?? new JsonObject()) pars.Add(new JsonObject { ["type"] = kv.Key, ["value"] = kv.Value?.DeepClone() });
			var ev = new JsonObject {
				["key"] = NewKey(), ["type"] = type, ["date"] = Program.Now(), ["snapshotKey"] = Snapshot()["key"]?.ToString(),
				["parameters"] = pars, ["subEvents"] = subEvents ?? new JsonArray(),
			};
			Timeline.Insert(0, ev);
			if (Timeline.Count > 200) Timeline.RemoveAt(Timeline.Count - 1);
			return (JsonObject)ev.DeepClone();
		}

		int Progress(JsonObject q)
		{
			string cond = Master.E(q, "Condition", "Condition"), id = Master.S(q, "ConditionId") ?? "";
			int V(Dictionary<string, int> d) => d.TryGetValue(id, out var v) ? v : 0;
			switch (cond) {
			case "LoginDays": return LoginDays;
			case "ReachLevel": return Master.Jobs.Max(j => Level(j));
			case "KillMonster": return V(DefeatedEnemies);
			case "Synthesize": return SynthesisCount.Where(kv => string.Equals(kv.Key, id, StringComparison.OrdinalIgnoreCase)).Sum(kv => kv.Value);
			case "GetItem": return Possess(id);
			case "FollowCount": return Following.Count;
			case "FriendshipLevel": {
				var order = new[] { "None", "Bronze", "Silver", "Gold", "Platinum" };
				int need = Math.Max(0, Array.FindIndex(order, x => string.Equals(x, id, StringComparison.OrdinalIgnoreCase)));
				return Together.Keys.Count(k => Array.IndexOf(order, FriendshipWith(k)) >= need);
			}
			case "EventFlag": return Flags[id] is JsonValue f && (f.TryGetValue<bool>(out var b) ? b : f.ToString() != "0" && f.ToString() != "false") ? 1 : 0;
			case "OfferExchangeItem": return ExchangeOffers;
			case "BuyExchangeItem": return ExchangePurchases;
			case "EarnExchangeGold": return GoldEarned;
			case "SpendExchangeGold": return GoldSpent;
			case "LimitedPartyChallenge": return V(PartySizes);
			}
			return 0;
		}
		public bool QuestDone(string questId) =>
			Master.Quests.TryGetValue(questId, out var q) &&
			(Master.E(q, "Condition", "Condition") == "EventFlag" ? Progress(q) > 0 : Progress(q) >= Master.I(q, "ConditionQuantity"));
		/// <summary>Starts every active quest chain whose event flag is set (or has none) and is not yet started or done.</summary>
		public void UpdateQuests()
		{
			foreach (var kv in Master.QuestChains) {
				if (!Master.B(kv.Value, "Active") || CurrentQuests.ContainsKey(kv.Key)) continue;
				var quests = Master.L(kv.Value, "Quests");
				var flag = Master.S(kv.Value, "EventFlag");
				if (!string.IsNullOrEmpty(flag) && !(Flags[flag] is JsonValue f && f.ToString() != "false" && f.ToString() != "0")) continue;
				var cleared = ClearedQuests.TryGetValue(kv.Key, out var c) ? c : new List<string>();
				var next = quests.FirstOrDefault(q => !cleared.Contains(q));
				if (next != null) CurrentQuests[kv.Key] = next;
			}
		}
		public JsonArray CompletedJson() => new JsonArray(CurrentQuests.Values.Where(QuestDone).Select(x => (JsonNode)x).ToArray());
	}

	/// <summary>Towns, dungeons, travel routes and shops: the world the client names in its own tables.</summary>
	static class World
	{
		public const double ExpA = 10, ExpB = 15, ExpC = 1.5;
		public const int ContinueFee = 100, TownExchangeSlots = 3;
		public static readonly Dictionary<string, string[]> Towns = new Dictionary<string, string[]> {
			["town_Nappar"] = new[] { "SeasideGrotto", "SouthernShoreline", "TreasureIsland", "SeabirdsRoost", "GhostShip" },
			["town_Canah"] = new[] { "SandDunes", "OasissSource", "LakesidePalace", "ThievesCave", "Pyramid" },
			["town_Darban"] = new[] { "CastleRamparts", "BackAlley", "RiversideDocks", "MerchantsMansion", "UndergroundTemple" },
		};
		public static readonly string[][] Travels = { new[] { "town_Nappar", "town_Canah" }, new[] { "town_Canah", "town_Darban" } };

		public static string Short(string town) => town.StartsWith("town_") ? town.Substring(5) : town;
		public static string TravelId(string src, string dst) => "travel_" + Short(src) + "_" + Short(dst);
		public static bool TravelExists(string src, string dst) => Travels.Any(t => (t[0] == src && t[1] == dst) || (t[1] == src && t[0] == dst));

		/// <summary>Dungeon id → (difficulty rank 0.., floors, minutes per floor); travel ids sit between their towns.</summary>
		public static bool Dungeon(string id, out int rank, out int floors, out float floorTime)
		{
			rank = 0; floors = 0; floorTime = 0;
			int t = 0;
			foreach (var town in Towns) {
				for (int i = 0; i < town.Value.Length; i++) {
					if ("dungeon_" + Short(town.Key) + "_" + town.Value[i] == id) { rank = t * 5 + i; floors = 3 + i; floorTime = 2 + i; return true; }
				}
				t++;
			}
			foreach (var tr in Travels) {
				int a = Towns.Keys.ToList().IndexOf(tr[0]), b = Towns.Keys.ToList().IndexOf(tr[1]);
				if (id == TravelId(tr[0], tr[1]) || id == TravelId(tr[1], tr[0])) { rank = Math.Max(a, b) * 5; floors = 2; floorTime = 3; return true; }
			}
			return false;
		}
		public static JsonObject TownJson(string town)
		{
			var d = new JsonObject();
			void Add(string id) { if (Dungeon(id, out _, out var f, out var ft)) d[id] = new JsonObject { ["numFloors"] = f, ["floorTime"] = ft }; }
			if (Towns.TryGetValue(town, out var list)) foreach (var n in list) Add("dungeon_" + Short(town) + "_" + n);
			foreach (var tr in Travels) {
				if (tr[0] == town) Add(TravelId(tr[0], tr[1]));
				if (tr[1] == town) Add(TravelId(tr[1], tr[0]));
			}
			var shops = new JsonArray(new[] { "ItemShop", "Alchemist", "WorkShop" }.Select(s => (JsonNode)("shop_" + s + Short(town))).ToArray());
			return new JsonObject { ["id"] = town, ["dungeons"] = d, ["shops"] = shops, ["exchangeSlots"] = TownExchangeSlots };
		}

		/// <summary>Shop stock from the master data: the goods shop sells priced items, the workshops list what they can make.</summary>
		public static JsonObject ShopJson(string shopId)
		{
			string town = Towns.Keys.FirstOrDefault(t => shopId.EndsWith(Short(t))) ?? throw new ApiError("error_UnknownType", shopId);
			int tier = Towns.Keys.ToList().IndexOf(town) + 2;	// later towns sell rarer goods
			bool goods = shopId.StartsWith("shop_ItemShop"), alchemist = shopId.StartsWith("shop_Alchemist");
			JsonArray Pick(Dictionary<string, JsonObject> t, bool needRecipe) => new JsonArray(t
				.Where(kv => Master.Rarity(kv.Key) <= tier && (needRecipe ? Master.L(kv.Value, "Recipe").Count > 0 : Master.I(kv.Value, "Price") > 0))
				.Select(kv => (JsonNode)kv.Key).ToArray());
			return new JsonObject {
				["id"] = shopId, ["markup"] = goods ? 1.0 + 0.1 * (tier - 2) : 1.0,
				["consumables"] = goods ? Pick(Master.Consumables, false) : alchemist ? Pick(Master.Consumables, true) : new JsonArray(),
				["equipment"] = goods ? Pick(Master.Equipment, false) : alchemist ? new JsonArray() : Pick(Master.Equipment, true),
				["ingredients"] = goods ? Pick(Master.Ingredients, false) : new JsonArray(),
			};
		}
	}

	/// <summary>All players and the bazaar listings, loaded at start and saved after each change.</summary>
	static class Store
	{
		public static Dictionary<string, Player> Players = new Dictionary<string, Player>();
		public static Dictionary<string, JsonObject> Exchange = new Dictionary<string, JsonObject>();
		static readonly HashSet<string> dirty = new HashSet<string>();
		static bool exchangeDirty;
		static string dir;
		static readonly JsonSerializerOptions opts = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
		static readonly Random rng = new Random();

		public static void Load(string dataDir)
		{
			dir = dataDir;
			Directory.CreateDirectory(Path.Combine(dir, "players"));
			foreach (var f in Directory.GetFiles(Path.Combine(dir, "players"), "*.json")) {
				try { var p = JsonSerializer.Deserialize<Player>(File.ReadAllText(f), opts); Players[p.Id] = p; }
				catch (Exception e) { Console.WriteLine("skipped " + f + ": " + e.Message); }
			}
			var ex = Path.Combine(dir, "exchange.json");
			if (File.Exists(ex)) Exchange = JsonSerializer.Deserialize<Dictionary<string, JsonObject>>(File.ReadAllText(ex), opts);
			Console.WriteLine(Players.Count + " players, " + Exchange.Count + " bazaar listings");
		}

		public static Player Find(string id) => id != null && Players.TryGetValue(id, out var p) ? p : null;
		public static Player Get(string id)
		{
			var p = Find(id) ?? throw new ApiError("error_PlayerDataNotFound", id);
			dirty.Add(p.Id);
			return p;
		}
		public static void Touch(Player p) => dirty.Add(p.Id);
		public static void TouchExchange() => exchangeDirty = true;
		public static int Roll(int n) { lock (rng) return rng.Next(n); }
		public static double Roll() { lock (rng) return rng.NextDouble(); }

		/// <summary>A new 16-digit id (PlayerData.IsValidID).</summary>
		public static Player Create()
		{
			string id;
			do { id = (Roll(9) + 1).ToString() + string.Concat(Enumerable.Range(0, 15).Select(_ => Roll(10).ToString())); } while (Players.ContainsKey(id));
			var p = new Player { Id = id };
			Players[id] = p;
			dirty.Add(id);
			return p;
		}

		public static void SaveDirty()
		{
			foreach (var id in dirty) {
				if (Players.TryGetValue(id, out var p)) File.WriteAllText(Path.Combine(dir, "players", id + ".json"), JsonSerializer.Serialize(p, opts));
			}
			dirty.Clear();
			if (exchangeDirty) File.WriteAllText(Path.Combine(dir, "exchange.json"), JsonSerializer.Serialize(Exchange, opts));
			exchangeDirty = false;
		}
	}
}
