// Stand-in for UnityEngine (not the engine): Resources and AssetBundle mapped onto plain files in a folder.
// .png/.jpg → Texture2D, .prefab → GameObject template (JSON), .asset → ScriptableObject rows (JSON), other → TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] bytes_;
		internal TextAsset(byte[] bytes) { bytes_ = bytes; }
		public byte[] bytes { get { return bytes_; } }
		public string text { get { return new UTF8Encoding(false).GetString(bytes_).TrimStart('\uFEFF'); } }
	}

	public static class Resources
	{
		private static string root_;
		private static readonly AssetFolder folder_ = new AssetFolder(null);

		/// <summary>Stand-in only: the folder that plays Unity's Resources folders.</summary>
		public static string RootPath
		{
			get { return root_ ?? (root_ = Environment.GetEnvironmentVariable("PELRANIA_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources")); }
			set { root_ = value; folder_.Clear(); }
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			folder_.root_ = RootPath;
			return folder_.Files(path, false).SelectMany(f => folder_.LoadFile(f, type)).FirstOrDefault(o => type.IsInstanceOfType(o));
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			folder_.root_ = RootPath;
			return folder_.Files(path, true).SelectMany(f => folder_.LoadFile(f, type)).Where(o => type.IsInstanceOfType(o)).ToArray();
		}

		public static void UnloadAsset(Object asset) { folder_.Forget(asset); }
		/// <summary>
		/// In this stub the method returns nothing and empties the whole load cache at once.
		/// Unity's version returns an AsyncOperation and frees only the assets that nothing
		/// references any more.
		/// </summary>
		public static void UnloadUnusedAssets() { folder_.Clear(); }
		internal static void ClearCache() { folder_.Clear(); }
	}

	/// <summary>A folder of asset files with a cache of what was loaded from it; used by Resources and AssetBundle.</summary>
	internal sealed class AssetFolder
	{
		internal string root_;
		private readonly Dictionary<string, Object[]> cache_ = new Dictionary<string, Object[]>();
		internal AssetFolder(string root) { root_ = root; }

		internal void Clear() { cache_.Clear(); }
		internal void Forget(Object o) { foreach (string k in cache_.Where(kv => kv.Value.Contains(o)).Select(kv => kv.Key).ToList()) cache_.Remove(k); }
		internal IEnumerable<Object> Loaded() { return cache_.Values.SelectMany(v => v); }

		/// <summary>Files named by a request: the exact relative path, or it plus one extension (case-insensitive); for LoadAll also every file below a folder.</summary>
		internal List<string> Files(string request, bool all)
		{
			var found = new List<string>();
			if (root_ == null || !Directory.Exists(root_)) return found;
			string dir = root_;
			string[] parts = request.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
				dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
			if (dir == null) return found;
			if (parts.Length == 0) { if (all) found.AddRange(AllFiles(dir)); return found; }
			string last = parts[parts.Length - 1];
			foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
			{
				string n = Path.GetFileName(f);
				// A request that includes the file's extension also matches exactly here, unlike
				// Unity's Resources.Load, which expects the path without its extension and finds
				// nothing when one is given.
				if (string.Equals(n, last, StringComparison.OrdinalIgnoreCase)) found.Insert(0, f);
				else if (n.StartsWith(last + ".", StringComparison.OrdinalIgnoreCase) && n.IndexOf('.', last.Length + 1) < 0) found.Add(f);
			}
			if (all)
				foreach (string d in Directory.GetDirectories(dir).Where(d => string.Equals(Path.GetFileName(d), last, StringComparison.OrdinalIgnoreCase)))
					found.AddRange(AllFiles(d));
			return found;
		}

		private static IEnumerable<string> AllFiles(string dir) { return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal); }

		internal Object[] LoadFile(string file, Type wanted)
		{
			Object[] objs;
			if (cache_.TryGetValue(file, out objs) && objs.All(o => o)) return objs;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileName(file);
			name = name.Substring(0, name.IndexOf('.') < 0 ? name.Length : name.IndexOf('.'));
			byte[] bytes = File.ReadAllBytes(file);
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") objs = new Object[] { Texture2D.FromImage(bytes) };
			else if (ext == ".prefab") objs = new Object[] { AssetJson.Prefab(JsonDocument.Parse(bytes).RootElement) };
			else if (ext == ".asset")
			{
				objs = AssetJson.Rows(JsonDocument.Parse(bytes).RootElement, wanted);
				if (objs.Length == 0) return objs;
			}
			else objs = new Object[] { new TextAsset(bytes) };
			foreach (Object o in objs) if (o.name.Length == 0 || o is GameObject) o.name = name;
			return cache_[file] = objs;
		}
	}

	/// <summary>Plain JSON forms of prefabs and ScriptableObject rows.</summary>
	internal static class AssetJson
	{
		private static readonly BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name);
				if (t != null) return t;
			}
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.FirstOrDefault(t => t.Name == name);
		}

		/// <summary>{"name":..,"tag":..,"layer":..,"active":..,"localPosition":{..},"components":["Type" or {"$type":"Type",field:..}],"children":[..]}</summary>
		internal static GameObject Prefab(JsonElement e)
		{
			JsonElement v;
			GameObject g = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : "", false);
			if (e.TryGetProperty("tag", out v)) g.tag = v.GetString();
			if (e.TryGetProperty("layer", out v)) g.layer = v.GetInt32();
			if (e.TryGetProperty("active", out v) && !v.GetBoolean()) g.SetActive(false);
			if (e.TryGetProperty("localPosition", out v)) g.transform.localPosition = (Vector3)Value(v, typeof(Vector3));
			if (e.TryGetProperty("localScale", out v)) g.transform.localScale = (Vector3)Value(v, typeof(Vector3));
			if (e.TryGetProperty("localEulerAngles", out v)) g.transform.localEulerAngles = (Vector3)Value(v, typeof(Vector3));
			if (e.TryGetProperty("components", out v))
				foreach (JsonElement c in v.EnumerateArray())
				{
					string typeName = c.ValueKind == JsonValueKind.String ? c.GetString() : c.GetProperty("$type").GetString();
					Type t = FindType(typeName);
					if (t == null) { Debug.LogError("Prefab component type not found: " + typeName); continue; }
					Component comp = g.AddComponent(t);
					if (c.ValueKind == JsonValueKind.Object) Fill(comp, c);
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement c in v.EnumerateArray()) Prefab(c).transform.SetParentRaw(g.transform);
			return g;
		}

		/// <summary>A JSON object or an array of objects; the type is "$type" or else the requested one.</summary>
		internal static Object[] Rows(JsonElement e, Type wanted)
		{
			var list = new List<Object>();
			foreach (JsonElement row in e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : new[] { e })
			{
				JsonElement tn;
				Type t = row.TryGetProperty("$type", out tn) ? FindType(tn.GetString()) : wanted;
				if (t == null || t.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(t)) continue;
				ScriptableObject o = ScriptableObject.CreateRaw(t);
				Fill(o, row);
				Engine.Send(o, "OnEnable");
				list.Add(o);
			}
			return list.ToArray();
		}

		internal static void Fill(object target, JsonElement e)
		{
			foreach (JsonProperty p in e.EnumerateObject())
			{
				if (p.Name == "$type") continue;
				FieldInfo f = null;
				for (Type t = target.GetType(); t != null && f == null; t = t.BaseType)
					f = t.GetField(p.Name, Fields);
				if (f == null || f.IsStatic) continue;
				f.SetValue(target, Value(p.Value, f.FieldType));
			}
		}

		internal static object Value(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(bool)) return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
			if (t.IsPrimitive || t == typeof(decimal))
				return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? (object)e.GetString() : e.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(t)) return e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), t) : null;
			if (t.IsArray)
			{
				JsonElement[] items = e.EnumerateArray().ToArray();
				Array a = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(Value(items[i], t.GetElementType()), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (JsonElement i in e.EnumerateArray()) l.Add(Value(i, t.GetGenericArguments()[0]));
				return l;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary d = (IDictionary)Activator.CreateInstance(t);
				Type[] kv = t.GetGenericArguments();
				foreach (JsonProperty p in e.EnumerateObject())
					d[kv[0].IsEnum ? Enum.Parse(kv[0], p.Name) : Convert.ChangeType(p.Name, kv[0], System.Globalization.CultureInfo.InvariantCulture)] = Value(p.Value, kv[1]);
				return d;
			}
			if (e.ValueKind == JsonValueKind.Array && (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color)))
			{
				float[] f = e.EnumerateArray().Select(x => x.GetSingle()).Concat(new float[] { 0, 0, 0, 1 }).ToArray();
				if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
				if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
				return new Color(f[0], f[1], f[2], e.GetArrayLength() > 3 ? f[3] : 1);
			}
			object o = Activator.CreateInstance(t, true);
			Fill(o, e);
			return o;
		}
	}

	public class AssetBundle : Object
	{
		private readonly AssetFolder folder_;
		internal AssetBundle(string dir) { folder_ = new AssetFolder(dir); }

		/// <summary>A bundle is a folder of the same plain files as Resources, or a zip of such a folder, unpacked under this run's own persistent data path.</summary>
		internal static AssetBundle FromBytes(byte[] bytes)
		{
			string dir = Path.Combine(Application.persistentDataPath, "bundles", Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(bytes)));
			if (!Directory.Exists(dir))
				using (var zip = new ZipArchive(new MemoryStream(bytes)))
					zip.ExtractToDirectory(dir, true);
			return new AssetBundle(dir);
		}

		public Object[] LoadAll(Type type) { return folder_.Files("", true).SelectMany(f => folder_.LoadFile(f, type)).Where(o => type.IsInstanceOfType(o)).ToArray(); }
		public Object[] LoadAll() { return LoadAll(typeof(Object)); }
		public Object Load(string name, Type type) { return folder_.Files(name, false).SelectMany(f => folder_.LoadFile(f, type)).FirstOrDefault(o => type.IsInstanceOfType(o)); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in folder_.Loaded().ToList()) Destroy(o);
			folder_.Clear();
			Destroy(this);
		}
	}
}
