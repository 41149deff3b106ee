// Not a uLink name: the frame-loop side of the uLink and uLobby stand-ins. Listeners is the in-process address
// table of P2P peers ("host:port"; a host name in EngineHost.HostMap is this machine);
// Post queues a delivery for the next frame (a hidden object's Update runs the queue; PostFromThread does
// the same from a link's reading thread); Broadcast sends a
// uLink_On... message to the live MonoBehaviours of one side (the other side's network copies are skipped);
// Invoke calls an [RPC] method with its arguments.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace uLink
{
	internal sealed class NetworkLoop : UnityEngine.MonoBehaviour
	{
		internal static readonly Dictionary<string, object> Listeners = new Dictionary<string, object>();
		static List<Action> _queue = new List<Action>();
		static readonly List<Action> _inbox = new List<Action>();
		static NetworkLoop _inst;

		// A host name the host program sends to this machine (EngineHost.HostMap) is this machine, at the port
		// the map names (the asked one when it names none).
		internal static string Key(string host, int port)
		{
			host = host.ToLowerInvariant();
			string mapped;
			if (EngineHost.HostMap.TryGetValue(host, out mapped))
			{
				string[] parts = mapped.Split(':');
				host = parts[0];
				if (parts.Length > 1) int.TryParse(parts[1], out port);
			}
			return (host == "localhost" ? "127.0.0.1" : host) + ":" + port;
		}

		internal static void Post(Action action)
		{
			_queue.Add(action);
			if (_inst == null)
			{
				GameObject go = new GameObject("uLink");
				DontDestroyOnLoad(go);
				_inst = go.AddComponent<NetworkLoop>();
			}
		}

		internal static void PostFromThread(Action action)
		{
			lock (_inbox)
				_inbox.Add(action);
		}

		void Update()
		{
			List<Action> due = _queue;
			_queue = new List<Action>();
			lock (_inbox)
			{
				due.AddRange(_inbox);
				_inbox.Clear();
			}
			foreach (Action action in due)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void Broadcast(string message, object value, int side)
		{
			HashSet<GameObject> seen = new HashSet<GameObject>();
			foreach (UnityEngine.MonoBehaviour mb in FindObjectsOfType<UnityEngine.MonoBehaviour>())
			{
				GameObject go = mb.gameObject;
				if (go == null || !seen.Add(go))
					continue;
				NetworkView view = go.GetComponent<NetworkView>();
				if (view != null && view._side != 0 && view._side != side)
					continue;
				go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			}
		}

		// Each script on the object with an [RPC] method of that name taking the arguments (and, last, the
		// info if it asks for it) gets the call.
		internal static void Invoke(GameObject go, string name, object[] args, object info)
		{
			foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>())
			{
				MethodInfo m = FindRPC(mb.GetType(), name, args.Length, info);
				if (m == null || mb == null)
					continue;
				object[] call = args;
				if (m.GetParameters().Length > args.Length)
				{
					call = new object[args.Length + 1];
					args.CopyTo(call, 0);
					call[args.Length] = info;
				}
				try
				{
					m.Invoke(mb, call);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
				catch (ArgumentException e)
				{
					Debug.LogException(e);
				}
			}
		}

		static MethodInfo FindRPC(Type type, string name, int count, object info)
		{
			for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsAbstract || !(m.IsDefined(typeof(RPC), true) || m.IsDefined(typeof(UnityEngine.RPC), true)))
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == count || ps.Length == count + 1 && info != null && ps[count].ParameterType.IsInstanceOfType(info))
						return m;
				}
			}
			return null;
		}
	}
}
