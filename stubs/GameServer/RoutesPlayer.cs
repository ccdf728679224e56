// Stand-in for the game's server (not the real server rebuilt): session, account, login and platform routes
// (session/*, player/createplayer, login, logout, checkin, avatar, location, event flags, presents, Facebook links,
// push registration, billing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	static class RoutesPlayer
	{
		static readonly string[] Products = { "gold_100", "gold_550", "gold_1200" };
		static readonly Dictionary<string, string> starter = new Dictionary<string, string> {
			["Warrior"] = "armor_AdventurersArmor shield_WoodenShield weapon_BronzeSword", ["Mage"] = "armor_ApprenticesArmor  weapon_ApprenticesStaff",
			["Priest"] = "armor_MonksArmor  weapon_BronzeStaff", ["Thief"] = "armor_DashingCloak  weapon_BronzeKnife",
		};

		/// <summary>A setting of the server: the text of that file in its data folder, or the default.</summary>
		static string Setting(string file, string def)
		{
			var path = System.IO.Path.Combine(Program.DataDir, file);
			return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path).Trim() : def;
		}

		public static void Register()
		{
			var r = Program.Routes;
			r["session/checkconnection"] = q => {
				// version.txt: the client version let in; message.txt: a notice shown at the title (e.g. maintenance).
				bool ok = q.Str("version") == Setting("version.txt", "1.20");
				var o = new JsonObject { ["canLogin"] = ok, ["assetHashes"] = "{}", ["token"] = Session.Issue() };
				if (Setting("message.txt", "") is var msg && msg.Length > 0) o["message"] = msg;
				return o;
			};
			r["session/gettime"] = q => new JsonObject { ["time"] = Program.Now() };
			r["session/refreshtoken"] = q => { Store.Get(q.Need("id")); return new JsonObject { ["token"] = Session.Renew(q) }; };

			r["player/createplayer"] = q => {
				var np = q.Json("newPlayerRequest") as JsonObject ?? throw new ApiError("error_InsufficientPlayerData");
				string name = np["name"]?.ToString(), job = np["job"]?.ToString(), gender = np["gender"]?.ToString();
				if (string.IsNullOrWhiteSpace(name) || !Master.Jobs.Contains(job) || (gender != "Male" && gender != "Female"))
					throw new ApiError("error_InsufficientPlayerData");
				var p = Store.Create();
				p.Name = name.Trim(); p.Job = job; p.Gender = gender;
				p.DeviceId = np["deviceID"]?.ToString() ?? ""; p.FacebookId = np["facebookID"]?.ToString() ?? "";
				p.Avatar = np["avatarParts"]?.DeepClone() as JsonObject ?? new JsonObject();
				var slots = new[] { "body", "leftHand", "rightHand" };
				var ids = starter[job].Split(' ');
				for (int i = 0; i < 3; i++) {
					p.Equipped[slots[i] + "ID"] = ""; p.Equipped[slots[i] + "Key"] = "";
					if (ids[i].Length == 0 || !Master.Equipment.ContainsKey(ids[i])) continue;
					var e = p.AddItem(ids[i], 1)[0];
					p.Equipped[slots[i] + "ID"] = e.Id; p.Equipped[slots[i] + "Key"] = e.Key;
				}
				p.UpdateQuests();
				// The arrival at the first town, where the player starts (the client's player/setlocation then moves no one).
				p.AddEvent("ArriveTown", new JsonObject { ["TownName"] = p.Location });
				return new JsonObject { ["player"] = new JsonObject { ["id"] = p.Id } };
			};

			r["player/login"] = q => {
				var p = Store.Get(q.Need("id"));
				var dev = q.Str("deviceid") ?? "";
				if (p.LoggedIn && p.DeviceId.Length > 0 && p.DeviceId != dev) return new JsonObject { ["success"] = false, ["deviceID"] = p.DeviceId };
				p.DeviceId = dev; p.LoggedIn = true;
				Session.Bind(q, p);
				var day = DateTime.UtcNow.ToString("yyyy-MM-dd");
				if (p.LastLoginDay != day) { p.LastLoginDay = day; p.LoginDays++; }
				p.UpdateQuests();
				var stamina = new JsonObject();
				for (long n = 1, cum = 0; n <= 60; n++) { cum += 10 * n; stamina[cum.ToString()] = 10 * n; }
				return new JsonObject {
					["success"] = true, ["playerData"] = PlayerData(p), ["town"] = World.TownJson(p.Location),
					["a"] = World.ExpA, ["b"] = World.ExpB, ["c"] = World.ExpC, ["stamina"] = stamina, ["continueFee"] = World.ContinueFee,
				};
			};
			r["player/logout"] = q => {
				var p = Store.Get(q.Need("id"));
				if (q.Str("deviceid") == p.DeviceId) p.LoggedIn = false;
				if (q.Json("dungeon") is JsonNode log && p.Dungeon != null) p.Dungeon["log"] = log;
				return null;
			};
			r["player/checkin"] = q => {
				var p = Store.Get(q.Need("id"));
				var day = DateTime.UtcNow.ToString("yyyy-MM-dd");
				if (p.LastLoginDay != day) { p.LastLoginDay = day; p.LoginDays++; }
				p.UpdateQuests();
				return new JsonObject { ["loginDays"] = p.LoginDays, ["completedQuests"] = p.CompletedJson() };
			};
			r["player/claimstaminaexp"] = q => {
				var p = Store.Get(q.Need("id"));
				var o = new JsonObject { ["invitedPlayers"] = p.InvitedPlayers, ["invitedFloors"] = p.InvitedFloors };
				p.AddStaminaExp(p.InvitedFloors);
				p.InvitedPlayers = 0; p.InvitedFloors = 0;
				return p.StaminaFields(o);
			};

			r["player/setlocation"] = q => {
				var p = Store.Get(q.Need("id"));
				var loc = q.Need("location");
				if (!World.Towns.ContainsKey(loc)) throw new ApiError("error_UnknownType", loc);
				var o = new JsonObject();
				if (p.Location != loc) o["event"] = p.AddEvent("ArriveTown", new JsonObject { ["TownName"] = loc });
				p.Location = loc;
				return o;
			};
			r["player/setavatar"] = q => {
				var p = Store.Get(q.Need("id"));
				p.Avatar = q.Json("avatarParts") as JsonObject ?? throw new ApiError("error_MissingOtherParameter", "avatarParts");
				return null;
			};
			r["player/updateeventflags"] = q => {
				var p = Store.Get(q.Need("id"));
				var changes = q.Json("flagChanges");
				if (changes is JsonValue s && s.TryGetValue<string>(out var text)) changes = JsonNode.Parse(text);
				foreach (var kv in (changes as JsonObject)?.ToList() ?? new List<KeyValuePair<string, JsonNode>>()) p.Flags[kv.Key] = kv.Value?.DeepClone();
				if (q.Json("finishedFlags") is JsonArray fin) foreach (var f in fin) p.Flags[f.ToString()] = true;
				p.UpdateQuests();
				return new JsonObject { ["completedQuests"] = p.CompletedJson(), ["currentQuests"] = Player.Dict(p.CurrentQuests) };
			};
			// A present is claimed once; it gives 100 gold, or, when its id ends in an item id, one of that item.
			r["world/claimpresent"] = q => {
				var p = Store.Get(q.Need("id"));
				var id = q.Need("presentid");
				if (p.PresentFlags.Contains(id)) throw new ApiError("error_AlreadyClaimedPresent", id);
				var item = Master.Consumables.Keys.Concat(Master.Ingredients.Keys).FirstOrDefault(i => id.EndsWith(i));
				var o = new JsonObject();
				if (item != null) { p.AddItem(item, 1); o[item] = 1; }
				else { p.Gold += 100; o["presentGold"] = 100; }
				p.PresentFlags.Add(id);
				o["gold"] = p.Gold;
				return o;
			};

			r["player/facebooklogin"] = q => {
				var p = Store.Get(q.Need("id"));
				var fb = q.Need("facebookID");
				if (Store.Players.Values.Any(x => x != p && x.FacebookId == fb)) throw new ApiError("error_FacebookAlreadyLinkedCharacter", fb);
				if (!string.IsNullOrEmpty(p.FacebookId) && p.FacebookId != fb) throw new ApiError("error_FacebookAlreadyLinkedDevice", p.FacebookId);
				p.FacebookId = fb;
				return null;
			};
			r["player/facebooklogout"] = q => { Store.Get(q.Need("id")).FacebookId = ""; return null; };
			r["player/loginwithfbid"] = q => {
				var fb = q.Need("facebookID");
				var p = Store.Players.Values.FirstOrDefault(x => x.FacebookId == fb) ?? throw new ApiError("error_PlayerDataNotFound", fb);
				Store.Touch(p);
				p.DeviceId = q.Str("deviceID") ?? p.DeviceId;
				return new JsonObject { ["token"] = Session.Issue(), ["playerData"] = new JsonObject { ["id"] = p.Id } };
			};

			r["notifications/android/registerpush"] = q => { Store.Get(q.Need("id")).PushId = q.Need("pushid"); return null; };
			r["notifications/android/unregisterpush"] = q => { Store.Get(q.Need("id")).PushId = null; return null; };

			r["billing/getproductlist"] = q => new JsonObject { ["productList"] = new JsonArray(Products.Select(x => (JsonNode)x).ToArray()) };
			// The stand-in cannot verify a store receipt, so every purchase is refused.
			r["billing/android/consumepurchase"] = q => { Store.Get(q.Need("id")); throw new ApiError("error_InvalidReceipt"); };
			r["billing/android/processpurchase"] = q => { Store.Get(q.Need("id")); throw new ApiError("error_InvalidReceipt"); };
		}

		/// <summary>player/login's playerData (TitleScene.ParseLoginResponse).</summary>
		static JsonObject PlayerData(Player p)
		{
			var friends = new JsonObject();
			foreach (var k in p.Together.Keys) friends[k] = p.FriendshipWith(k);
			var o = new JsonObject {
				["avatarParts"] = p.Avatar.DeepClone(), ["name"] = p.Name, ["job"] = p.Job, ["gender"] = p.Gender,
				["levels"] = p.LevelsJson(), ["experience"] = p.ExpJson(), ["expToNextLevel"] = p.ExpToNextJson(), ["totalExperience"] = p.TotalExpJson(),
				["inventory"] = p.InventoryJson(), ["eventFlags"] = p.Flags.DeepClone(), ["currentLocation"] = p.Location,
				["dungeonClears"] = Player.Dict(p.DungeonClears), ["highestFloors"] = Player.Dict(p.HighestFloors),
				["followingListMax"] = p.FollowSlots, ["exchangeSlots"] = p.ExchangeSlots,
				["presentFlags"] = new JsonArray(p.PresentFlags.Select(x => (JsonNode)x).ToArray()), ["friendshipLevels"] = friends,
				["clearedQuests"] = p.ClearedJson(), ["currentQuests"] = Player.Dict(p.CurrentQuests), ["completedQuests"] = p.CompletedJson(),
				["loginDays"] = p.LoginDays, ["defeatedEnemies"] = Player.Dict(p.DefeatedEnemies), ["defeatedEnemyPartySizes"] = Player.Dict(p.PartySizes),
				["synthesisCount"] = Player.Dict(p.SynthesisCount), ["exchangeOffers"] = p.ExchangeOffers, ["exchangePurchases"] = p.ExchangePurchases,
				["goldEarnedAtExchange"] = p.GoldEarned, ["goldSpentAtExchange"] = p.GoldSpent,
			};
			if (p.BestFriend != null) o["bestFriend"] = p.BestFriend;
			if (p.Dungeon != null) {
				var d = (JsonObject)p.Dungeon.DeepClone(); d.Remove("log");
				o["currentDungeon"] = d;
				if (p.DungeonProgress != null) o["dungeonProgress"] = p.DungeonProgress.ToJsonString();
			}
			return p.StaminaFields(o);
		}
	}
}
