// Stand-in for Unity's GameObject: a named node holding a Transform and components; SetActive drives the
// components' OnEnable/OnDisable, Find/GetComponent*/AddComponent search and grow it, SendMessage calls a
// method of its components by reflection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _live;	// in the scene (false for a prefab loaded by Resources, or a copy being built)
		internal bool _keep;	// DontDestroyOnLoad
		internal bool _dying;
		internal string _tag = "Untagged";

		/// <summary>
		/// Any int is kept as the layer in this stub, unlike Unity, which accepts only layers 0 to
		/// 31.
		/// </summary>
		public int layer;

		/// <summary>
		/// Any string is taken as the tag here, because this stub has no list of defined tags;
		/// Unity throws when the tag is not defined.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value; } }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool live)
		{
			_name = name;
			_transform = new Transform();
			_transform._go = this;
			_components.Add(_transform);
			_live = live;
			if (live) Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return _transform; } }

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; (object)t != null; t = t._parent)
					if (!t._go._activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (_destroyed || _activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) Engine.HierarchyActiveChanged(this, !was);
		}

		public static GameObject Find(string name)
		{
			return Engine.FindByName(name);
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)Engine.AddComponent(this, typeof(T));
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
				if (c is T) return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in _components)
				if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			List<T> list = new List<T>();
			Collect(list, false, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive, false);
			return list.ToArray();
		}

		internal void Collect<T>(List<T> list, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in _components)
			{
				if (c is T)
				{
					list.Add((T)(object)c);
					if (firstOnly) return;
				}
			}
			foreach (Transform child in _transform._children.ToArray())
			{
				child._go.Collect(list, includeInactive, firstOnly);
				if (firstOnly && list.Count > 0) return;
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; (object)t != null; t = t._parent)
			{
				T found = t._go.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
