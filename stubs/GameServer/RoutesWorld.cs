// Stand-in for the game's server (not the real server rebuilt): town, party, follows, snapshots, avatars and the
// timeline (world/gettown, getplayersinlocation, player/setparty, follow*, getsnapshot, getavatar, timeline/*, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	static class RoutesWorld
	{
		/// <summary>{id: {avatar, snapshot[, timeline (the latest event; sub-events only when full)]}} for the players that exist.</summary>
		public static JsonObject Players(IEnumerable<string> ids, bool withTimeline = false, bool full = true)
		{
			var o = new JsonObject();
			foreach (var id in ids.Distinct()) {
				var p = Store.Find(id);
				if (p == null) continue;
				var e = new JsonObject { ["avatar"] = p.Avatar.DeepClone(), ["snapshot"] = p.Snapshot().DeepClone() };
				if (withTimeline) e["timeline"] = new JsonArray(p.Timeline.Take(1).Select(x => (JsonNode)Strip(x, full)).ToArray());
				o[id] = e;
				Store.Touch(p);
			}
			return o;
		}

		static List<string> Ids(JsonNode n) =>
			n is JsonArray a ? a.Where(x => x != null).Select(x => x.ToString()).ToList() : n == null ? new List<string>() : new List<string> { n.ToString() };

		static JsonObject Strip(JsonObject ev, bool full)
		{
			var c = (JsonObject)ev.DeepClone();
			if (!full) c["subEvents"] = new JsonArray();
			return c;
		}

		public static void Register()
		{
			var r = Program.Routes;
			r["world/gettown"] = q => { Store.Get(q.Need("id")); return new JsonObject { ["town"] = World.TownJson(q.Need("townid")) }; };
			r["world/getplayersinlocation"] = q => {
				var p = Store.Get(q.Need("id"));
				var loc = string.IsNullOrEmpty(q.Str("location")) ? p.Location : q.Str("location");
				// Followed players first, then the latest to log in, the newest first among a day's.
				var here = Store.Players.Values.Reverse().Where(x => x.Id != p.Id && x.Location == loc && x.Dungeon == null)
					.OrderByDescending(x => p.Following.Contains(x.Id)).ThenByDescending(x => x.LastLoginDay).Take(20).Select(x => x.Id);
				return new JsonObject { ["players"] = Players(here) };
			};
			r["player/setparty"] = q => {
				var p = Store.Get(q.Need("id"));
				var ids = Ids(q.Json("party"));
				if (ids.Any(i => Store.Find(i) == null)) throw new ApiError("error_PlayerDataNotFound", ids.First(i => Store.Find(i) == null));
				foreach (var joined in ids.Except(p.Party).Where(i => i != p.Id)) p.AddEvent("PartyMemberJoin", new JsonObject { ["PlayerId"] = joined, ["PlayerName"] = Store.Find(joined).Name });
				foreach (var left in p.Party.Except(ids).Where(i => i != p.Id)) p.AddEvent("PartyMemberLeave", new JsonObject { ["PlayerId"] = left, ["PlayerName"] = Store.Find(left)?.Name ?? "" });
				p.Party = ids;
				return null;
			};
			r["player/getparty"] = q => new JsonObject { ["partyList"] = Players(Store.Get(q.Need("id")).Party) };
			r["player/setselectedconsumables"] = q => {
				var p = Store.Get(q.Need("id"));
				var ids = Ids(q.Json("consumables"));
				var missing = ids.FirstOrDefault(i => p.Possess(i) <= 0);
				if (missing != null) throw new ApiError("error_ItemNotFound", missing);
				p.Selected = ids;
				return null;
			};

			r["player/followplayer"] = q => {
				var p = Store.Get(q.Need("id"));
				var t = Store.Get(q.Need("followid"));
				if (t == p) throw new ApiError("error_CannotFollowSelf");
				if (p.Following.Contains(t.Id)) throw new ApiError("error_AlreadyFollowingPlayer", t.Name);
				if (p.Following.Count >= p.FollowSlots) throw new ApiError("error_MaxFollowingSizeExceeded", p.FollowSlots);
				p.Following.Add(t.Id);
				var o = Players(new[] { t.Id }, true)[t.Id].AsObject();
				o = (JsonObject)o.DeepClone();
				t.AddEvent("Followed", new JsonObject { ["PlayerId"] = p.Id, ["PlayerName"] = p.Name });
				o["friendshipLevel"] = p.FriendshipWith(t.Id);
				o["completedQuests"] = p.CompletedJson();
				return o;
			};
			r["player/unfollowplayer"] = q => {
				var p = Store.Get(q.Need("id"));
				var id = q.Need("unfollowid");
				if (id == p.Id) throw new ApiError("error_CannotUnfollowSelf");
				if (!p.Following.Remove(id)) throw new ApiError("error_NotFollowingPlayer", id);
				return new JsonObject { ["friendshipLevel"] = p.FriendshipWith(id), ["completedQuests"] = p.CompletedJson() };
			};
			r["player/getfollowinglist"] = q => {
				Store.Get(q.Need("id"));
				var who = Store.Get(q.Str("followid") ?? q.Need("id"));
				return new JsonObject { ["following"] = Players(who.Following, true, q.Bool("full")) };
			};
			r["player/getfollowerlist"] = q => {
				Store.Get(q.Need("id"));
				var who = Store.Get(q.Str("followid") ?? q.Need("id"));
				return new JsonObject { ["followers"] = Players(Store.Players.Values.Where(x => x.Following.Contains(who.Id)).Select(x => x.Id), true, q.Bool("full")) };
			};
			r["player/addfollowslots"] = q => {
				var p = Store.Get(q.Need("id"));
				int n = Math.Max(1, q.Int("numslots", 5));
				p.SpendGold(20 * n);	// GameConst.FOLLOW_SLOT_PRICE a slot, as the client shows
				p.FollowSlots += n;
				return new JsonObject { ["gold"] = p.Gold, ["size"] = p.FollowSlots };
			};
			r["player/getplayerbyname"] = q => {
				var p = Store.Get(q.Need("id"));
				var name = q.Str("name") ?? "";
				if (name.Trim().Length == 0) throw new ApiError("error_MissingOtherParameter", "name");
				var found = Store.Players.Values.Where(x => x.Id != p.Id && x.Name.IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
					.OrderBy(x => x.Name.Length).Take(Math.Max(1, q.Int("num", 20))).Select(x => x.Id);
				return new JsonObject { ["playerList"] = Players(found, true, false) };
			};
			r["player/sendstamp"] = q => {
				var p = Store.Get(q.Need("id"));
				var t = Store.Get(q.Need("recipientid"));
				var stamp = q.Need("stampid");
				if ((DateTime.UtcNow - p.LastStamp).TotalSeconds < 60) throw new ApiError("error_UnknownError", "stamp");
				p.LastStamp = DateTime.UtcNow;
				t.AddEvent("StampReceived", new JsonObject { ["PlayerId"] = p.Id, ["PlayerName"] = p.Name, ["StampId"] = stamp });
				return null;
			};

			r["player/getavatar"] = q => {
				Store.Get(q.Need("id"));
				var o = new JsonObject();
				foreach (var id in Ids(q.Json("ids"))) if (Store.Find(id) is Player x) o[id] = x.Avatar.DeepClone();
				return new JsonObject { ["avatars"] = o };
			};
			r["player/getsnapshot"] = q => {
				Store.Get(q.Need("id"));
				var snaps = new JsonObject();
				var avatars = new JsonObject();
				void Put(Player x, JsonObject s) {
					if (!(snaps[x.Id] is JsonArray list)) snaps[x.Id] = list = new JsonArray();
					list.Add(s.DeepClone());
					avatars[x.Id] = x.Avatar.DeepClone();
				}
				foreach (var key in Ids(q.Json("keys"))) {
					foreach (var x in Store.Players.Values) {
						var s = x.Snapshots.FirstOrDefault(y => y["key"]?.ToString() == key);
						if (s != null) { Put(x, s); break; }
					}
				}
				foreach (var id in Ids(q.Json("ids"))) if (Store.Find(id) is Player x) { Put(x, x.Snapshot()); Store.Touch(x); }
				return new JsonObject { ["snapshots"] = snaps, ["avatars"] = avatars };
			};

			r["timeline/gettimeline"] = q => {
				Store.Get(q.Need("id"));
				var who = Store.Get(q.Str("timelineid") ?? q.Need("id"));
				int start = Math.Max(0, q.Int("start")), count = q.Int("count", 20);
				bool full = q.Bool("full");
				return new JsonObject { ["timeline"] = new JsonArray(who.Timeline.Skip(start).Take(count).Select(e => (JsonNode)Strip(e, full)).ToArray()) };
			};
			r["timeline/getsubevents"] = q => {
				Store.Get(q.Need("id"));
				var who = Store.Get(q.Str("timelineid") ?? q.Need("id"));
				var key = q.Need("key");
				var ev = who.Timeline.FirstOrDefault(e => e["key"]?.ToString() == key) ?? throw new ApiError("error_ItemNotFound", key);
				return new JsonObject { ["subEvents"] = ev["subEvents"]?.DeepClone() ?? new JsonArray() };
			};
		}
	}
}
