// Stand-in for the game's server (not the real server rebuilt): dungeons, town travel and stamina
// (world/getdungeoninstance, gettowntravelinstance, player/getcurrentdungeon, savedungeonprogress, exitfloor,
// exitdungeon, continuedungeon, recoverstamina, addinventoryslots).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	static class RoutesDungeon
	{
		static int Power(JsonObject m)
		{
			var bp = Master.Power(m, "BasePower");
			return Master.I(bp, "Hp") + Master.I(bp, "Attack") + Master.I(bp, "Defense") + Master.I(bp, "Magic") + Master.I(bp, "Agility") + Master.I(m, "Experience");
		}

		static string RollDrop(JsonObject m)
		{
			double r = Store.Roll(), rare = Master.D(m, "RareDropRate"), common = Master.D(m, "DropRate");
			return r < rare ? "Rare" : r < rare + common ? "Normal" : "None";
		}

		static JsonObject Opponent(string id, bool boss = false)
		{
			var m = Master.Monsters[id];
			var o = new JsonObject { ["id"] = id, ["drop"] = RollDrop(m), ["steal"] = RollDrop(m) };
			if (boss) o["boss"] = true;
			return o;
		}

		/// <summary>Floors of battles of opponents, picked from the monsters in a band that grows with the dungeon's rank.</summary>
		static JsonObject Instance(Player p, string id, int spent)
		{
			if (!World.Dungeon(id, out int rank, out int floors, out float floorTime)) throw new ApiError("error_NoDungeonData", id);
			var mons = Master.Monsters.OrderBy(kv => Power(kv.Value)).ThenBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key).ToList();
			if (mons.Count == 0) throw new ApiError("error_NoDungeonData", id);
			int n = mons.Count, lo = Math.Min(n - 1, rank * n / 16), hi = Math.Min(n - 1, lo + Math.Max(2, n / 8));
			var band = mons.GetRange(lo, Math.Max(1, hi - lo));
			var battles = new JsonArray();
			for (int f = 1; f <= floors; f++) {
				var floor = new JsonArray();
				int count = 2 + Store.Roll(2);
				for (int b = 0; b < count; b++) {
					var opp = new JsonArray();
					bool bossFight = f == floors && b == count - 1;
					if (bossFight) opp.Add(Opponent(mons[hi], true));
					for (int k = 0, m = bossFight ? Store.Roll(3) : 1 + Store.Roll(3); k < m; k++) opp.Add(Opponent(band[Store.Roll(band.Count)]));
					floor.Add(opp);
				}
				battles.Add(floor);
			}
			return new JsonObject {
				["id"] = id, ["battles"] = battles, ["boss"] = mons[hi], ["currentFloor"] = 1, ["numFloors"] = floors,
				["floorTime"] = floorTime, ["travelTime"] = 0, ["startTime"] = Program.Now(), ["stamina"] = spent,
				["party"] = new JsonArray(p.Party.Where(x => x != p.Id).Select(x => (JsonNode)x).ToArray()),
			};
		}

		static JsonObject Start(Player p, string id, int spent, string field)
		{
			if (p.Dungeon != null) throw new ApiError("error_AlreadyInDungeon");
			var inst = Instance(p, id, spent);
			p.SpendStamina(spent);
			var ev = p.AddEvent("GoToDungeon", new JsonObject { ["DungeonName"] = id, ["PlayerName"] = p.Name });
			inst["key"] = ev["key"]?.ToString();
			p.Dungeon = inst;
			p.DungeonProgress = null;
			return p.StaminaFields(new JsonObject { [field] = inst.DeepClone(), ["event"] = ev, ["key"] = inst["key"]?.ToString() });
		}

		static Player InDungeon(Req q)
		{
			var p = Store.Get(q.Need("id"));
			if (p.Dungeon == null) throw new ApiError("error_NotInDungeon");
			return p;
		}

		/// <summary>A battle record ({type, date, parameters:{name: value}}) as a timeline event (parameters as [{type, value}]).</summary>
		static JsonObject AsEvent(JsonObject rec, string date)
		{
			var pars = new JsonArray();
			if (rec["parameters"] is JsonObject po) foreach (var kv in po) pars.Add(new JsonObject { ["type"] = kv.Key, ["value"] = kv.Value?.DeepClone() });
			else if (rec["parameters"] is JsonArray pa) pars = (JsonArray)pa.DeepClone();
			return new JsonObject { ["type"] = rec["type"]?.ToString(), ["date"] = rec["date"]?.ToString() ?? date, ["parameters"] = pars, ["subEvents"] = new JsonArray() };
		}
		static JsonObject Sub(string type, string date, JsonObject pars, JsonArray subs = null)
		{
			var e = AsEvent(new JsonObject { ["type"] = type, ["date"] = date, ["parameters"] = pars }, date);
			if (subs != null) e["subEvents"] = subs;
			return e;
		}

		/// <summary>A battle record as the timeline shows it, with the names its text takes that the record holds as ids: a
		/// player actor's PlayerName, a steal's ItemName (the drop taken); a start status once for each status the actor starts with.</summary>
		static IEnumerable<JsonObject> Shown(JsonObject rec, string date, Dictionary<int, string> got)
		{
			var e = AsEvent(rec, date);
			var pars = e["parameters"].AsArray();
			var rp = rec["parameters"] as JsonObject;
			// The name goes first: the client fills {PlayerName} from the first parameter that names it (an ActorId only from the players it has loaded).
			if (Store.Find(rp?["ActorId"]?.ToString()) is Player actor) pars.Insert(0, new JsonObject { ["type"] = "PlayerName", ["value"] = actor.Name });
			if (e["type"]?.ToString() == "Steal" && got.TryGetValue(Master.I(rp, "EnemyIndex"), out var item)) pars.Add(new JsonObject { ["type"] = "ItemName", ["value"] = item });
			if (e["type"]?.ToString() != "BattleStartStatus") return new[] { e };
			return (rp?["StatusList"] as JsonArray ?? new JsonArray()).Select(x => {
				var c = (JsonObject)e.DeepClone();
				c["parameters"].AsArray().Add(new JsonObject { ["type"] = "StatusName", ["value"] = x?.ToString() });
				return c;
			});
		}

		static bool Flag(JsonObject rec, string name) => string.Equals(rec["parameters"]?[name]?.ToString(), "true", StringComparison.OrdinalIgnoreCase);

		static IEnumerable<JsonObject> Records(JsonNode battle) =>
			(battle as JsonArray ?? new JsonArray()).OfType<JsonArray>().SelectMany(turn => turn.OfType<JsonObject>());

		public static void Register()
		{
			var r = Program.Routes;
			r["world/getdungeoninstance"] = q => {
				var p = Store.Get(q.Need("id"));
				return Start(p, q.Need("dungeonid"), q.Int("stamina"), "dungeon");
			};
			r["world/gettowntravelinstance"] = q => {
				var p = Store.Get(q.Need("id"));
				string src = q.Str("source") ?? p.Location, dst = q.Need("dest");
				if (src != p.Location || !World.TravelExists(src, dst)) throw new ApiError("error_NoDungeonData", dst);
				return Start(p, World.TravelId(src, dst), 0, "travel");
			};
			r["player/getcurrentdungeon"] = q => {
				var d = (JsonObject)InDungeon(q).Dungeon.DeepClone();
				d.Remove("log");
				return new JsonObject { ["dungeon"] = d };
			};
			r["player/savedungeonprogress"] = q => {
				var p = Store.Get(q.Need("id"));
				if (p.Dungeon != null && q.Json("dungeon") is JsonNode progress) p.DungeonProgress = progress;
				return null;
			};
			r["player/exitfloor"] = q => {
				var p = InDungeon(q);
				int floor = q.Int("floorNum"), floors = (int)p.Dungeon["numFloors"];
				if (floor < 1 || floor > floors) throw new ApiError("error_MissingOtherParameter", "floorNum");
				p.Dungeon["currentFloor"] = Math.Min(floors, Math.Max((int)p.Dungeon["currentFloor"], floor + 1));
				var id = p.Dungeon["id"].ToString();
				p.HighestFloors[id] = Math.Max(p.HighestFloors.TryGetValue(id, out var h) ? h : 0, floor);
				return new JsonObject { ["event"] = p.AddEvent("NextFloor", new JsonObject { ["DungeonName"] = id, ["Num"] = floor }) };
			};
			r["player/exitdungeon"] = q => {
				var p = InDungeon(q);
				var d = p.Dungeon;
				string id = d["id"].ToString();
				var plan = d["battles"].AsArray();
				var log = q.Json("log") as JsonArray ?? d["log"] as JsonArray ?? new JsonArray();
				int exp = 0, floorsDone = 0, partySize = 1 + d["party"].AsArray().Count;
				bool lost = false, lastWon = false;
				var items = new Dictionary<string, int>();
				string date = d["startTime"].ToString();
				var sub = new JsonArray(d["party"].AsArray().Select(x => Store.Find(x.ToString())).Where(x => x != null)
					.Select(x => (JsonNode)Sub("PartyMemberJoin", date, new JsonObject { ["PlayerId"] = x.Id, ["PlayerName"] = x.Name })).ToArray());
				for (int f = 0; f < log.Count && f < plan.Count; f++) {
					sub.Add(Sub("NextFloor", date, new JsonObject { ["Num"] = f + 1 }));
					var floorLog = log[f] as JsonArray ?? new JsonArray();
					var floorPlan = plan[f].AsArray();
					bool floorWon = floorLog.Count > 0;
					for (int b = 0; b < floorLog.Count && b < floorPlan.Count; b++) {
						var recs = Records(floorLog[b]).ToList();
						bool won = recs.Any(x => x["type"]?.ToString() == "EndBattleWin");
						if (recs.Any(x => x["type"]?.ToString() == "EndBattleLose")) lost = true;
						floorWon &= won;
						lastWon = won;
						var opps = floorPlan[b].AsArray().OfType<JsonObject>().ToList();
						// The drops taken: the client sends no collect records, but marks a defeated enemy Collected (its
						// drop, overkill or not) and records a steal; the plan says whether that drop is rare.
						var stolen = recs.Where(x => x["type"]?.ToString() == "Steal").Select(x => Master.I(x["parameters"] as JsonObject, "EnemyIndex")).ToHashSet();
						var taken = new Dictionary<int, bool>();
						foreach (var x in recs.Where(x => x["type"]?.ToString() == "EnemyDefeat" && Flag(x, "Collected"))) taken[Master.I(x["parameters"] as JsonObject, "EnemyIndex")] = Flag(x, "Overkill");
						foreach (int i in stolen) taken.TryAdd(i, false);
						var got = new Dictionary<int, string>();
						foreach (var kv in taken) {
							if (kv.Key < 0 || kv.Key >= opps.Count || !Master.Monsters.TryGetValue(opps[kv.Key]["id"]?.ToString() ?? "", out var mon)) continue;
							bool rare = opps[kv.Key][stolen.Contains(kv.Key) ? "steal" : "drop"]?.ToString() == "Rare";
							string item = Master.S(mon, (kv.Value ? "Overkill" : "Regular") + (rare ? "RareDrop" : "CommonDrop"));
							if (item != null && Master.Item(item) != null) { items[item] = (items.TryGetValue(item, out var c) ? c : 0) + 1; got[kv.Key] = item; }
						}
						sub.Add(Sub("StartBattle", date, new JsonObject { ["EnemyName"] = opps.FirstOrDefault()?["id"]?.ToString() ?? "", ["Num"] = opps.Count },
							new JsonArray(recs.SelectMany(x => Shown(x, date, got)).Select(x => (JsonNode)x).ToArray())));
						foreach (var rec in recs) {
							string type = rec["type"]?.ToString();
							// As the client counts: a monster's experience when it is knocked out, and again when a
							// collect skill finishes it off while down (the Finished flag of its defeat record).
							if (type != "EnemyDefeat" || rec["parameters"]?["ActorId"]?.ToString() is not string mid) continue;
							bool finished = Flag(rec, "Finished");
							exp += Master.I(Master.Monsters.TryGetValue(mid, out var m) ? m : null, "Experience") * (finished ? 2 : 1);
							p.DefeatedEnemies[mid] = (p.DefeatedEnemies.TryGetValue(mid, out var k) ? k : 0) + 1;
							p.PartySizes[mid] = Math.Min(p.PartySizes.TryGetValue(mid, out var s) ? s : partySize, partySize);
						}
					}
					if (floorWon && !lost) floorsDone = f + 1;
				}
				bool clear = !lost && lastWon && floorsDone == plan.Count;
				int before = p.Level();
				p.AddExp(p.Job, exp);
				foreach (var kv in items) p.AddItem(kv.Key, kv.Value);
				// The consumables picked for the run are used up, as the client counts them off after this answer.
				foreach (var used in p.Selected.Where(x => p.Possess(x) > 0)) p.RemoveItem(used, 1);
				p.Selected.Clear();
				p.HighestFloors[id] = Math.Max(p.HighestFloors.TryGetValue(id, out var h) ? h : 0, floorsDone);
				if (clear) p.DungeonClears[id] = (p.DungeonClears.TryGetValue(id, out var cl) ? cl : 0) + 1;
				p.AddStaminaExp(floorsDone);
				var friends = new JsonObject();
				foreach (var mate in d["party"].AsArray().Select(x => Store.Find(x.ToString())).Where(x => x != null)) {
					p.Together[mate.Id] = (p.Together.TryGetValue(mate.Id, out var t) ? t : 0) + 1;
					friends[mate.Id] = p.FriendshipWith(mate.Id);
					mate.InvitedPlayers++; mate.InvitedFloors += floorsDone;
					Store.Touch(mate);
				}
				if (p.Together.Count > 0) p.BestFriend = p.Together.OrderByDescending(kv => kv.Value).First().Key;
				var events = new JsonArray();
				var key = d["key"]?.ToString();
				var start = p.Timeline.FirstOrDefault(e => e["key"]?.ToString() == key);
				if (start != null) start["subEvents"] = sub;
				events.Add(p.AddEvent("DungeonResult", new JsonObject { ["DungeonName"] = id, ["Num"] = floorsDone, ["Finished"] = clear }));
				if (exp > 0) events.Add(p.AddEvent("GetExp", new JsonObject { ["JobName"] = p.Job, ["Num"] = exp }));
				if (p.Level() > before) events.Add(p.AddEvent("LevelUp", new JsonObject { ["JobName"] = p.Job, ["Num"] = p.Level() }));
				p.Dungeon = null;
				p.DungeonProgress = null;
				var o = new JsonObject {
					["level"] = p.Level(), ["experience"] = p.Exp.TryGetValue(p.Job, out var e2) ? e2 : 0, ["expToNextLevel"] = p.ExpToNext(p.Job),
					["totalExperience"] = p.TotalExp.TryGetValue(p.Job, out var te) ? te : 0, ["clear"] = clear, ["highestFloor"] = p.HighestFloors[id],
					["defeatedEnemies"] = Player.Dict(p.DefeatedEnemies), ["defeatedEnemyPartySizes"] = Player.Dict(p.PartySizes),
					["friendshipLevels"] = friends, ["items"] = Player.Dict(items), ["events"] = events, ["completedQuests"] = p.CompletedJson(),
				};
				if (p.BestFriend != null) { o["bestFriend"] = p.BestFriend; o["bestFriendLevel"] = p.FriendshipWith(p.BestFriend); }
				return p.StaminaFields(o);
			};
			r["player/continuedungeon"] = q => {
				var p = InDungeon(q);
				p.SpendGold(World.ContinueFee);
				p.Dungeon["continues"] = (int?)p.Dungeon["continues"] + 1 ?? 1;
				return new JsonObject { ["gold"] = p.Gold };
			};
			r["player/recoverstamina"] = q => {
				var p = Store.Get(q.Need("id"));
				if (p.CurrentStamina() >= p.MaxStamina) throw new ApiError("error_UnknownError", "stamina");
				p.SpendGold(50);
				p.SetStamina(p.MaxStamina);
				return p.StaminaFields(new JsonObject { ["gold"] = p.Gold });
			};
			r["player/addinventoryslots"] = q => {
				var p = Store.Get(q.Need("id"));
				int n = Math.Max(1, q.Int("numslots", 5));
				p.SpendGold(20 * n);	// 100 gold for the 5 slots the client offers
				p.Slots += n;
				return new JsonObject { ["gold"] = p.Gold, ["size"] = p.Slots };
			};
		}
	}
}
