// Not a uLink name: the TCP link behind the uLink stand-in. A Link is one TCP connection between two peers
// (processes, or two parts of one process); it sends a message (an array of values: a kind, then its
// values) as one length-prefixed frame and reads frames on a thread of its own, handing each message, and
// the link's end, to the frame loop (NetworkLoop.PostFromThread). A value travels with its type: null,
// bool, int, long, float, double, string, a Vector3, a Quaternion, an enum (by its type's name) or an array
// of values; any other type is refused when sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace uLink
{
	internal sealed class Link
	{
		readonly TcpClient _tcp;
		readonly BinaryWriter _writer;
		readonly object _lock = new object();
		bool _closed;

		// Called on the frame loop: each message in order, then once the end (by either side).
		public Action<object[]> OnMessage;
		public Action OnClosed;

		internal Link(TcpClient tcp)
		{
			_tcp = tcp;
			_tcp.NoDelay = true;
			_writer = new BinaryWriter(tcp.GetStream(), Encoding.UTF8, true);
		}

		// Starts reading; the handlers must be set before.
		internal void Start()
		{
			Thread reader = new Thread(Read) { IsBackground = true, Name = "uLink link" };
			reader.Start();
		}

		internal bool IsClosed { get { return _closed; } }

		internal void Send(params object[] message)
		{
			byte[] frame;
			using (MemoryStream buffer = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(buffer, Encoding.UTF8))
			{
				w.Write(message.Length);
				foreach (object value in message)
					Write(w, value);
				w.Flush();
				frame = buffer.ToArray();
			}
			lock (_lock)
			{
				if (_closed)
					return;
				try
				{
					_writer.Write(frame.Length);
					_writer.Write(frame);
					_writer.Flush();
				}
				catch (Exception)
				{
					CloseSocket();
				}
			}
		}

		// Ends the link; the reading thread then reports the end on the frame loop.
		internal void Close()
		{
			lock (_lock)
				CloseSocket();
		}

		void CloseSocket()
		{
			if (_closed)
				return;
			_closed = true;
			try
			{
				_tcp.Client.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			_tcp.Close();
		}

		void Read()
		{
			try
			{
				BinaryReader r = new BinaryReader(_tcp.GetStream(), Encoding.UTF8);
				while (true)
				{
					int length = r.ReadInt32();
					byte[] frame = r.ReadBytes(length);
					if (frame.Length < length)
						break;
					object[] message;
					using (BinaryReader fr = new BinaryReader(new MemoryStream(frame), Encoding.UTF8))
					{
						message = new object[fr.ReadInt32()];
						for (int i = 0; i < message.Length; i++)
							message[i] = ReadValue(fr);
					}
					NetworkLoop.PostFromThread(() => { if (OnMessage != null) OnMessage(message); });
				}
			}
			catch (Exception)
			{
			}
			Close();
			NetworkLoop.PostFromThread(() => { if (OnClosed != null) OnClosed(); });
		}

		static void Write(BinaryWriter w, object value)
		{
			if (value == null)
				w.Write((byte)0);
			else if (value is bool)
			{
				w.Write((byte)1);
				w.Write((bool)value);
			}
			else if (value is Enum)
			{
				w.Write((byte)9);
				w.Write(value.GetType().FullName);
				w.Write(Convert.ToInt64(value));
			}
			else if (value is int)
			{
				w.Write((byte)2);
				w.Write((int)value);
			}
			else if (value is long)
			{
				w.Write((byte)3);
				w.Write((long)value);
			}
			else if (value is float)
			{
				w.Write((byte)4);
				w.Write((float)value);
			}
			else if (value is double)
			{
				w.Write((byte)5);
				w.Write((double)value);
			}
			else if (value is string)
			{
				w.Write((byte)6);
				w.Write((string)value);
			}
			else if (value is Vector3)
			{
				Vector3 v = (Vector3)value;
				w.Write((byte)7);
				w.Write(v.x);
				w.Write(v.y);
				w.Write(v.z);
			}
			else if (value is Quaternion)
			{
				Quaternion q = (Quaternion)value;
				w.Write((byte)8);
				w.Write(q.x);
				w.Write(q.y);
				w.Write(q.z);
				w.Write(q.w);
			}
			else if (value is object[])
			{
				object[] values = (object[])value;
				w.Write((byte)10);
				w.Write(values.Length);
				foreach (object v in values)
					Write(w, v);
			}
			else
				throw new ArgumentException("uLink: cannot send a value of type " + value.GetType().FullName);
		}

		static object ReadValue(BinaryReader r)
		{
			switch (r.ReadByte())
			{
			case 0: return null;
			case 1: return r.ReadBoolean();
			case 2: return r.ReadInt32();
			case 3: return r.ReadInt64();
			case 4: return r.ReadSingle();
			case 5: return r.ReadDouble();
			case 6: return r.ReadString();
			case 7: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 8: return new Quaternion { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle() };
			case 9:
				{
					string typeName = r.ReadString();
					long number = r.ReadInt64();
					Type type = FindType(typeName);
					return type == null ? (object)(int)number : Enum.ToObject(type, number);
				}
			case 10:
				{
					object[] values = new object[r.ReadInt32()];
					for (int i = 0; i < values.Length; i++)
						values[i] = ReadValue(r);
					return values;
				}
			default:
				throw new InvalidDataException("uLink: unknown value tag");
			}
		}

		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		static Type FindType(string name)
		{
			lock (_types)
			{
				Type found;
				if (_types.TryGetValue(name, out found))
					return found;
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					found = assembly.GetType(name);
					if (found != null)
						break;
				}
				_types[name] = found;
				return found;
			}
		}
	}
}
