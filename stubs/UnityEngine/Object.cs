// Stand-in for Unity's UnityEngine.Object: the base of every engine object. Keeps its name; a destroyed
// object compares equal to null and converts to false; Destroy, Instantiate (copies a GameObject with its
// children and its components' fields), DontDestroyOnLoad and FindObjectOfType(s) work on the objects
// the frame loop (Engine.cs) keeps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Objects compare by reference, except that a destroyed one equals null, so the null checks in
	/// the game's scripts see it as gone. Destroy, Instantiate and the Find calls go through
	/// Engine. CloneMembers makes a shallow, not-destroyed copy named with "(Clone)".
	/// </summary>
	public class Object
	{
		internal string _name;
		internal bool _destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }

		public HideFlags hideFlags { get; set; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other)
		{
			if (other == null) return this == null;
			Object o = other as Object;
			return (object)o != null && this == o;
		}

		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null, bn = (object)b == null;
			if (an && bn) return true;
			if (bn) return a._destroyed;
			if (an) return b._destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public static void Destroy(Object obj)
		{
			if (obj == null) return;
			Engine.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			go._transform.Root._go._keep = true;
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, position, rotation);
		}

		internal Object CloneMembers()
		{
			Object copy = (Object)MemberwiseClone();
			copy._destroyed = false;
			copy._name = _name + "(Clone)";
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindAll(type)) return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = new List<Object>();
			list.AddRange(Engine.FindAll(type));
			Object[] result = (Object[])Array.CreateInstance(type, list.Count);
			list.CopyTo(result);
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}
}
