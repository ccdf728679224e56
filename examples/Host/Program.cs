// The engine's part of a run: the scene objects, GameMain with its start sequence, the frame loop
// at 30 fps and typed input from standard input, one command a line:
//   tap X Y | tap NAME     press at a screen pixel (or a UI control's centre), release 4 frames later
//   press X Y | release X Y
//   key escape|return      (Escape is the Android back key; both also end the open text entry)
//   text STRING            typed text (to the open keyboard or input field, else Input.inputString)
//   wheel D                the mouse wheel turned by D for one frame (D > 0 zooms the town or world map in)
//   wait N                 run N frames
//   screen                 print the texts shown and the UI controls
//   quit                   (also at the end of the input)
// Every input command is followed by STEP frames. Save data go to $PELRANIA_PERSISTENT_DATA or ./save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pelrania;
using solritor;
using UnityEngine;

public static class Program
{
	const float FrameTime = 1f / 30f;
	const int Step = 4;

	static int Main(string[] args)
	{
		SEQID start = args.Length > 0 ? Enum.Parse<SEQID>(args[0], true) : SEQID.TITLE;
		Application.persistentDataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("PELRANIA_PERSISTENT_DATA") ?? "save");

		RealTime = true;
		BuildScene(start);
		Frames(30);

		string line;
		while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			string arg = w.Length > 1 ? w[1] : "";
			try
			{
				if (w[0] == "quit") break;
				else if (w[0] == "screen") PrintScreen();
				else if (w[0] == "wait") Frames(int.Parse(arg));
				else if (w[0] == "tap") Tap(arg);
				else if (w[0] == "press" || w[0] == "release") { Input.SetMouse(Point(arg), w[0] == "press"); Frames(Step); }
				else if (w[0] == "key") { Key(arg); Frames(Step); }
				else if (w[0] == "text") { Text(arg); Frames(Step); }
				else if (w[0] == "wheel") { Input.SetScrollWheel(float.Parse(arg)); Frames(Step); }
				else if (w[0] == "network") { Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; Frames(Step); }
				else Console.WriteLine("? " + line);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is KeyNotFoundException)
			{
				Console.WriteLine("? " + line + " (" + e.Message + ")");
			}
		}
		Engine.Broadcast("OnApplicationQuit");
		Engine.Reset();
		return 0;
	}

	/// <summary>The objects a scene would hold, and GameMain with its start sequence set as the scene sets it.</summary>
	public static GameMain BuildScene(SEQID start)
	{
		Camera main = MakeCamera("Main Camera");
		main.gameObject.tag = "MainCamera";
		MakeCamera("World Camera");
		new GameObject("World");
		new GameObject("EffectManager").AddComponent<EffectManager>();
		GameObject counter = new GameObject("DebugFpsCounter");	// a debug scene's counter, shown
		counter.AddComponent<GUIText>();
		counter.AddComponent<DebugFpsCounter>().SetEnable(true);
		GameObject game = new GameObject("GameMain");
		game.SetActive(false);
		GameMain gameMain = game.AddComponent<GameMain>();
		typeof(GameMain).GetField("startSequence", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gameMain, start);
		game.SetActive(true);
		return gameMain;
	}

	/// <summary>Press at "X Y" or a control's name, release 4 frames later.</summary>
	public static void Tap(string arg)
	{
		Vector3 p = Point(arg);
		Input.SetMouse(p, true);
		Frames(4);
		Input.SetMouse(p, false);
		Frames(Step);
	}

	static Camera MakeCamera(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(0, 0, GameConst.CAM_POS_Z);
		Camera cam = go.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = GameConst.CAM_SIZE_STD;
		return cam;
	}

	/// <summary>When set (a run by hand), frames keep to the clock, so the network has the time it takes.</summary>
	public static bool RealTime;

	public static void Frames(int n)
	{
		for (int i = 0; i < n && !Application.isQuitRequested; i++)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			Engine.Step(FrameTime);
			if (RealTime && clock.Elapsed.TotalSeconds < FrameTime) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(FrameTime) - clock.Elapsed);
		}
	}

	/// <summary>"X Y" in screen pixels (origin bottom-left), or the name of a UI control (its centre).</summary>
	static Vector3 Point(string arg)
	{
		string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], out x) && float.TryParse(xy[1], out y)) return new Vector3(x, y, 0);
		UICtrl ctrl = Controls().FirstOrDefault(c => c.GetName() == arg && c.IsDisp());
		Rect? r = ctrl == null ? null : ScreenRect(ctrl);
		if (r == null) throw new KeyNotFoundException("no control shown named " + arg);
		return new Vector3(r.Value.center.x, r.Value.center.y, 0);
	}

	static void Key(string name)
	{
		KeyCode key = name == "escape" ? KeyCode.Escape : name == "return" ? KeyCode.Return : throw new ArgumentException("key escape|return");
		Input.PressKey(key);
		TouchScreenKeyboard kb = OpenKeyboard();
		UnityEngine.UI.InputField field = OpenInputField();
		if (kb != null) kb.Submit(kb.text, key == KeyCode.Escape);
		else if (field != null) field.Submit(field.text, key == KeyCode.Escape);
	}

	static void Text(string s)
	{
		TouchScreenKeyboard kb = OpenKeyboard();
		UnityEngine.UI.InputField field = OpenInputField();
		if (kb != null) kb.text = s;
		else if (field != null) field.text = s;
		else Input.SetInputString(s);
	}

	static TouchScreenKeyboard OpenKeyboard()
	{
		TouchScreenKeyboard kb = TouchScreenKeyboard.current;
		return kb != null && kb.active && !kb.done ? kb : null;
	}

	static UnityEngine.UI.InputField OpenInputField()
	{
		GameObject go = GameObject.Find("Canvas(Clone)/InputField");
		UnityEngine.UI.InputField field = go ? go.GetComponent<UnityEngine.UI.InputField>() : null;
		return field && field.isFocused ? field : null;
	}

	public static IEnumerable<UICtrl> Controls()
	{
		UIMng mng = UIMng.GetInstance();
		return mng == null ? Enumerable.Empty<UICtrl>() : mng.GetControlList().Where(c => c != null).ToList();
	}

	static void PrintScreen()
	{
		SequenceMng seq = SequenceMng.GetInstance();
		SequenceObj cur = seq == null ? null : seq.GetCurrentSequence();
		Console.WriteLine("frame " + Time.frameCount + "  sequence " + (cur == null ? "-" : cur.GetSequenceID().ToString()));
		Console.WriteLine("texts:");
		MessageMng msgs = MessageMng.GetInstance();
		for (int i = 0; msgs != null && i < MessageMng.MESSAGE_MAX; i++)
		{
			Message m = msgs.GetMessage(i);
			solritor.Font font = m == null ? null : m.GetFont();
			string text = font == null || !font.IsDisp() ? null : ShownText(m);
			if (string.IsNullOrEmpty(text)) continue;
			GameObject go = font.GetGameObject();
			Console.WriteLine("  \"" + text.Replace("\n", "\\n") + "\"" + (go ? " at " + Fmt(ToScreen(go, go.transform.position)) : ""));
		}
		GUIText fps = DebugFpsCounter.GetInstance() ? DebugFpsCounter.GetInstance().guiText : null;
		if (fps && fps.enabled && fps.gameObject.activeInHierarchy && fps.text != "") Console.WriteLine("  \"" + fps.text.Replace("\n", "\\n") + "\" (GUI text)");
		Console.WriteLine("controls shown (name type rect state):");
		foreach (UICtrl c in Controls().Where(c => c.IsDisp()))
		{
			Rect? r = ScreenRect(c);
			string rect = r == null ? "-" : Fmt(r.Value.position) + "-" + Fmt(r.Value.position + r.Value.size);
			Console.WriteLine("  " + c.GetName() + "  " + c.GetControlType() + "  " + rect
				+ (c.IsEnable() ? "" : " disabled") + (c.IsInput() ? "" : " no-input"));
		}
	}

	/// <summary>
	/// A message's text: as set, unless the glyphs drawn say otherwise (parts draw strings straight to its font, and a pooled
	/// message keeps the text its last owner set). Glyphs are read back by their cells in the font's table; a gap between
	/// glyphs reads as a space, a lower line as a line break.
	/// </summary>
	public static string ShownText(Message m)
	{
		string set = m.GetText(), drawn = m.GetFont() == null ? "" : DrawnText(m);
		return string.IsNullOrEmpty(set) || !InOrder(Bare(drawn), Bare(set)) ? drawn : set;
	}

	static string Bare(string s) { return System.Text.RegularExpressions.Regex.Replace(s, @"<[^>]*>|\s", "").Normalize(System.Text.NormalizationForm.FormKC); }

	/// <summary>Whether every character of part comes in whole, in order (a glyph the font lacks is not drawn).</summary>
	static bool InOrder(string part, string whole)
	{
		int i = 0;
		foreach (char c in whole) if (i < part.Length && part[i] == c) i++;
		return i == part.Length;
	}

	static readonly Dictionary<FONT_CHAR_PRIM, Dictionary<Vector2, int>> cellCodes = new Dictionary<FONT_CHAR_PRIM, Dictionary<Vector2, int>>();

	static string DrawnText(Message m)
	{
		const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		solritor.Font font = m.GetFont();
		object buf = typeof(solritor.Font).GetField("meshBuf_", Private).GetValue(font);
		if (buf == null) return "";
		Array chars = (Array)buf.GetType().GetField("charInfoes").GetValue(buf);
		int n = (int)buf.GetType().GetField("charNum").GetValue(buf);
		FONT_CHAR_PRIM cells = (FONT_CHAR_PRIM)typeof(solritor.Font).GetField("pfcp_", Private).GetValue(font);
		int records = (int)typeof(solritor.Font).GetField("assetDataSize_", Private).GetValue(font) / 10;
		Dictionary<Vector2, int> codes;
		if (!cellCodes.TryGetValue(cells, out codes))
		{
			cellCodes[cells] = codes = new Dictionary<Vector2, int>();
			for (int i = 0; i < records; i++) { cells.Seek(10 * i); codes[new Vector2(cells.posX, cells.posY)] = cells.charCode; }
		}
		var bytes = new List<byte>();
		Vector2 end = Vector2.zero;
		for (int i = 0; i < n && chars != null; i++)
		{
			object c = chars.GetValue(i);
			Vector2 dst = (Vector2)c.GetType().GetField("dstPos").GetValue(c), size = (Vector2)c.GetType().GetField("dstSize").GetValue(c);
			int code;
			if (!codes.TryGetValue((Vector2)c.GetType().GetField("srcPos").GetValue(c), out code)) continue;
			if (i > 0 && dst.y > end.y + 1) bytes.Add((byte)'\n');
			else if (i > 0 && Math.Abs(dst.x - end.x) > 1) bytes.Add((byte)' ');
			if (code > 0xFF) bytes.Add((byte)(code >> 8));
			bytes.Add((byte)code);
			end = new Vector2(dst.x + size.x, dst.y);
		}
		return StringSjis.Sjis.GetString(bytes.ToArray());
	}

	static string Fmt(Vector2 v) { return "(" + Math.Round(v.x) + "," + Math.Round(v.y) + ")"; }

	static Vector2 ToScreen(GameObject go, Vector3 world)
	{
		Camera cam = GameConst.GetCamera(go.layer);
		return cam ? (Vector2)cam.WorldToScreenPoint(world) : Vector2.zero;
	}

	/// <summary>The screen rectangle of a control's colliders (what a tap hits), else the point where its display object is.</summary>
	static Rect? ScreenRect(UICtrl c)
	{
		var points = new List<Vector2>();
		var places = new List<Vector2>();
		for (Type t = c.GetType(); t != null && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				object v = f.GetValue(c);
				var colliders = new List<Collider>();
				GameObject go = null;
				if (v is DispObject d) { go = d.GetGameObject(); colliders.Add(d.GetBoxCollider()); colliders.Add(d.GetMeshCollider()); }
				else if (v is Obj o) { go = o.GetGameObject(); colliders.Add(o.GetCollider()); }
				else if (v is solritor.Sprite s && s.GetColliderList() != null) colliders.AddRange(s.GetColliderList());
				else if (v is Message m && m.GetFont() != null) go = m.GetFont().GetGameObject();
				foreach (Collider col in colliders.Where(x => x))
					foreach (Vector3 p in Corners(col)) points.Add(ToScreen(col.gameObject, col.transform.TransformPoint(p)));
				if (go) places.Add(ToScreen(go, go.transform.position));
			}
		if (points.Count == 0) points = places;
		if (points.Count == 0) return null;
		return Rect.MinMaxRect(points.Min(p => p.x), points.Min(p => p.y), points.Max(p => p.x), points.Max(p => p.y));
	}

	static IEnumerable<Vector3> Corners(Collider col)
	{
		if (col is BoxCollider b)
		{
			Vector3 h = b.size * 0.5f;
			for (int i = 0; i < 8; i++)
				yield return b.center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
		}
		else if (col is MeshCollider mc && mc.sharedMesh)
			foreach (Vector3 v in mc.sharedMesh.vertices) yield return v;
	}
}
