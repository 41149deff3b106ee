// Not a uLobby name: the wire of the uLobby stand-in, shared by its client (Lobby, ServerRegistry) and its
// server (LobbyServer). One TCP connection per peer; each message is one line of JSON with an "op"
// (hello, welcome, rpc, reg_add, reg_update, reg_remove, reg). RPC arguments travel as JSON values (text,
// numbers, booleans, null) and are turned into the parameter types of the method that takes the call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace uLobby
{
	internal sealed class Wire
	{
		readonly TcpClient _tcp;
		readonly StreamReader _reader;
		readonly StreamWriter _writer;
		readonly object _sendGate = new object();
		int _closed;

		public readonly IPEndPoint Remote;

		internal Wire(TcpClient tcp)
		{
			_tcp = tcp;
			_tcp.NoDelay = true;
			Remote = (IPEndPoint)tcp.Client.RemoteEndPoint;
			NetworkStream stream = tcp.GetStream();
			_reader = new StreamReader(stream, new UTF8Encoding(false));
			_writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
		}

		// Reads messages on a thread of its own until the other side closes; then calls closed once.
		internal void Start(Action<JsonObject> received, Action closed)
		{
			Thread t = new Thread(() =>
			{
				try
				{
					string line;
					while ((line = _reader.ReadLine()) != null)
					{
						JsonObject msg = JsonNode.Parse(line) as JsonObject;
						if (msg != null)
							received(msg);
					}
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
				catch (System.Text.Json.JsonException) { }
				Close();
				closed();
			});
			t.IsBackground = true;
			t.Name = "uLobby wire " + Remote;
			t.Start();
		}

		internal bool Send(JsonObject msg)
		{
			string line = msg.ToJsonString();
			lock (_sendGate)
			{
				if (_closed != 0)
					return false;
				try
				{
					_writer.WriteLine(line);
					return true;
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}
			Close();
			return false;
		}

		internal void Close()
		{
			if (Interlocked.Exchange(ref _closed, 1) != 0)
				return;
			try { _tcp.Client.Shutdown(SocketShutdown.Both); } catch (SocketException) { } catch (ObjectDisposedException) { }
			_tcp.Close();
		}

		internal static JsonArray Args(object[] args)
		{
			JsonArray list = new JsonArray();
			foreach (object a in args ?? new object[0])
			{
				if (a == null) list.Add(null);
				else if (a is string s) list.Add(s);
				else if (a is bool b) list.Add(b);
				else if (a is Enum) list.Add(a.ToString());
				else if (a is IConvertible c) list.Add(c.ToDouble(null));
				else list.Add(a.ToString());
			}
			return list;
		}

		internal static object[] Values(JsonNode node)
		{
			JsonArray list = node as JsonArray;
			if (list == null)
				return new object[0];
			object[] values = new object[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				JsonValue v = list[i] as JsonValue;
				if (v == null) values[i] = null;
				else if (v.TryGetValue(out string s)) values[i] = s;
				else if (v.TryGetValue(out bool b)) values[i] = b;
				else values[i] = v.GetValue<double>();
			}
			return values;
		}

		internal static string Text(IPEndPoint ep)
		{
			return ep == null ? string.Empty : ep.Address + ":" + ep.Port;
		}

		internal static IPEndPoint EndPoint(string text)
		{
			IPEndPoint ep;
			return IPEndPoint.TryParse(text ?? string.Empty, out ep) ? ep : null;
		}

		// Calls, on each listener, the methods of that name marked [RPC] whose parameters take the arguments
		// (and, last, the extra value if the method asks for one of its type). Tells how many took the call.
		internal static int Invoke(IEnumerable<object> listeners, string name, object[] args, object extra, Action<Exception> failed)
		{
			int calls = 0;
			foreach (object listener in listeners)
			{
				if (listener == null || listener is UnityEngine.Object o && o == null)
					continue;
				for (Type t = listener.GetType(); t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || !(m.IsDefined(typeof(UnityEngine.RPC), true) || m.IsDefined(typeof(uLink.RPC), true)))
							continue;
						object[] call = Fit(m.GetParameters(), args, extra);
						if (call == null)
							continue;
						calls++;
						try
						{
							m.Invoke(m.IsStatic ? null : listener, call);
						}
						catch (TargetInvocationException e)
						{
							failed(e.InnerException);
						}
					}
				}
			}
			return calls;
		}

		static object[] Fit(ParameterInfo[] ps, object[] args, object extra)
		{
			bool withExtra = ps.Length == args.Length + 1 && extra != null && ps[args.Length].ParameterType.IsInstanceOfType(extra);
			if (ps.Length != args.Length && !withExtra)
				return null;
			object[] call = new object[ps.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type type = ps[i].ParameterType;
				object a = args[i];
				try
				{
					if (a == null) call[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
					else if (type.IsInstanceOfType(a)) call[i] = a;
					else if (type == typeof(string)) call[i] = Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture);
					else if (type.IsEnum) call[i] = Enum.Parse(type, a.ToString());
					else call[i] = Convert.ChangeType(a, type, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
				{
					return null;
				}
			}
			if (withExtra)
				call[args.Length] = extra;
			return call;
		}
	}
}
