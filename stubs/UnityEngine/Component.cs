// Stand-in for Unity's Component, Behaviour and ScriptableObject: a component belongs to one GameObject
// and reaches its siblings, tag and messages through it; a Behaviour can be enabled and disabled.
using System;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject { get { return _go; } }

		public Transform transform { get { return (object)_go == null ? null : _go._transform; } }

		public override string name
		{
			get { return (object)_go == null ? _name : _go._name; }
			set { if ((object)_go == null) _name = value; else _go._name = value; }
		}

		/// <summary>
		/// An undefined tag simply gives false here; Unity throws for a tag missing from the
		/// project's tag list.
		/// </summary>
		public bool CompareTag(string tag) { return _go._tag == tag; }

		public Component GetComponent(Type type) { return _go.GetComponent(type); }

		public T GetComponent<T>() { return _go.GetComponent<T>(); }

		public T[] GetComponents<T>() { return _go.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _go.GetComponentsInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { _go.SendMessage(methodName); }

		public void SendMessage(string methodName, object value) { _go.SendMessage(methodName, value); }

		public void SendMessage(string methodName, SendMessageOptions options) { _go.SendMessage(methodName, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { _go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		/// <summary>
		/// Internal here, while Unity's Behaviour exposes it publicly, so game code cannot read it.
		/// </summary>
		internal bool isActiveAndEnabled { get { return _enabled && (object)_go != null && _go.activeInHierarchy; } }

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				Engine.EnabledChanged(this);
			}
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T so = (T)Activator.CreateInstance(typeof(T), true);
			so._name = string.Empty;
			Engine.CallMessage(so, "Awake");
			Engine.CallMessage(so, "OnEnable");
			return so;
		}
	}
}
