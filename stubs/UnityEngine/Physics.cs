// Stand-in for UnityEngine (not the engine): colliders with real ray tests (boxes, meshes) and 2D boxes for triggers.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 n;
			if (!enabled || !gameObject.activeInHierarchy || !Hit(ray, out t, out n) || t < 0 || t > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, normal = n, collider = this };
			return true;
		}

		internal virtual bool Hit(Ray ray, out float t, out Vector3 normal) { t = 0; normal = Vector3.zero; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>
		/// Slab test on the box placed in world space (axes from the rotation, extents from the lossy scale), so a box flat
		/// on one axis (size or scale 0, as UI colliders often are) is hit as a plane; a ray along a flat axis hits it.
		/// </summary>
		internal override bool Hit(Ray ray, out float t, out Vector3 normal)
		{
			Quaternion rot = transform.rotation;
			Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale), dir = ray.direction.normalized;
			Vector3[] axes = { rot * new Vector3(1, 0, 0), rot * new Vector3(0, 1, 0), rot * Vector3.forward };
			float[] hh = { Math.Abs(s.x) / 2, Math.Abs(s.y) / 2, Math.Abs(s.z) / 2 };
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = 2;
			const float eps = 1e-4f;
			for (int i = 0; i < 3; i++)
			{
				float o = Vector3.Dot(ray.origin - c, axes[i]), d = Vector3.Dot(dir, axes[i]);
				if (Math.Abs(d) < 1e-9f)
				{
					if (o < -hh[i] - eps || o > hh[i] + eps) { t = 0; normal = Vector3.zero; return false; }
					continue;
				}
				float t1 = (-hh[i] - o) / d, t2 = (hh[i] - o) / d;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				if (t2 < tmax) tmax = t2;
			}
			t = tmin;
			normal = -Math.Sign(Vector3.Dot(dir, axes[axis])) * axes[axis];
			return tmax >= tmin - eps && tmin >= 0;
		}
	}

	public class MeshCollider : Collider
	{
		private Mesh mesh_;
		private Vector3[] vertices_ = new Vector3[0];
		private int[] triangles_ = new int[0];

		/// <summary>The mesh is read when assigned (assigning the same mesh again does not re-read it, assigning null first does).</summary>
		public Mesh sharedMesh
		{
			get { return mesh_; }
			set
			{
				if (ReferenceEquals(value, mesh_)) return;
				mesh_ = value;
				vertices_ = value ? value.vertices : new Vector3[0];
				triangles_ = value ? value.triangles : new int[0];
			}
		}

		/// <summary>Two-sided ray/triangle test (Moller-Trumbore) on the triangles placed by the transform.</summary>
		internal override bool Hit(Ray ray, out float t, out Vector3 normal)
		{
			t = float.PositiveInfinity;
			normal = Vector3.zero;
			for (int i = 0; i + 2 < triangles_.Length; i += 3)
			{
				Vector3 a = transform.TransformPoint(vertices_[triangles_[i]]), b = transform.TransformPoint(vertices_[triangles_[i + 1]]), c = transform.TransformPoint(vertices_[triangles_[i + 2]]);
				Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f) continue;
				Vector3 s = ray.origin - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0 || u > 1) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(ray.direction, q) / det;
				if (v < 0 || u + v > 1) continue;
				float d = Vector3.Dot(e2, q) / det;
				if (d >= 0 && d < t) { t = d; normal = Vector3.Cross(e1, e2).normalized; }
			}
			return !float.IsPositiveInfinity(t);
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 center { get; set; }
		public Vector2 offset { get { return center; } set { center = value; } }

		/// <summary>The box in world x/y (rotation ignored, scaled by lossyScale).</summary>
		internal Rect WorldRect()
		{
			Vector3 c = transform.TransformPoint(new Vector3(center.x, center.y, 0));
			Vector3 s = transform.lossyScale;
			float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
			return new Rect(c.x - w / 2, c.y - h / 2, w, h);
		}
	}

	public class Rigidbody2D : Component
	{
		public float gravityScale { get; set; } = 1f;
		public bool fixedAngle { get; set; }
	}
}
