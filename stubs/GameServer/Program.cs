// Stand-in for the game's server (not the real server rebuilt): a small HTTP program on 127.0.0.1 that answers the
// client's routes in the envelope the client reads ({"status":200,...} or {"status":4xx,"error":{"msgID":..}}).
// This file: start-up, request parsing, the envelope, and the master data read from src/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>An error answer: status 4xx with error.msgID and numbered parameters.</summary>
	class ApiError : Exception
	{
		public int Status;
		public string MsgID;
		public object[] Args;
		public ApiError(string msgID, params object[] args) : this(400, msgID, args) {}
		public ApiError(int status, string msgID, params object[] args) : base(msgID) { Status = status; MsgID = msgID; Args = args; }
	}

	/// <summary>One request's parameters (query string or form body), values as the client sent them.</summary>
	class Req
	{
		public Dictionary<string, string> P = new Dictionary<string, string>();
		public string Base, Route;	// the address the client signs: http://host:port/ and the route

		// Values added through AddParam(string,object) arrive as MiniJSON text, so a quoted value is decoded.
		public string Str(string k, string def = null)
		{
			if (!P.TryGetValue(k, out var v)) return def;
			if (v.Length >= 2 && v[0] == '"') { try { return JsonSerializer.Deserialize<string>(v); } catch (JsonException) {} }
			return v;
		}
		public string Need(string k)
		{
			var s = Str(k);
			if (string.IsNullOrEmpty(s)) throw new ApiError("error_MissingOtherParameter", k);
			return s;
		}
		public JsonNode Json(string k)
		{
			if (!P.TryGetValue(k, out var v) || v.Length == 0) return null;
			try { return JsonNode.Parse(v); } catch (JsonException) { return JsonValue.Create(v); }
		}
		public int Int(string k, int def = 0) => int.TryParse(Str(k), out var i) ? i : def;
		public bool Bool(string k) => string.Equals(Str(k), "true", StringComparison.OrdinalIgnoreCase);
	}

	public static class Program
	{
		internal static readonly Dictionary<string, Func<Req, JsonObject>> Routes = new Dictionary<string, Func<Req, JsonObject>>();
		public static string DataDir;
		static string ResourcesDir;

		static int Main(string[] args)
		{
			int port = int.TryParse(Environment.GetEnvironmentVariable("PELRANIA_SERVER_PORT"), out var p) ? p : 8765;
			for (int i = 0; i + 1 < args.Length; i++) {
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
			}
			Start(port, Environment.GetEnvironmentVariable("PELRANIA_SERVER_DATA") ?? "server-data");
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			return 0;
		}

		/// <summary>Loads the data and answers requests on a background thread until the process ends.</summary>
		public static void Start(int port, string dataDir)
		{
			DataDir = Path.GetFullPath(dataDir);
			ResourcesDir = FindResources();
			Master.Load(ResourcesDir);
			Store.Load(DataDir);
			RoutesPlayer.Register();
			RoutesWorld.Register();
			RoutesDungeon.Register();
			RoutesShop.Register();

			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/ (data " + DataDir + ")");
			new System.Threading.Thread(() => {
				while (true) {
					var ctx = listener.GetContext();
					try { Handle(ctx); } catch (Exception e) { Console.WriteLine("! " + e); }
					finally { try { ctx.Response.Close(); } catch (Exception) {} }
				}
			}) { IsBackground = true }.Start();
		}

		static string FindResources()
		{
			var env = Environment.GetEnvironmentVariable("PELRANIA_RESOURCES");
			if (!string.IsNullOrEmpty(env)) return env;
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				var c = Path.Combine(dir.FullName, "src", "Resources");
				if (Directory.Exists(c)) return c;
			}
			return null;
		}

		static void Handle(HttpListenerContext ctx)
		{
			var path = ctx.Request.Url.AbsolutePath.Trim('/');
			if (path.StartsWith("assets/")) { ServeAsset(ctx, path); return; }
			var req = new Req { Base = "http://" + ctx.Request.Url.Authority + "/", Route = path };
			var raw = ctx.Request.RawUrl ?? "";
			if (raw.Contains('?')) ParseForm(raw.Substring(raw.IndexOf('?') + 1), req.P);
			if (ctx.Request.HasEntityBody) {
				using (var r = new StreamReader(ctx.Request.InputStream, Encoding.ASCII)) ParseForm(r.ReadToEnd(), req.P);
			}
			JsonObject answer;
			int http = 200;
			if (!Routes.TryGetValue(path, out var route)) {
				http = 404;
				answer = Error(404, "error_UnknownError", path);
			} else {
				try {
					Session.Check(req);
					var data = route(req) ?? new JsonObject();
					answer = new JsonObject { ["status"] = 200 };
					foreach (var kv in data.ToList()) { data.Remove(kv.Key); answer[kv.Key] = kv.Value; }
					Store.SaveDirty();
				}
				catch (ApiError e) { answer = Error(e.Status, e.MsgID, e.Args); Store.SaveDirty(); }
				catch (Exception e) {
					// A fault of the server itself (or a change it could not save) is status 500, which the client retries.
					Console.WriteLine("! " + path + ": " + e);
					answer = Error(500, "error_UnknownError", e.Message);
				}
			}
			var text = answer.ToJsonString();
			Console.WriteLine(ctx.Request.HttpMethod + " " + path + " -> " + (text.Length > 200 ? text.Substring(0, 200) + "..." : text));
			var bytes = Encoding.UTF8.GetBytes(text);
			ctx.Response.StatusCode = http;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static JsonObject Error(int status, string msgID, params object[] args)
		{
			var err = new JsonObject { ["msgID"] = msgID };
			for (int i = 0; args != null && i < args.Length; i++) err[i.ToString()] = args[i]?.ToString();
			return new JsonObject { ["status"] = status, ["error"] = err };
		}

		static void ParseForm(string s, Dictionary<string, string> into)
		{
			foreach (var part in s.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int eq = part.IndexOf('=');
				var k = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
				into[k] = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
			}
		}

		// assets/android/<locale>/<name>.unity3d: the bundle of the client's Resources folder <name>, as a zip of its
		// files (the form the engine stand-in reads as an AssetBundle); a name with no folder is a bundle with no assets.
		static void ServeAsset(HttpListenerContext ctx, string path)
		{
			var name = Path.GetFileNameWithoutExtension(path);
			var dir = ResourcesDir == null ? null : Path.Combine(ResourcesDir, name);
			var ms = new MemoryStream();
			using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true)) {
				if (dir != null && Directory.Exists(dir)) {
					foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
						using (var e = zip.CreateEntry(Path.GetRelativePath(dir, f).Replace('\\', '/')).Open()) e.Write(File.ReadAllBytes(f));
				}
			}
			var bytes = ms.ToArray();
			ctx.Response.ContentType = "application/octet-stream";
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			Console.WriteLine("GET " + path + " -> " + bytes.Length + " bytes");
		}

		public static string Now() => Time(DateTime.UtcNow);
		public static string Time(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
		public static DateTime ParseTime(string s) =>
			DateTime.TryParseExact(s, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var t) ? t : DateTime.UtcNow;
	}

	/// <summary>
	/// The master data tables the client loads through Resources (data_&lt;Type&gt; folders of JSON .asset files, each
	/// an object or an array of objects with the serialized field names, e.g. _ID). Fields are read by name,
	/// with or without the leading underscore; missing files or fields leave the table short.
	/// </summary>
	static class Master
	{
		public static readonly Dictionary<string, Dictionary<string, JsonObject>> Tables = new Dictionary<string, Dictionary<string, JsonObject>>();
		public static Dictionary<string, JsonObject> Equipment => T("EquipmentItemData");
		public static Dictionary<string, JsonObject> Consumables => T("ConsumableItemData");
		public static Dictionary<string, JsonObject> Ingredients => T("IngredientItemData");
		public static Dictionary<string, JsonObject> Monsters => T("MonsterData");
		public static Dictionary<string, JsonObject> Quests => T("QuestData");
		public static Dictionary<string, JsonObject> QuestChains => T("QuestChainData");

		public static readonly string[] Jobs = { "Warrior", "Mage", "Priest", "Thief" };
		static readonly Dictionary<string, string[]> Enums = new Dictionary<string, string[]> {
			["Type"] = new[] { "Sword", "Greatsword", "Knife", "Rod", "Staff", "Wand", "Mace", "Scepter", "Spear", "Armor", "Robe", "Gown", "Cloak", "Shield", "Gauntlets" },
			["Essence"] = new[] { "None", "Light", "Dark" },
			["Element"] = new[] { "None", "Fire", "Ice", "Lightning", "Poison", "Mental" },
			["Condition"] = new[] { "EventFlag", "Synthesize", "LimitedPartyChallenge", "LoginDays", "ReachLevel", "FollowCount",
				"OfferExchangeItem", "BuyExchangeItem", "SpendExchangeGold", "EarnExchangeGold", "ParticipateArenaBattle",
				"WinArenaBattle", "KillMonster", "GetItem", "FriendshipLevel" },
			["Job"] = Jobs,
		};

		static Dictionary<string, JsonObject> T(string name)
		{
			if (!Tables.TryGetValue(name, out var t)) Tables[name] = t = new Dictionary<string, JsonObject>();
			return t;
		}

		public static void Load(string root)
		{
			foreach (var name in new[] { "EquipmentItemData", "ConsumableItemData", "IngredientItemData", "MonsterData", "QuestData", "QuestChainData" }) {
				var table = T(name);
				var dir = root == null ? null : Path.Combine(root, "data_" + name);
				if (dir == null || !Directory.Exists(dir)) { Console.WriteLine("master data: no " + name); continue; }
				foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
					if (!file.EndsWith(".asset") && !file.EndsWith(".json")) continue;
					JsonNode node;
					try { node = JsonNode.Parse(File.ReadAllText(file)); } catch (Exception) { Console.WriteLine("master data: skipped " + file); continue; }
					var items = node is JsonArray a ? a.OfType<JsonObject>() : node is JsonObject o ? new[] { o } : Enumerable.Empty<JsonObject>();
					foreach (var item in items) {
						var id = S(item, "ID") ?? Path.GetFileNameWithoutExtension(file);
						table[id] = item;
					}
				}
				Console.WriteLine("master data: " + table.Count + " " + name);
			}
		}

		public static JsonNode F(JsonObject o, string name)
		{
			if (o == null) return null;
			foreach (var kv in o) {
				var k = kv.Key.TrimStart('_');
				if (string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
			}
			return null;
		}
		public static string S(JsonObject o, string name)
		{
			var v = F(o, name);
			return v is JsonValue jv && jv.TryGetValue<string>(out var s) ? s : v?.ToString();
		}
		public static double D(JsonObject o, string name)
		{
			var v = F(o, name);
			if (v is JsonValue jv) {
				if (jv.TryGetValue<double>(out var d)) return d;
				if (jv.TryGetValue<string>(out var s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return d;
				if (jv.TryGetValue<bool>(out var b)) return b ? 1 : 0;
			}
			return 0;
		}
		public static int I(JsonObject o, string name) => (int)Math.Round(D(o, name));
		public static bool B(JsonObject o, string name)
		{
			var v = F(o, name);
			return v is JsonValue jv && ((jv.TryGetValue<bool>(out var b) && b) || D(o, name) != 0);
		}
		/// <summary>Enum field as its name (number or name in the file).</summary>
		public static string E(JsonObject o, string name, string kind)
		{
			var v = F(o, name);
			if (v == null) return Enums[kind][0];
			if (v is JsonValue jv && jv.TryGetValue<double>(out var d)) return EnumName(kind, (int)d);
			return v.ToString();
		}
		public static string EnumName(string kind, int i) => i >= 0 && i < Enums[kind].Length ? Enums[kind][i] : Enums[kind][0];
		public static List<string> L(JsonObject o, string name, string kind = null)
		{
			var list = new List<string>();
			if (F(o, name) is JsonArray a) {
				foreach (var x in a) {
					if (x == null) continue;
					list.Add(kind != null && x is JsonValue jv && jv.TryGetValue<double>(out var d) ? EnumName(kind, (int)d) : x is JsonValue sv && sv.TryGetValue<string>(out var s) ? s : x.ToString());
				}
			}
			return list;
		}
		/// <summary>BattlePower field (_Hp, _Attack, ...) as a flat object.</summary>
		public static JsonObject Power(JsonObject o, string name) => F(o, name) as JsonObject ?? new JsonObject();

		public static JsonObject Item(string id) =>
			id == null ? null : Equipment.TryGetValue(id, out var e) ? e : Consumables.TryGetValue(id, out var c) ? c : Ingredients.TryGetValue(id, out var g) ? g : null;
		public static int Price(string id) => I(Item(id), "Price");
		public static int Rarity(string id) => Math.Max(1, I(Item(id), "Rarity"));

		/// <summary>Level requirements as {jobName: level}; the file may key them by name or number.</summary>
		public static JsonObject LevelReqs(JsonObject o)
		{
			var r = new JsonObject();
			if (F(o, "LevelReqs") is JsonObject m) {
				foreach (var kv in m) r[int.TryParse(kv.Key, out var n) ? EnumName("Job", n) : kv.Key] = (int)(kv.Value is JsonValue v && v.TryGetValue<double>(out var d) ? d : 0);
			} else if (F(o, "LevelReqs") is JsonArray a) {
				foreach (var x in a.OfType<JsonObject>()) {
					var k = F(x, "Key"); var v = F(x, "Value");
					if (k == null || v == null) continue;
					var key = k is JsonValue kv2 && kv2.TryGetValue<double>(out var kd) ? EnumName("Job", (int)kd) : k.ToString();
					r[key] = (int)(v is JsonValue vv && vv.TryGetValue<double>(out var vd) ? vd : 0);
				}
			}
			return r;
		}
	}
}
