using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Extension helpers for transforms, game objects, vectors, tables and lists: single position and
/// scale components, child lookup by name, pooling, vector arithmetic.
/// </summary>
public static class KyExtension
{
	/// <summary>
	/// A hidden pooled object sits at factor times this distance on x, out of every view.
	/// </summary>
	public const float kDEACTIVE_DISTANCE = 10000f;

	#region Transform
	public static void SetLocalX(this Transform t, float x)
	{
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(x, p.y, p.z);
	}

	public static void SetLocalY(this Transform t, float y)
	{
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(p.x, y, p.z);
	}

	public static void SetLocalZ(this Transform t, float z)
	{
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(p.x, p.y, z);
	}

	public static void AddLocalX(this Transform t, float dx)
	{
		t.SetLocalX(t.localPosition.x + dx);
	}

	public static void AddLocalY(this Transform t, float dy)
	{
		t.SetLocalY(t.localPosition.y + dy);
	}

	public static void AddLocalZ(this Transform t, float dz)
	{
		t.SetLocalZ(t.localPosition.z + dz);
	}

	/// <summary>
	/// Sets the world z, leaving x and y.
	/// </summary>
	public static void SetZ(this Transform t, float z)
	{
		Vector3 p = t.position;
		t.position = new Vector3(p.x, p.y, z);
	}

	public static void SetScaleX(this Transform t, float x)
	{
		Vector3 s = t.localScale;
		t.localScale = new Vector3(x, s.y, s.z);
	}

	public static void SetScaleY(this Transform t, float y)
	{
		Vector3 s = t.localScale;
		t.localScale = new Vector3(s.x, y, s.z);
	}

	public static void SetScaleZ(this Transform t, float z)
	{
		Vector3 s = t.localScale;
		t.localScale = new Vector3(s.x, s.y, z);
	}

	/// <summary>
	/// Zero local position and rotation, unit scale.
	/// </summary>
	public static void Reset(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static float LocalZ(this Transform t)
	{
		return t.localPosition.z;
	}

	/// <summary>
	/// The first object of that name anywhere below t, or null.
	/// </summary>
	public static GameObject GetChild(this Transform t, string name)
	{
		foreach (Transform child in t) {
			if (child.name == name) {
				return child.gameObject;
			}
			GameObject found = child.GetChild(name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The direct child of that name, or the first direct child when name is null; null when there
	/// is none.
	/// </summary>
	public static GameObject GetChild1Depth(this Transform t, string name = null)
	{
		foreach (Transform child in t) {
			if (name == null || child.name == name) {
				return child.gameObject;
			}
		}
		return null;
	}

	public static Transform[] GetChildren1Depth(this Transform t)
	{
		Transform[] children = new Transform[t.childCount];
		for (int i = 0; i < children.Length; i++) {
			children[i] = t.GetChild(i);
		}
		return children;
	}
	#endregion

	#region GameObject
	public static void SetLocalX(this GameObject go, float x)
	{
		go.transform.SetLocalX(x);
	}

	public static void SetLocalY(this GameObject go, float y)
	{
		go.transform.SetLocalY(y);
	}

	public static void SetLocalZ(this GameObject go, float z)
	{
		go.transform.SetLocalZ(z);
	}

	public static float LocalX(this GameObject go)
	{
		return go.transform.localPosition.x;
	}

	public static float LocalY(this GameObject go)
	{
		return go.transform.localPosition.y;
	}

	public static float LocalZ(this GameObject go)
	{
		return go.transform.localPosition.z;
	}

	public static Vector2 LocalXY(this GameObject go)
	{
		return go.transform.localPosition.GetXY();
	}

	public static GameObject GetChild(this GameObject go, string name)
	{
		return go.transform.GetChild(name);
	}

	public static GameObject GetChild1Depth(this GameObject go, string name = null)
	{
		return go.transform.GetChild1Depth(name);
	}

	/// <summary>
	/// The component on the object of that name below go, or null.
	/// </summary>
	public static T GetChildComponent<T>(this GameObject go, string name) where T : Component
	{
		GameObject child = go.GetChild(name);
		return child == null ? null : child.GetComponent<T>();
	}

	/// <summary>
	/// Hides the object by moving it out of view rather than deactivating it; its local x becomes
	/// factor times kDEACTIVE_DISTANCE.
	/// </summary>
	public static void SetDeactive(this GameObject go, float factor = -1f)
	{
		go.transform.SetLocalX(factor * kDEACTIVE_DISTANCE);
	}

	public static GameObjectPoolItem GetPoolItem(this GameObject go)
	{
		return go.GetComponent<GameObjectPoolItem>();
	}

	/// <summary>
	/// Gives a pooled object back to its pool; an object from no pool is destroyed.
	/// </summary>
	public static void ReleasePoolItem(this GameObject go)
	{
		GameObjectPoolItem item = go.GetPoolItem();
		if (item != null && item.PoolContext != null) {
			item.Release();
		}
		else {
			UnityEngine.Object.Destroy(go);
		}
	}

	public static void SetChildAlpha(this GameObject go, float alpha)
	{
		tk2dUtill.SetChildAlpha(go, alpha);
	}

	public static void SetLayerRecursively(this GameObject go, string layer_name)
	{
		int layer = LayerMask.NameToLayer(layer_name);
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) {
			t.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Particle systems do not follow their transform's scale: each one below go gets its start
	/// size and speed multiplied by its world x scale, and the shader when one is given.
	/// </summary>
	public static void FixChildrenParticleSystemScaling(this GameObject go, Shader shader = null)
	{
		foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true)) {
			float scale = Mathf.Abs(ps.transform.lossyScale.x);
			ps.startSize *= scale;
			ps.startSpeed *= scale;
			if (shader != null && ps.renderer != null) {
				ps.renderer.material.shader = shader;
			}
		}
	}

	static Dictionary<ParticleSystem, Vector2> _particleStart = new Dictionary<ParticleSystem, Vector2>();

	/// <summary>
	/// One particle system's start size and speed set to the values it had at its first fix times
	/// its world x scale, so a pooled effect fixed on every grab is not scaled again and again.
	/// </summary>
	public static void FixScaling(this ParticleSystem ps)
	{
		Vector2 start;
		if (!_particleStart.TryGetValue(ps, out start)) {
			start = new Vector2(ps.startSize, ps.startSpeed);
			_particleStart[ps] = start;
		}
		float scale = Mathf.Abs(ps.transform.lossyScale.x);
		ps.startSize = start.x * scale;
		ps.startSpeed = start.y * scale;
	}
	#endregion

	#region Vector
	public static Vector3 ToXYN(this Vector2 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	public static Vector3 ToXY0(this Vector2 v)
	{
		return new Vector3(v.x, v.y, 0f);
	}

	public static Vector2 GetXY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static Vector3 AddXY(this Vector3 v, Vector2 d)
	{
		return new Vector3(v.x + d.x, v.y + d.y, v.z);
	}

	public static Vector2 MulEach(this Vector2 a, Vector2 b)
	{
		return new Vector2(a.x * b.x, a.y * b.y);
	}

	public static Vector3 MulEach(this Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public static Vector2 DivEach(this Vector2 a, Vector2 b)
	{
		return new Vector2(a.x / b.x, a.y / b.y);
	}

	/// <summary>
	/// Rotated counter-clockwise by degree.
	/// </summary>
	public static Vector2 Rotate(this Vector2 v, float degree)
	{
		float rad = degree * Mathf.Deg2Rad;
		float cos = Mathf.Cos(rad);
		float sin = Mathf.Sin(rad);
		return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
	}

	public static Vector2 Invert(this Vector2 v)
	{
		return new Vector2(-v.x, -v.y);
	}

	public static Vector2 InvertX(this Vector2 v)
	{
		return new Vector2(-v.x, v.y);
	}

	/// <summary>
	/// The collider's box in its parent's space: its size around its centre, moved by the
	/// object's local x and y.
	/// </summary>
	public static Rect ToRectWithLocalXY(this BoxCollider c)
	{
		Vector3 p = c.transform.localPosition;
		Vector3 center = c.center;
		Vector3 size = c.size;
		return new Rect(p.x + center.x - size.x / 2f, p.y + center.y - size.y / 2f, size.x, size.y);
	}

	/// <summary>
	/// The left bottom corner.
	/// </summary>
	public static Vector2 LB(this Rect r)
	{
		return new Vector2(r.xMin, r.yMin);
	}

	/// <summary>
	/// Position and size multiplied by s on each axis, e.g. a 0..1 texture rect to pixels.
	/// </summary>
	public static Rect Scale(this Rect r, Vector2 s)
	{
		return new Rect(r.x * s.x, r.y * s.y, r.width * s.x, r.height * s.y);
	}

	/// <summary>
	/// Angle from +x, counter-clockwise, in degrees.
	/// </summary>
	public static float ToDegree(this Vector2 v)
	{
		return (float)Math.Atan2(v.y, v.x) * Mathf.Rad2Deg;
	}
	#endregion

	#region Collections
	public static string[] GetKeyArray(this Hashtable h)
	{
		return DashExtension.GetKeyArray(h);
	}

	/// <summary>
	/// Copies every entry of src over this table; keys src lacks stay.
	/// </summary>
	public static void CopyMergeFrom(this Hashtable h, Hashtable src)
	{
		if (src == null) {
			return;
		}
		foreach (DictionaryEntry e in src) {
			h[e.Key] = e.Value;
		}
	}

	/// <summary>
	/// The entries as text, one "key : value" a line, nested tables and lists indented.
	/// </summary>
	public static string Print(this Hashtable h)
	{
		StringBuilder sb = new StringBuilder();
		PrintValue(sb, h, 0);
		return sb.ToString();
	}

	static void PrintValue(StringBuilder sb, object o, int depth)
	{
		string indent = new string('\t', depth);
		if (o is Hashtable) {
			foreach (DictionaryEntry e in (Hashtable)o) {
				sb.Append(indent).Append(e.Key).Append(" : ");
				if (e.Value is Hashtable || e.Value is ArrayList) {
					sb.Append('\n');
					PrintValue(sb, e.Value, depth + 1);
				}
				else {
					sb.Append(e.Value).Append('\n');
				}
			}
		}
		else if (o is ArrayList) {
			foreach (object v in (ArrayList)o) {
				if (v is Hashtable || v is ArrayList) {
					PrintValue(sb, v, depth + 1);
				}
				else {
					sb.Append(indent).Append(v).Append('\n');
				}
			}
		}
	}

	public static T[] ArrayList2Array<T>(this ArrayList list)
	{
		return KyUtil.ArrayList2Array<T>(list);
	}

	public static bool IsNullStr(this string s)
	{
		return string.IsNullOrEmpty(s);
	}

	public static List<T> Clone<T>(this List<T> list)
	{
		return new List<T>(list);
	}

	/// <summary>
	/// Adds the item unless the list holds it already; true when added.
	/// </summary>
	public static bool AddUnique<T>(this List<T> list, T item)
	{
		if (list.Contains(item)) {
			return false;
		}
		list.Add(item);
		return true;
	}

	/// <summary>
	/// Adds each item the list does not hold yet.
	/// </summary>
	public static void AddRangeUnique<T>(this List<T> list, IEnumerable<T> items)
	{
		foreach (T item in items) {
			list.AddUnique(item);
		}
	}

	/// <summary>
	/// Removes and returns the first item, the list used as a queue.
	/// </summary>
	public static T Dequeue<T>(this List<T> list)
	{
		T item = list[0];
		list.RemoveAt(0);
		return item;
	}

	public static void SwapList<T>(this List<T> list, int i, int j)
	{
		KyUtil.SwapList(list, i, j);
	}

	/// <summary>
	/// Counts from the end: 0 is the last item, 1 the one before it.
	/// </summary>
	public static T Backward<T>(this List<T> list, int index)
	{
		return list[list.Count - 1 - index];
	}

	/// <summary>
	/// count items from start, joined with the separator.
	/// </summary>
	public static string JoinString(this IList<string> list, int start, int count, string separator)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = start; i < start + count; i++) {
			if (i > start) {
				sb.Append(separator);
			}
			sb.Append(list[i]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Puts the items in a random order, in place.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// An item picked at random; the default value for an empty list.
	/// </summary>
	public static T GetRandom<T>(this IList<T> list)
	{
		if (list.Count == 0) {
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static int IndexOf<T>(IEnumerable<T> list, T item)
	{
		int index = 0;
		foreach (T t in list) {
			if (EqualityComparer<T>.Default.Equals(t, item)) {
				return index;
			}
			index++;
		}
		return -1;
	}

	public static object[] ToObjectArray<T>(List<T> list)
	{
		object[] result = new object[list.Count];
		for (int i = 0; i < list.Count; i++) {
			result[i] = list[i];
		}
		return result;
	}
	#endregion

	/// <summary>
	/// Runs the job once after delay_sec.
	/// </summary>
	public static void DelayedJob(float delay_sec, VoidDelegate job)
	{
		MuInterval.SetUnique((runcount) => job(), delay_sec, 1);
	}
}
