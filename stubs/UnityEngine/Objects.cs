// Stand-in for UnityEngine (not the engine): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Serialization
{
	/// <summary>
	/// The old name is dropped here, unlike Unity's attribute, which keeps it and exposes it
	/// through an oldName property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }

	public class Object
	{
		internal bool destroyed_;
		private string name_ = string.Empty;

		public Object() { Engine.Register(this); }

		public virtual string name { get { return name_; } set { name_ = value; } }

		// Unity's "fake null": a destroyed object equals null and tests false.
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed_; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = !a, bn = !b;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && !this; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destruction happens at the end of the current frame (Engine.Step), as in Unity.</summary>
		public static void Destroy(Object obj) { if (obj) Engine.QueueDestroy(obj); }

		public static Object Instantiate(Object original)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			Object copy = original.Clone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		internal virtual Object Clone()
		{
			Object c = (Object)MemberwiseClone();
			Engine.Register(c);
			return c;
		}

		/// <summary>Tears the object down now; GameObject and Component send their messages.</summary>
		internal virtual void DestroyNow()
		{
			destroyed_ = true;
			Engine.Unregister(this);
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components_ = new List<Component>();
		private bool active_ = true;
		internal bool inScene_ = true;
		private Transform transform_;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			inScene_ = inScene;
			transform_ = AddComponent<Transform>();
		}

		public Transform transform { get { return transform_; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which rejects a tag that is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return active_; } }
		public bool activeInHierarchy { get { return this && inScene_ && active_ && (transform_ == null || transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active_ == value) return;
			bool was = activeInHierarchy;
			active_ = value;
			if (was != activeInHierarchy) Engine.HierarchyActivated(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject_ = this;
			components_.Add(c);
			if (activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components_.FirstOrDefault(c => c && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return components_.Where(c => c && c is T).Cast<T>().ToArray(); }

		public void SendMessage(string methodName)
		{
			bool sent = false;
			foreach (Component c in components_.ToArray())
				if (c is MonoBehaviour && c) sent |= Engine.Send(c, methodName);
			if (!sent) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') >= 0)
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
				{
					Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
					if (t && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Engine.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
		}

		internal override Object Clone()
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(map, null);
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) Engine.CopyFields(kv.Key, kv.Value, map);
			if (copy.activeInHierarchy) Engine.HierarchyActivated(copy, true);
			return copy;
		}

		private GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
		{
			GameObject g = new GameObject(name, false);
			map[this] = g;
			map[transform_] = g.transform_;
			g.layer = layer; g.tag = tag; g.active_ = active_;
			if (parent) g.transform_.SetParentRaw(parent);
			g.transform_.CopyLocal(transform_);
			foreach (Component c in components_)
				if (c && !(c is Transform))
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.gameObject_ = g;
					g.components_.Add(n);
					map[c] = n;
				}
			foreach (Transform child in transform_.children_.ToArray()) child.gameObject.CloneTree(map, g.transform_);
			g.inScene_ = true;
			return g;
		}

		internal override void DestroyNow()
		{
			if (destroyed_) return;
			if (activeInHierarchy) Engine.HierarchyActivated(this, false);
			destroyed_ = true;
			foreach (Transform child in transform_.children_.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in components_.ToArray()) c.DestroyNow();
			if (!ReferenceEquals(transform_.parent, null)) transform_.parent.children_.Remove(transform_);
			base.DestroyNow();
		}
	}

	public class Component : Object
	{
		internal GameObject gameObject_;
		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_ == null ? null : gameObject_.transform; } }
		public override string name { get { return gameObject_ == null ? base.name : gameObject_.name; } set { if (gameObject_ != null) gameObject_.name = value; } }
		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }
		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
		public void SendMessage(string methodName) { gameObject_.SendMessage(methodName); }
		public Renderer renderer { get { return gameObject_.GetComponent<Renderer>(); } }
		public GUIText guiText { get { return gameObject_.GetComponent<GUIText>(); } }
		public Camera camera { get { return gameObject_.GetComponent<Camera>(); } }
		public Collider collider { get { return gameObject_.GetComponent<Collider>(); } }

		internal override Object Clone() { return ((GameObject)Instantiate(gameObject_)).GetComponent(GetType()); }

		internal override void DestroyNow()
		{
			if (destroyed_) return;
			// Destroying a Transform here destroys its whole game object, unlike Unity, which
			// refuses to destroy a Transform and logs an error asking for the GameObject to be
			// destroyed instead.
			if (this is Transform && gameObject_ && !gameObject_.destroyed_) { gameObject_.DestroyNow(); return; }
			if (this is Behaviour) Engine.Deactivate((Behaviour)this);
			if (this is MonoBehaviour && ((MonoBehaviour)this).awoken_) Engine.Send(this, "OnDestroy");
			if (gameObject_ != null) gameObject_.components_.Remove(this);
			base.DestroyNow();
		}
	}

	public class Behaviour : Component
	{
		internal bool enabled_ = true;
		internal bool awoken_, enabledSent_;
		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				if (value && gameObject_ != null && gameObject_.activeInHierarchy) Engine.Awaken(this);
				else if (!value) Engine.Deactivate(this);
			}
		}
		public bool isActiveAndEnabled { get { return enabled_ && gameObject_ != null && gameObject_.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started_;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException("routine");
			Coroutine c = new Coroutine(this, routine);
			if (!isActiveAndEnabled)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				c.done_ = true;
				return c;
			}
			Engine.coroutines_.Add(c);
			c.Advance();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines_.Where(c => c.owner_ == this)) c.done_ = true;
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = CreateRaw(type);
			// Only OnEnable is sent here, unlike Unity, which calls Awake on the new instance
			// before OnEnable.
			Engine.Send(o, "OnEnable");
			return o;
		}
		internal static ScriptableObject CreateRaw(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		internal override Object Clone() { Object c = base.Clone(); Engine.Send(c, "OnEnable"); return c; }

		internal override void DestroyNow()
		{
			if (destroyed_) return;
			Engine.Send(this, "OnDisable");
			Engine.Send(this, "OnDestroy");
			base.DestroyNow();
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children_ = new List<Transform>();
		private Transform parent_;
		private Vector3 localPosition_, localScale_ = Vector3.one, euler_;
		private Quaternion localRotation_ = Quaternion.identity;

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; euler_ = value.eulerAngles; } }
		public Vector3 localEulerAngles { get { return euler_; } set { euler_ = value; localRotation_ = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parent_ ? parent_.TransformPoint(localPosition_) : localPosition_; }
			set { localPosition_ = parent_ ? parent_.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return parent_ ? parent_.rotation * localRotation_ : localRotation_; }
			set { localRotation = parent_ ? Quaternion.Inverse(parent_.rotation) * value : value; }
		}
		public Vector3 lossyScale { get { return parent_ ? Vector3.Scale(parent_.lossyScale, localScale_) : localScale_; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition_ + localRotation_ * Vector3.Scale(localScale_, p);
			return parent_ ? parent_.TransformPoint(v) : v;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(localRotation_) * ((parent_ ? parent_.InverseTransformPoint(p) : p) - localPosition_);
			return new Vector3(Div(v.x, localScale_.x), Div(v.y, localScale_.y), Div(v.z, localScale_.z));
		}
		private static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		/// <summary>Setting the parent keeps the world position, rotation and (approximately) scale, as Unity does.</summary>
		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (p == parent_) return;
			for (Transform t = p; t; t = t.parent_) if (t == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = gameObject_.activeInHierarchy;
			SetParentRaw(p);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (was != gameObject_.activeInHierarchy) Engine.HierarchyActivated(gameObject_, !was);
		}
		internal void SetParentRaw(Transform p)
		{
			if (parent_) parent_.children_.Remove(this);
			parent_ = p;
			if (p) p.children_.Add(this);
		}
		internal void CopyLocal(Transform t)
		{
			localPosition_ = t.localPosition_; localScale_ = t.localScale_; localRotation_ = t.localRotation_; euler_ = t.euler_;
		}

		public int childCount { get { return children_.Count; } }
		public Transform GetChild(int index) { return children_[index]; }
		public Transform root { get { return parent_ ? parent_.root : this; } }
		public IEnumerator GetEnumerator() { return children_.ToList().GetEnumerator(); }

		/// <summary>Finds a descendant by a slash separated path of child names.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.children_.FirstOrDefault(c => c && c.gameObject.name == part);
				if (!t) return null;
			}
			return t;
		}
	}
}
