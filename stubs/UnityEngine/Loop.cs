// Stand-in for UnityEngine (not the engine): the frame loop, message dispatch by name, coroutines and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;
		public WaitForSeconds(float seconds) { seconds_ = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner_;
		private readonly IEnumerator routine_;
		internal bool done_;
		private object wait_;
		private float resumeAt_;
		private int yieldedAt_;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { owner_ = owner; routine_ = routine; }

		internal bool Ready()
		{
			if (yieldedAt_ >= Time.frameCount && !(wait_ is Coroutine)) return false;
			if (wait_ is WaitForSeconds) return Time.time >= resumeAt_;
			if (wait_ is Coroutine) return ((Coroutine)wait_).done_;
			if (wait_ is WWW) return ((WWW)wait_).isDone;
			return true;
		}

		/// <summary>Runs the routine until it yields something that makes it wait; nested coroutines that are already done do not make it wait.</summary>
		internal void Advance()
		{
			while (!done_)
			{
				if (!owner_ || !owner_.gameObject.activeInHierarchy) { done_ = true; break; }
				bool more;
				try { more = routine_.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (!more) { done_ = true; break; }
				wait_ = routine_.Current;
				yieldedAt_ = Time.frameCount;
				if (wait_ is WaitForSeconds) resumeAt_ = Time.time + ((WaitForSeconds)wait_).seconds_;
				if (wait_ is Coroutine && ((Coroutine)wait_).done_) continue;
				break;
			}
			if (done_)
				foreach (Coroutine c in Engine.coroutines_.ToArray())
					if (!c.done_ && c.wait_ == this) c.Advance();
		}
	}

	/// <summary>Stand-in only (not in Unity): the host drives frames and resets the engine state through this class.</summary>
	public static class Engine
	{
		private static readonly HashSet<Object> live_ = new HashSet<Object>(ReferenceEqualityComparer.Instance);
		private static readonly HashSet<Behaviour> behaviours_ = new HashSet<Behaviour>(ReferenceEqualityComparer.Instance);
		private static readonly List<Object> pendingDestroy_ = new List<Object>();
		internal static readonly List<Coroutine> coroutines_ = new List<Coroutine>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> methods_ = new Dictionary<(Type, string, int), MethodInfo>();
		private static readonly HashSet<(BoxCollider2D, BoxCollider2D)> touching_ = new HashSet<(BoxCollider2D, BoxCollider2D)>();

		internal static void Register(Object o) { live_.Add(o); if (o is Behaviour) behaviours_.Add((Behaviour)o); }
		internal static void Unregister(Object o) { live_.Remove(o); if (o is Behaviour) behaviours_.Remove((Behaviour)o); }
		internal static void QueueDestroy(Object o) { if (!pendingDestroy_.Exists(p => ReferenceEquals(p, o))) pendingDestroy_.Add(o); }
		internal static IEnumerable<GameObject> SceneObjects() { return live_.OfType<GameObject>().Where(g => g.inScene_).ToList(); }
		internal static IEnumerable<T> Behaviours<T>() where T : Behaviour { return behaviours_.OfType<T>().ToList(); }

		/// <summary>Advances one frame: Time, input latch, Start, 2D triggers, Update, coroutines (those that yielded in an earlier frame), then pending destroys.</summary>
		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			Time.frameCount++;
			Input.Latch();
			List<MonoBehaviour> behaviours = behaviours_.OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour b in behaviours)
				if (!b.started_ && b && b.isActiveAndEnabled) { b.started_ = true; Send(b, "Start"); }
			Triggers2D();
			// Only Start and Update go out each frame. Unity also sends FixedUpdate and
			// LateUpdate, which no behaviour receives here.
			foreach (MonoBehaviour b in behaviours)
				if (b.started_ && b && b.isActiveAndEnabled) Send(b, "Update");
			foreach (Coroutine c in coroutines_.ToArray())
			{
				if (c.done_) continue;
				if (!c.owner_ || !c.owner_.gameObject.activeInHierarchy) c.done_ = true;
				else if (c.Ready()) c.Advance();
			}
			coroutines_.RemoveAll(c => c.done_);
			FlushDestroys();
		}

		/// <summary>Applies the destroys queued by Object.Destroy now.</summary>
		public static void FlushDestroys()
		{
			while (pendingDestroy_.Count > 0)
			{
				Object o = pendingDestroy_[0];
				pendingDestroy_.RemoveAt(0);
				o.DestroyNow();
			}
		}

		/// <summary>Destroys every object and clears Time, Input, Screen and the registry.</summary>
		public static void Reset()
		{
			foreach (GameObject g in live_.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) g.DestroyNow();
			foreach (Object o in live_.ToList()) o.DestroyNow();
			live_.Clear();
			behaviours_.Clear();
			pendingDestroy_.Clear();
			coroutines_.Clear();
			touching_.Clear();
			Time.deltaTime = Time.time = Time.realtimeSinceStartup = 0;
			Time.frameCount = 0;
			Time.timeScale = 1;
			Input.Clear();
			Screen.Reset();
			Application.isQuitRequested = false;
			Resources.ClearCache();
		}

		/// <summary>Sends a message to every behaviour of the active objects, e.g. Broadcast("OnApplicationFocus", false) or Broadcast("OnApplicationQuit").</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour b in behaviours_.OfType<MonoBehaviour>().ToList())
				if (b && b.gameObject.activeInHierarchy) Send(b, message, args);
		}

		/// <summary>Calls a method by name (any visibility, inherited too); returns false when there is none.</summary>
		internal static bool Send(object target, string name, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return false;
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		private static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo m;
			if (methods_.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
			return methods_[key] = m;
		}

		internal static void Awaken(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || !b) return;
			if (!b.awoken_) { b.awoken_ = true; if (b is MonoBehaviour) Send(b, "Awake"); }
			if (b && b.enabled_ && !b.enabledSent_ && b.gameObject.activeInHierarchy) { b.enabledSent_ = true; if (b is MonoBehaviour) Send(b, "OnEnable"); }
		}

		internal static void Deactivate(Behaviour b)
		{
			if (b.enabledSent_) { b.enabledSent_ = false; if (b is MonoBehaviour) Send(b, "OnDisable"); }
		}

		/// <summary>Sends Awake/OnEnable or OnDisable through a subtree whose activeInHierarchy has changed; deactivation stops its coroutines.</summary>
		internal static void HierarchyActivated(GameObject g, bool active)
		{
			foreach (Component c in g.components_.ToArray())
			{
				if (!(c is Behaviour)) continue;
				if (active) Awaken(c);
				else
				{
					Deactivate((Behaviour)c);
					foreach (Coroutine co in coroutines_) if (co.owner_ == c) co.done_ = true;
				}
			}
			foreach (Transform child in g.transform.children_.ToArray())
				if (child.gameObject.activeSelf) HierarchyActivated(child.gameObject, active);
		}

		/// <summary>Copies a component's serialized state to its clone as Unity does: public or [SerializeField] fields of the game's types
		/// (deep for lists, arrays and serializable classes), all state of the stand-in's own components; references into the cloned tree point at the copies.</summary>
		internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool engine = t.Assembly == typeof(Object).Assembly;
					if (engine ? IsEvent(f.FieldType) : !Serialized(f)) continue;
					f.SetValue(to, engine ? Remap(f.GetValue(from), map) : CloneValue(f.GetValue(from), map));
				}
			if (from is Behaviour) ((Behaviour)to).enabled_ = ((Behaviour)from).enabled_;
		}

		private static bool IsEvent(Type t)
		{
			for (; t != null; t = t.BaseType) if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Events.UnityEvent<>)) return true;
			return false;
		}

		private static bool Serialized(FieldInfo f)
		{
			return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		private static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object, mapped;
			return !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped) ? mapped : v;
		}

		private static object CloneValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null || v is Object) return Remap(v, map);
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(CloneValue(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList && t.IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object i in (IList)v) l.Add(CloneValue(i, map));
				return l;
			}
			// A value of a class without [Serializable] is shared by reference between the
			// original and the clone. Unity does not serialize such a field, so a Unity clone
			// keeps what its own construction gives.
			if (!t.IsValueType && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
			object c = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) f.SetValue(c, CloneValue(f.GetValue(v), map));
			return c;
		}

		/// <summary>Trigger messages between BoxCollider2Ds (axis-aligned boxes in x/y) when one of the pair is a trigger and one has a Rigidbody2D.</summary>
		private static void Triggers2D()
		{
			List<BoxCollider2D> cols = behaviours_.OfType<BoxCollider2D>().Where(c => c && c.enabled && c.gameObject.activeInHierarchy).ToList();
			var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					BoxCollider2D a = cols[i], b = cols[j];
					if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger)) continue;
					if (!a.GetComponent<Rigidbody2D>() && !b.GetComponent<Rigidbody2D>()) continue;
					// Overlap here is between axis-aligned boxes, and edges that only touch do not
					// count. Unity's 2D physics also takes rotation into account and handles the
					// other collider shapes, none of which ever trigger here.
					if (a.WorldRect().Overlaps(b.WorldRect())) now.Add((a, b));
				}
			// Only Enter and Exit messages are sent. Unity also sends OnTriggerStay2D while a pair
			// keeps overlapping.
			foreach (var p in now) if (!touching_.Contains(p)) SendPair(p, "OnTriggerEnter2D");
			foreach (var p in touching_) if (!now.Contains(p)) SendPair(p, "OnTriggerExit2D");
			touching_.Clear();
			touching_.UnionWith(now);
		}

		private static void SendPair((BoxCollider2D a, BoxCollider2D b) p, string message)
		{
			foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
				if (self && other)
					foreach (Component c in self.gameObject.components_.ToArray())
						if (c is MonoBehaviour && c) Send(c, message, other);
		}
	}
}
