// Stand-in for Unity's Transform: the hierarchy (parent, children, Find) and the local position, rotation
// and scale, with world values worked out through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = new Quaternion { w = 1f };
		internal Vector3 _localScale = new Vector3(1f, 1f, 1f);

		internal Transform() { }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }

		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }

		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Vector3 position
		{
			get { return (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)_parent == null ? _localRotation : TMath.Mul(_parent.rotation, _localRotation); }
			set { _localRotation = (object)_parent == null ? value : TMath.Mul(TMath.Inverse(_parent.rotation), value); }
		}

		public Vector3 lossyScale
		{
			// Scales multiply axis by axis and ignore rotation, unlike Unity, where a rotated
			// child under a non-uniformly scaled parent reports skewed axes: with parent scale (2,
			// 1, 1) and a child turned 90 degrees about z, this gives (2, 1, 1) where Unity gives
			// about (1, 2, 1).
			get { return (object)_parent == null ? _localScale : TMath.Scale(_parent.lossyScale, _localScale); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return (object)_parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value); }
		}

		internal Transform Root
		{
			get
			{
				Transform t = this;
				while ((object)t._parent != null) t = t._parent;
				return t;
			}
		}

		public void SetParent(Transform parent)
		{
			if ((object)parent == (object)_parent) return;
			for (Transform p = parent; (object)p != null; p = p._parent)
				if (p == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = _go.activeInHierarchy;
			if ((object)_parent != null) _parent._children.Remove(this);
			_parent = parent;
			if ((object)parent != null) parent._children.Add(this);
			position = pos;
			rotation = rot;
			Vector3 ps = (object)parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
			_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			if (wasActive != _go.activeInHierarchy) Engine.HierarchyActiveChanged(_go, !wasActive);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public int childCount { get { return _children.Count; } }

		public Transform GetChild(int index) { return _children[index]; }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t._children)
				{
					if (c._go._name == part)
					{
						found = c;
						break;
					}
				}
				if ((object)found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		/// <summary>
		/// Enumerates a copy of the child list, so every child present at the start is visited even
		/// if the loop reparents some, unlike Unity's enumerator, which reads the live child list
		/// by index and skips children moved during the loop.
		/// </summary>
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = TMath.Add(TMath.Rotate(_localRotation, TMath.Scale(_localScale, p)), _localPosition);
			return (object)_parent == null ? v : _parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if ((object)_parent != null) p = _parent.InverseTransformPoint(p);
			Vector3 v = TMath.Rotate(TMath.Inverse(_localRotation), TMath.Sub(p, _localPosition));
			return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
		}

		public void Translate(Vector3 translation) { position = TMath.Add(position, TMath.Rotate(rotation, translation)); }

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public void Rotate(Vector3 eulerAngles) { _localRotation = TMath.Mul(_localRotation, TMath.Euler(eulerAngles)); }

		public void Rotate(Vector3 axis, float angle) { _localRotation = TMath.Mul(_localRotation, TMath.AngleAxis(axis, angle)); }
	}

	// Vector and quaternion arithmetic the Transform needs, on the fields alone.
	internal static class TMath
	{
		internal static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

		internal static Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

		internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		internal static Quaternion Q(float x, float y, float z, float w) { return new Quaternion { x = x, y = y, z = z, w = w }; }

		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return Q(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f) return Q(0f, 0f, 0f, 1f);
			return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			if (q.x == 0f && q.y == 0f && q.z == 0f) return v;
			Quaternion r = Mul(Mul(q, Q(v.x, v.y, v.z, 0f)), Inverse(q));
			return new Vector3(r.x, r.y, r.z);
		}

		internal static Quaternion AngleAxis(Vector3 axis, float angle)
		{
			double len = System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			if (len == 0.0) return Q(0f, 0f, 0f, 1f);
			double half = angle * System.Math.PI / 360.0, s = System.Math.Sin(half) / len;
			return Q((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)System.Math.Cos(half));
		}

		// Rotation about z, then x, then y (degrees), as Unity orders Euler angles.
		internal static Quaternion Euler(Vector3 e)
		{
			const float rad = (float)(System.Math.PI / 360.0);
			Quaternion qx = Q((float)System.Math.Sin(e.x * rad), 0f, 0f, (float)System.Math.Cos(e.x * rad));
			Quaternion qy = Q(0f, (float)System.Math.Sin(e.y * rad), 0f, (float)System.Math.Cos(e.y * rad));
			Quaternion qz = Q(0f, 0f, (float)System.Math.Sin(e.z * rad), (float)System.Math.Cos(e.z * rad));
			return Mul(Mul(qy, qx), qz);
		}
	}
}
