// Stand-in for the game's server (not the real server rebuilt): session tokens. session/checkconnection and
// session/refreshtoken hand out tokens; the client signs each request with its token (hash = Base64(HMAC-SHA256(token,
// base address + route + "?" + the other params sorted, unescaped))). A log-in binds the token it was signed with to the
// player and the device. A request signed with a bound token whose device is no longer the player's device, or with an
// expired token, is refused with status 401. Unsigned requests (set-up tools) are not checked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	static class Session
	{
		const int Hours = 24;
		static readonly Dictionary<string, DateTime> issued = new Dictionary<string, DateTime>();
		static readonly Dictionary<string, (string player, string device)> bound = new Dictionary<string, (string, string)>();

		public static JsonObject Issue()
		{
			string token = Guid.NewGuid().ToString("N");
			var expiration = DateTime.UtcNow.AddHours(Hours);
			lock (issued) issued[token] = expiration;
			return new JsonObject { ["tokenString"] = token, ["expiration"] = Program.Time(expiration) };
		}

		/// <summary>The issued token the request was signed with, or null.</summary>
		static string Signer(Req q)
		{
			if (!q.P.TryGetValue("hash", out var hash)) return null;
			// The client keeps its params in a SortedDictionary with the default comparer, so the same one orders them here.
			var sorted = new SortedDictionary<string, string>(q.P.Where(kv => kv.Key != "hash" && kv.Key != "useHash").ToDictionary(kv => kv.Key, kv => kv.Value));
			var text = Encoding.UTF8.GetBytes(q.Base + q.Route + "?" + string.Join("&", sorted.Select(kv => kv.Key + "=" + kv.Value)));
			string want = WebUtility.UrlDecode(hash);	// the client escapes the Base64 once more before it escapes the form
			lock (issued) return issued.Keys.FirstOrDefault(t => Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(t), text)) == want);
		}

		/// <summary>After a log-in: the token of the request now speaks for that player on that device.</summary>
		public static void Bind(Req q, Player p)
		{
			var token = Signer(q);
			if (token != null) lock (issued) bound[token] = (p.Id, p.DeviceId);
		}

		/// <summary>A refreshed token takes over the binding of the token the request was signed with.</summary>
		public static JsonObject Renew(Req q)
		{
			var old = Signer(q);
			var fresh = Issue();
			lock (issued) if (old != null && bound.TryGetValue(old, out var b)) bound[fresh["tokenString"].ToString()] = b;
			return fresh;
		}

		public static void Check(Req q)
		{
			if (q.Route == "session/checkconnection" || q.Route == "player/login" || q.Route == "player/logout") return;
			var token = Signer(q);
			if (token == null) return;
			(string player, string device) b;
			lock (issued) {
				if (issued[token] < DateTime.UtcNow) throw new ApiError(401, "error_LoggedInOnDifferentDevice");
				if (!bound.TryGetValue(token, out b)) return;
			}
			var p = Store.Find(b.player);
			if (p != null && p.DeviceId != b.device) throw new ApiError(401, "error_LoggedInOnDifferentDevice");
		}
	}
}
