// Stand-in for Unity's Rect, Bounds, Ray, RaycastHit, Physics, Plane and GeometryUtility: the value types compute for real;
// a raycast hits the colliders' boxes (see Triggers).
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin { get { return x; } }
		// Moving the bottom edge keeps the top edge (yMax) where it is.
		public float yMin { get { return y; } set { height += y - value; y = value; } }
		public float yMax { get { return y + height; } }
		public float xMax { get { return x + width; } }
		public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } }
	}

	// An axis-aligned box: its center and half its size (extents).
	public struct Bounds
	{
		Vector3 _center, _extents;
		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

		public Vector3 center { get { return _center; } set { _center = value; } }
		public Vector3 extents { get { return _extents; } set { _extents = value; } }
		public Vector3 size { get { return _extents * 2f; } set { _extents = value * 0.5f; } }
		internal Vector3 min { get { return _center - _extents; } }
		public Vector3 max { get { return _center + _extents; } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			_center = (min + max) * 0.5f;
			_extents = (max - min) * 0.5f;
		}

		// Grows the box to hold the given point as well.
		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }

		// Grows the box to hold the given box as well.
		public void Encapsulate(Bounds b)
		{
			SetMinMax(Vector3.Min(min, b.min), Vector3.Max(max, b.max));
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		internal Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	public static class Physics
	{
		// The nearest collider box (as the trigger step sees it) the ray enters, from its origin on.
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float nearest = float.MaxValue;
			foreach (Collider c in Triggers.Colliders())
			{
				Bounds b = Triggers.WorldBox(c);
				float enter = 0f, exit = float.MaxValue;
				bool miss = false;
				for (int axis = 0; axis < 3 && !miss; axis++)
				{
					float o = At(ray.origin, axis), d = At(ray.direction, axis), min = At(b.min, axis), max = At(b.max, axis);
					if (Mathf.Abs(d) < 1e-6f)
					{
						miss = o < min || o > max;
						continue;
					}
					float t1 = (min - o) / d, t2 = (max - o) / d;
					enter = Mathf.Max(enter, Mathf.Min(t1, t2));
					exit = Mathf.Min(exit, Mathf.Max(t1, t2));
					miss = exit < enter;
				}
				if (!miss && enter < nearest)
				{
					nearest = enter;
					hit.collider = c;
				}
			}
			return hit.collider != null;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(new Ray(origin, direction), out hit); }

		static float At(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
	}

	// The points p with Dot(normal, p) + distance == 0; the normal points to the plane's inner side.
	public struct Plane
	{
		public Vector3 normal;
		public float distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
	}

	public static class GeometryUtility
	{
		// An orthographic camera's view: its four sides and its near plane, facing inward. The view
		// has no far end.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 right = t.rotation * Vector3.right, up = t.rotation * Vector3.up, forward = t.rotation * Vector3.forward;
			float h = camera.orthographicSize, w = h * camera.aspect;
			Vector3 p = t.position;
			return new Plane[] {
				new Plane(right, p - right * w), new Plane(-right, p + right * w),
				new Plane(up, p - up * h), new Plane(-up, p + up * h),
				new Plane(forward, p + forward * camera.nearClipPlane) };
		}

		// A box is seen unless it lies wholly on the outer side of one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 e = bounds.extents;
			foreach (Plane pl in planes)
			{
				float reach = e.x * Mathf.Abs(pl.normal.x) + e.y * Mathf.Abs(pl.normal.y) + e.z * Mathf.Abs(pl.normal.z);
				if (Vector3.Dot(pl.normal, bounds.center) + pl.distance + reach < 0f) return false;
			}
			return true;
		}
	}
}
