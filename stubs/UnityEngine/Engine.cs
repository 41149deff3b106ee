// Stand-in for Unity's player loop: keeps the live objects and behaviours, calls their messages by name,
// steps coroutines, Invokes and the physics triggers (Triggers), sends OnMouseDown to what the mouse presses, destroys, copies (Instantiate) and loads scenes. EngineHost drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal enum Phase { Outside, Frame, EndOfFrame }

		internal static Phase _phase;
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
		static readonly List<Object> PendingDestroy = new List<Object>();
		static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();
		internal static string PendingScene;
		internal static AsyncOperation PendingSceneOp;

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float At;
		}

		// ---- messages by name

		// A method taking one parameter is chosen only when the value sent fits it (a button sends itself, so an
		// overload taking another type is passed over for the one taking nothing).
		static MethodInfo FindMethod(Type type, string name, bool oneArg, object value = null)
		{
			string key = type.AssemblyQualifiedName + ":" + name + (oneArg ? ":1" : ":0") + (value == null ? "" : ":" + value.GetType().FullName);
			MethodInfo found;
			if (Methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 && found == null) found = m;
					if (n == 1 && oneArg && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
					{
						found = m;
						break;
					}
				}
			}
			Methods[key] = found;
			return found;
		}

		internal static object Call(object target, MethodInfo m, object arg)
		{
			try
			{
				object[] args = null;
				if (m.GetParameters().Length == 1)
				{
					Type pt = m.GetParameters()[0].ParameterType;
					args = new object[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
				}
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static object CallMessage(object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, false);
			return m == null ? null : Call(target, m, null);
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go._components.ToArray())
			{
				if (!(c is MonoBehaviour) || c._destroyed) continue;
				MethodInfo m = FindMethod(c.GetType(), name, true, value);
				if (m == null) continue;
				received = true;
				Call(c, m, value);
			}
			return received;
		}

		// ---- objects and components

		internal static void Register(GameObject go) { Objects.Add(go); }

		internal static object Create(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform)) return null;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in rc._types)
					if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
			}
			Component c = (Component)Create(type);
			c._go = go;
			go._components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && go._live)
			{
				Behaviours.Add(mb);
				if (go.activeInHierarchy) Activate(mb);
			}
			return c;
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb._awoken)
			{
				mb._awoken = true;
				CallMessage(mb, "Awake");
			}
			if (mb._enabled && !mb._destroyed && mb._go.activeInHierarchy) CallMessage(mb, "OnEnable");
		}

		static void Deactivate(MonoBehaviour mb)
		{
			StopCoroutines(mb, null, null);
			if (mb._awoken && mb._enabled) CallMessage(mb, "OnDisable");
		}

		static List<GameObject> Subtree(GameObject go)
		{
			List<GameObject> list = new List<GameObject>();
			Stack<Transform> todo = new Stack<Transform>();
			todo.Push(go._transform);
			while (todo.Count > 0)
			{
				Transform t = todo.Pop();
				list.Add(t._go);
				for (int i = t._children.Count - 1; i >= 0; i--) todo.Push(t._children[i]);
			}
			return list;
		}

		internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
		{
			if (!go._live) return;
			foreach (GameObject g in Subtree(go))
			{
				if (g._destroyed || g.activeInHierarchy != nowActive) continue;
				bool below = true;
				for (Transform t = g._transform; (object)t != (object)go._transform; t = t._parent)
					if (!t._go._activeSelf) below = false;
				if (!below) continue;
				foreach (Component c in g._components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb._destroyed || g.activeInHierarchy != nowActive) continue;
					if (nowActive) Activate(mb);
					else Deactivate(mb);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb._destroyed || !mb._go._live || !mb._go.activeInHierarchy) return;
			if (mb._enabled) Activate(mb);
			else if (mb._awoken) CallMessage(mb, "OnDisable");
		}

		internal static GameObject FindByName(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Objects)
				{
					if (go._destroyed || (object)go._transform._parent != null || go._name != first) continue;
					Transform t = slash < 0 ? go._transform : go._transform.Find(path.Substring(slash + 1));
					if ((object)t != null && t._go.activeInHierarchy) return t._go;
				}
				return null;
			}
			foreach (GameObject go in Objects)
				if (!go._destroyed && go._name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in Objects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go._components.ToArray())
					if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---- destruction

		internal static void QueueDestroy(Object obj) { PendingDestroy.Add(obj); }

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			// Destroying a Transform is silently ignored here; Unity also refuses it but logs an
			// error.
			if (obj is Transform) return;
			Component c = obj as Component;
			if ((object)c == null)
			{
				obj._destroyed = true;
				return;
			}
			if (c._go._components.Contains(c))
			{
				c._go._components.Remove(c);
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && c._go._live)
				{
					if (c._go.activeInHierarchy) Deactivate(mb);
					if (mb._awoken) CallMessage(mb, "OnDestroy");
					Forget(mb);
				}
			}
			c._destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go._dying) return;
			List<GameObject> all = Subtree(go);
			foreach (GameObject g in all) g._dying = true;
			if (go._live)
			{
				List<MonoBehaviour> active = new List<MonoBehaviour>();
				foreach (GameObject g in all)
					if (g.activeInHierarchy)
						foreach (Component c in g._components)
							if (c is MonoBehaviour) active.Add((MonoBehaviour)c);
				foreach (MonoBehaviour mb in active) Deactivate(mb);
				foreach (GameObject g in all)
				{
					foreach (Component c in g._components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb._awoken) CallMessage(mb, "OnDestroy");
						if (mb != null) Forget(mb);
					}
				}
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g._components) c._destroyed = true;
				g._destroyed = true;
			}
			Transform p = go._transform._parent;
			if ((object)p != null) p._children.Remove(go._transform);
		}

		static void Forget(MonoBehaviour mb)
		{
			StopCoroutines(mb, null, null);
			CancelInvokes(mb);
		}

		// ---- Instantiate

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if ((object)src == null && original is Component) src = ((Component)original)._go;
			if ((object)src == null) return original.CloneMembers();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(src, null, map);
			copy._name = src._name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
			}
			if (position.HasValue)
			{
				copy._transform._localPosition = position.Value;
				copy._transform._localRotation = rotation.Value;
			}
			MakeLive(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src._name, false);
			go._activeSelf = src._activeSelf;
			go._tag = src._tag;
			go.layer = src.layer;
			map[src] = go;
			map[src._transform] = go._transform;
			go._transform._localPosition = src._transform._localPosition;
			go._transform._localRotation = src._transform._localRotation;
			go._transform._localScale = src._transform._localScale;
			if ((object)parent != null)
			{
				go._transform._parent = parent;
				parent._children.Add(go._transform);
			}
			foreach (Component c in src._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component n = (Component)Create(c.GetType());
				n._go = go;
				if (c is Behaviour) ((Behaviour)n)._enabled = ((Behaviour)c)._enabled;
				go._components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src._transform._children)
				CopyTree(child._go, go._transform, map);
			return go;
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
		}

		// A field Unity would keep in a prefab: public or [SerializeField], not [NonSerialized]. A stand-in's
		// own fields are its state and are all kept.
		internal static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Flags))
					if (Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// Null stays null in the copy; Unity's serializer would give a null field of a
			// [Serializable] class a fresh instance.
			if (v == null) return null;
			Object o = v as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			// A struct of the game's (serializable, e.g. a slot of object references) is copied field by field
			// so its references inside the copied tree point into the copy, as Unity's Instantiate does.
			if (t.IsValueType && GameStruct(t) && depth < 8)
			{
				object s = Activator.CreateInstance(t);
				CopyFields(v, s, t, map, depth + 1);
				return s;
			}
			if (t.IsValueType || v is string) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array na = (Array)a.Clone();
				if (!t.GetElementType().IsValueType || GameStruct(t.GetElementType()))
					for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth));
				return nl;
			}
			if (depth < 8 && t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.") && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object n = Activator.CreateInstance(t);
				CopyFields(v, n, t, map, depth + 1);
				return n;
			}
			// Any other reference, such as a Dictionary, a HashSet or a class without
			// [Serializable], ends up shared by the original and the copy; Unity does not
			// serialize such fields, so its copy keeps whatever its own field initializers made.
			return v;
		}

		static bool GameStruct(Type t)
		{
			return t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly != typeof(Object).Assembly
				&& t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.");
		}

		internal static void MakeLive(GameObject root)
		{
			List<GameObject> all = Subtree(root);
			foreach (GameObject g in all)
			{
				if (g._live) continue;
				g._live = true;
				Objects.Add(g);
				foreach (Component c in g._components)
					if (c is MonoBehaviour) Behaviours.Add((MonoBehaviour)c);
			}
			List<MonoBehaviour> waking = new List<MonoBehaviour>();
			foreach (GameObject g in all)
				foreach (Component c in g._components)
					if (c is MonoBehaviour) waking.Add((MonoBehaviour)c);
			int order;
			foreach (MonoBehaviour mb in waking.OrderBy(b => EngineHost.ExecutionOrder.TryGetValue(b.GetType(), out order) ? order : 0))
			{
				if (!mb._destroyed && !mb._awoken && mb.gameObject.activeInHierarchy) Activate(mb);
			}
		}

		// ---- coroutines and Invoke

		internal static IEnumerator CallRoutine(MonoBehaviour mb, string methodName, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), methodName, value != null, value);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Call(mb, m, value) as IEnumerator;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (mb._destroyed || !mb._go._live || !mb._go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(mb, routine, methodName);
			Coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, string methodName, IEnumerator routine)
		{
			foreach (Coroutine c in Coroutines)
			{
				if (c._owner != (object)mb) continue;
				if (methodName != null && c._methodName != methodName) continue;
				if (routine != null && c._routine != routine) continue;
				c.Stop();
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in Coroutines.ToArray())
			{
				if (c._done) continue;
				MonoBehaviour mb = c._owner;
				if (mb._destroyed || !mb._go.activeInHierarchy)
				{
					c.Stop();
					continue;
				}
				if (c.Ready(endOfFrame)) c.Step();
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string methodName, float time)
		{
			Invokes.Add(new InvokeEntry { Owner = mb, Method = methodName, At = Time.time + time });
		}

		static void CancelInvokes(MonoBehaviour mb)
		{
			Invokes.RemoveAll(e => e.Owner == (object)mb);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in Invokes.ToArray())
			{
				if (!Invokes.Contains(e) || Time.time < e.At) continue;
				Invokes.Remove(e);
				if (!e.Owner._destroyed) CallMessage(e.Owner, e.Method);
			}
		}

		// ---- the frame

		static bool Runs(MonoBehaviour mb)
		{
			return !mb._destroyed && mb._enabled && mb._go._live && mb._go.activeInHierarchy;
		}

		static void RunStarts()
		{
			for (bool any = true; any; )
			{
				any = false;
				int order;
				foreach (MonoBehaviour mb in Behaviours.ToArray().OrderBy(b => EngineHost.ExecutionOrder.TryGetValue(b.GetType(), out order) ? order : 0))
				{
					if (mb._started || !Runs(mb)) continue;
					mb._started = true;
					any = true;
					IEnumerator routine = CallMessage(mb, "Start") as IEnumerator;
					if (routine != null && Runs(mb)) StartCoroutine(mb, routine, "Start");
				}
			}
		}

		/// <summary>
		/// Input reaches the game in a frame's Update, after the Start of every behaviour waiting for it: a
		/// press made between frames first runs those Starts (a scene just loaded hides what its Start hides).
		/// </summary>
		internal static void StartBeforeInput()
		{
			if (_phase == Phase.Outside) RunStarts();
		}

		static void RunMessage(string name)
		{
			foreach (MonoBehaviour mb in Behaviours.ToArray())
				if (mb._started && Runs(mb)) CallMessage(mb, name);
		}

		internal static void Frame(float deltaTime)
		{
			WWW.AwaitInFlight();
			Time.Advance(deltaTime);
			_phase = Phase.Frame;
			try
			{
				RunStarts();
				RunInvokes();
				Triggers.Step();
				if (Input._mousePressed) MouseDown();
				RunMessage("Update");
				RunCoroutines(false);
				RunMessage("LateUpdate");
				_phase = Phase.EndOfFrame;
				RunCoroutines(true);
				Object[] doomed = PendingDestroy.ToArray();
				PendingDestroy.Clear();
				foreach (Object d in doomed) DestroyNow(d);
				LoadPendingScene();
			}
			finally
			{
				_phase = Phase.Outside;
			}
			Objects.RemoveAll(g => g._destroyed);
			Behaviours.RemoveAll(b => b._destroyed);
			Coroutines.RemoveAll(c => c._done);
		}

		// The button went down this frame: OnMouseDown to the object of the first collider the main camera's ray meets.
		static void MouseDown()
		{
			// Only OnMouseDown is sent; Unity also sends OnMouseUp, OnMouseDrag, OnMouseEnter,
			// OnMouseOver, OnMouseExit and OnMouseUpAsButton.
			RaycastHit hit;
			Camera camera = Camera.main;
			if (camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit))
				hit.collider.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		}

		static void LoadPendingScene()
		{
			if (PendingScene == null) return;
			string name = PendingScene;
			AsyncOperation op = PendingSceneOp;
			PendingScene = null;
			PendingSceneOp = null;
			foreach (GameObject go in Objects.ToArray())
				if (!go._destroyed && (object)go._transform._parent == null && !go._keep) DestroyNow(go);
			if (EngineHost.SceneBuilder != null) EngineHost.SceneBuilder(name);
			if (op != null) op._isDone = true;
		}

		internal static void Reset()
		{
			foreach (GameObject go in Objects.ToArray())
				if (!go._destroyed && (object)go._transform._parent == null) DestroyNow(go);
			Objects.Clear();
			Behaviours.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			Triggers.Reset();
			PendingDestroy.Clear();
			PendingScene = null;
			PendingSceneOp = null;
		}
	}
}
